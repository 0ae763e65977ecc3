/*
 * Maps each optimization effort level to a default time budget, from zero for Fast up to fifteen
 * seconds for Maximum.
 */
namespace CutPlanner.Domain;

/// <summary>Time budgets for <see cref="OptimizationEffort"/> levels.</summary>
public static class OptimizationEffortExtensions
{
    /// <summary>
    /// Unnamed values get a zero budget, like Fast.
    /// </summary>
    public static TimeSpan DefaultBudget(this OptimizationEffort effort) => effort switch
    {
        OptimizationEffort.Fast => TimeSpan.Zero,
        OptimizationEffort.Balanced => TimeSpan.FromMilliseconds(500),
        OptimizationEffort.Thorough => TimeSpan.FromSeconds(3),
        OptimizationEffort.Maximum => TimeSpan.FromSeconds(15),
        _ => TimeSpan.Zero
    };
}
