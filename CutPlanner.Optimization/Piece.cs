/*
 * Pairs a part with an order value and a settable Taken flag; the fill routines skip pieces marked
 * Taken.
 */
using CutPlanner.Domain;

namespace CutPlanner.Optimization;

internal sealed class Piece(Part part, int order)
{
    public Part Part { get; } = part;
    public int Order { get; } = order;
    public bool Taken { get; set; }
}
