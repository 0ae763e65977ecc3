namespace CutPlanner.Optimization;

/// <summary>Selects how inventory fills are chosen.</summary>
public enum FillStrategy
{
    /// <summary>Uses the first useful feasible fill type.</summary>
    FirstFit = 0,
    /// <summary>
    /// Chooses the fill by knapsack selection rather than first feasible type.
    /// </summary>
    Knapsack = 1,
    /// <summary>
    /// The restarts' other strategy: the filler has no knapsack branch for it, so it fills first
    /// fit, and the seeded order gives the variety.
    /// </summary>
    BalancedKnapsack = 2
}
