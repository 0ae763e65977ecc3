namespace CutPlanner.IO.Rendering;

/// <summary>What a layout is drawn with, named by its role rather than its colour.</summary>
public enum LayoutPaint
{
    Waste,
    Part,
    PartBorder,
    Remnant,
    RemnantBorder,
    Text,
}

/// <summary>
/// A surface <see cref="LayoutRenderer"/> draws on: the window's strip and the PDF page each
/// implement it, so both show the same drawing.
/// </summary>
public interface ILayoutCanvas
{
    void Fill(LayoutPaint paint, LayoutRect rect);

    void Stroke(LayoutPaint paint, LayoutRect rect, double thickness);

    void Text(string text, LayoutRect bounds, double fontSize, LayoutPaint paint);
}
