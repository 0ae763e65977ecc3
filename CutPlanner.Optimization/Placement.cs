using CutPlanner.Domain;

namespace CutPlanner.Optimization;

/// <summary>The parts laid on one stock item with the resulting waste, remnant and cut count.</summary>
internal sealed record Placement(IReadOnlyList<PlacedPart> Placed, Length Waste, Length UsableRemnant, int Cuts);
