using CutPlanner.Domain;

namespace CutPlanner.Optimization;

/// <summary>Scores a plan so that different goals can be compared on the same scale.</summary>
public static class PlanObjective
{
    /// <summary>
    /// Lower is better for every goal. Unplaced parts are weighted so heavily that leaving an
    /// order sheet uncovered always costs more than any saving the goal describes.
    /// </summary>
    public static decimal Score(CuttingPlan plan, OptimizationGoal goal)
    {
        ArgumentNullException.ThrowIfNull(plan);

        // Example: two unplaced pieces add 2,000,000, which outweighs most goal values.
        var unplacedPenalty = plan.Unplaced.Sum(part => part.Quantity) * 1_000_000m;
        var stats = plan.Statistics;

        var primary = goal switch
        {
            OptimizationGoal.MinimizeRemnants => stats.WasteLength.Millimetres + stats.UsableRemnantLength.Millimetres,
            OptimizationGoal.MinimizeStockCount => stats.StockCount * 1_000m,
            OptimizationGoal.MinimizeCuts => stats.CutCount * 100m,
            OptimizationGoal.MinimizeCost => stats.TotalCost,
            OptimizationGoal.MinimizePatterns => stats.PatternCount * 1_000m,
            _ => stats.WasteLength.Millimetres,
        };

        return unplacedPenalty + primary;
    }

    /// <summary>Secondary comparison that rewards tidy plans without overruling the primary goal.</summary>
    public static decimal Tiebreaker(CuttingPlan plan)
    {
        var stats = plan.Statistics;
        // The small weights let stock and pattern counts break ties only when waste is nearly
        // equal.
        return stats.WasteLength.Millimetres + stats.StockCount * 0.001m + stats.PatternCount * 0.0001m;
    }
}
