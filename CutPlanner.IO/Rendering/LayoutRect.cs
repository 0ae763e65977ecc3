/*
 * Plain value holding a rectangle's position and size in canvas units.
 */
namespace CutPlanner.IO.Rendering;

public readonly record struct LayoutRect(double X, double Y, double Width, double Height);
