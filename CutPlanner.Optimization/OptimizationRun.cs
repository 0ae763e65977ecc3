namespace CutPlanner.Optimization;

using CutPlanner.Domain;

/// <summary>
/// What an optimization pass produced.
/// </summary>
/// <param name="Plan">The best plan found.</param>
/// <param name="Attempts">Plans created and compared, including the initial solution.</param>
/// <param name="Elapsed">Time spent, in wall-clock terms.</param>
/// <param name="Improved"><c>true</c> when the search found something better than the single
/// greedy solution it started from.</param>
/// <param name="ProvenOptimal">
/// <c>true</c> when the exact search proved no other solution scores better — in which case
/// <paramref name="Plan"/> <i>is</i> the best possible answer, not merely the best found
/// within the time budget. The distinction the user sees is "optimal" versus "best found".
/// </param>
public sealed record OptimizationRun(
    CuttingPlan Plan,
    int Attempts,
    TimeSpan Elapsed,
    bool Improved,
    bool ProvenOptimal = false);
