namespace CutPlanner.Optimization;

using System.Diagnostics;
using CutPlanner.Domain;

/// <summary>
/// Improves on a single greedy pass by trying many fill orders inside a time budget and by
/// trying the knapsack fill, then keeping the plan that scores best against the
/// task's <see cref="OptimizationGoal"/>.
/// </summary>
public sealed class BudgetedOptimizer : ICuttingOptimizer
{
    /// <summary>
    /// How long thorough effort restarts before the exact search takes the rest of the budget.
    /// </summary>
    private static readonly TimeSpan IncumbentBudget = TimeSpan.FromSeconds(1);

    /// <summary>
    /// A ceiling on the number of plans tried, independent of the time budget.
    /// </summary>
    private const int MaxAttempts = 2000;

    /// <inheritdoc />
    public string Name => "FFD + knapsack + restarts";

    /// <inheritdoc />
    public CuttingPlan Optimize(
        CuttingTask task,
        CancellationToken cancellationToken = default) =>
        Run(task, cancellationToken).Plan;

    /// <inheritdoc />
    public OptimizationRun Run(CuttingTask task, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(task);

        Stopwatch clock = Stopwatch.StartNew();
        CuttingPlan best = new FirstFitDecreasingOptimizer(null, FillStrategy.FirstFit).Optimize(task, cancellationToken);

        TimeSpan budget = task.Settings.EffectiveBudget;
        if (budget <= TimeSpan.Zero)
        {
            // No budget: answer with the single first-fit pass.
            return new OptimizationRun(
                best,
                Attempts: 1,
                clock.Elapsed,
                Improved: false,
                false);
        }

        OptimizationGoal goal = task.Settings.Goal;
        decimal bestScore = PlanObjective.Score(best, goal);

        // Plans with an equal score are compared by the tiebreaker.
        decimal bestTiebreaker = PlanObjective.Tiebreaker(best);
        int attempts = 1;
        bool improved = false;

        void Consider(CuttingPlan candidate)
        {
            attempts++;
            decimal score = PlanObjective.Score(candidate, goal);
            decimal tiebreaker = PlanObjective.Tiebreaker(candidate);
            // Lower scores win: a candidate replaces the best only when its score is strictly
            // lower, or equal with a strictly lower tiebreaker, so ties keep the earlier plan.
            if (score > bestScore || (score == bestScore && tiebreaker >= bestTiebreaker))
            {
                return;
            }

            best = candidate;
            bestScore = score;
            bestTiebreaker = tiebreaker;
            improved = true;
        }

        // Stops at the earliest of the deadline, the work cap, and cancellation.
        void SearchUntil(TimeSpan until)
        {
            while (clock.Elapsed < until
                && attempts < MaxAttempts
                && !cancellationToken.IsCancellationRequested)
            {
                // attempts is incremented on every Consider, so the fill strategy alternates
                // between Knapsack and BalancedKnapsack on successive restarts, and the seed
                // changes each time.
                FillStrategy strategy = attempts % 2 == 0
                    ? FillStrategy.Knapsack
                    : FillStrategy.BalancedKnapsack;
                Consider(new FirstFitDecreasingOptimizer(seed: attempts, fill: strategy)
                    .Optimize(task, cancellationToken));
            }
        }

        // The deterministic knapsack fill is always considered before the restarts.
        Consider(new FirstFitDecreasingOptimizer(null, FillStrategy.Knapsack).Optimize(task, cancellationToken));

        bool thorough = task.Settings.Effort >= OptimizationEffort.Thorough;

        // Thorough effort restarts only briefly and leaves the rest of the budget to the exact search.
        if (thorough)
        {
            // Restarts stop at half the budget or one second, whichever is sooner, so the exact
            // search always gets at least half the budget.
            SearchUntil(Min(budget / 2, IncumbentBudget));
        }
        else
        {
            SearchUntil(budget);
        }

        bool proven = false;
        if (thorough)
        {
            // The remaining budget may already be zero or negative if the restarts overran; the
            // exact search receives it as is.
            ExactOutcome? exact = new ExactOptimizer().TryOptimize(
                task,
                best,
                budget - clock.Elapsed,
                cancellationToken);
            if (exact is not null)
            {
                proven = exact.ProvenOptimal;
                if (exact.Plan is not null)
                {
                    Consider(exact.Plan);
                    // The exact plan counts as proven only if it became the best; if Consider kept
                    // a strictly better incumbent, proof of the exact plan says nothing about it.
                    proven &= ReferenceEquals(best, exact.Plan);
                }
            }

            // When the exact search did not prove optimality, the restarts resume and use whatever
            // budget remains; once proven, more restarts cannot beat the plan.
            if (!proven)
            {
                SearchUntil(budget);
            }
        }

        return new OptimizationRun(best, attempts, clock.Elapsed, improved, proven);
    }

    private static TimeSpan Min(TimeSpan left, TimeSpan right) => left <= right ? left : right;
}

/// <summary>
/// The result of <see cref="ExactOptimizer.TryOptimize"/>.
/// </summary>
/// <param name="Plan">
/// A complete plan built from the exact layouts, with the incumbent's layouts for materials the
/// exact search did not replace, or <c>null</c> when no material got exact layouts.
/// </param>
/// <param name="ProvenOptimal">
/// <c>true</c> only when every material subproblem was proven to reach its column-generation bound.
/// <c>false</c> means "not proven" — whether that was a time limit, a node cap, or a solution that
/// did not close the gap.
/// </param>
public sealed record ExactOutcome(CuttingPlan? Plan, bool ProvenOptimal);

/// <summary>
/// Solves each material exactly with column generation and a pattern-pool search, and decides
/// whether a complete plan is proven optimal against the column-generation lower bound.
/// </summary>
public sealed class ExactOptimizer
{
    /// <summary>
    /// Cap on the search nodes the pattern-pool solver may visit per material.
    /// </summary>
    private const int NodeLimit = 200_000;

    private const double Tolerance = 1e-6;

    /// <summary>Display name of this solver.</summary>
    public string Name => "Column generation";

    /// <summary>Solves every group of identical materials, or returns <c>null</c> when one fails.</summary>
    /// <param name="task">The full task.</param>
    /// <param name="incumbent">Any complete plan (its cost decides feasibility gaps).</param>
    /// <param name="budget">Total budget, divided evenly across the material groups.</param>
    /// <param name="cancellationToken">For cooperative stopping.</param>
    public ExactOutcome? TryOptimize(
        CuttingTask task,
        CuttingPlan incumbent,
        TimeSpan budget,
        CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(task);
        ArgumentNullException.ThrowIfNull(incumbent);

        List<IGrouping<string, Part>> materials = task.Parts
            .Where(part => part.Quantity > 0 && part.Length.IsPositive)
            .GroupBy(part => part.MaterialId, StringComparer.Ordinal)
            .ToList();

        // The exact search fills materials it does not replace with incumbent layouts, so an
        // incumbent with unplaced parts cannot yield a complete plan.
        if (materials.Count == 0 || incumbent.Unplaced.Count > 0)
        {
            return null;
        }

        // Each material group gets an equal share of the budget; unused time in one group is not
        // passed on to the next.
        TimeSpan perMaterial = budget / materials.Count;

        var layouts = new List<CutLayout>();
        bool proven = true;
        bool anySolved = false;
        foreach (IGrouping<string, Part> material in materials)
        {
            MaterialResult? result = Solve(
                task,
                material.Key,
                new List<Part>(material),
                incumbent,
                perMaterial,
                cancellationToken);
            if (result is null)
            {
                // One failed material makes the whole outcome null, since a partial plan could
                // neither be completed nor proven.
                return null;
            }

            proven &= result.Proven;
            anySolved |= result.Layouts is not null;
            // A material proven optimal by its incumbent, or left unsolved, keeps the incumbent's
            // layouts, split into single repetitions to match the exact layouts.
            layouts.AddRange(result.Layouts ?? LayoutsOf(incumbent, material.Key));
        }

        // Without any exact layouts the plan would only rebuild the incumbent, so Plan is null and
        // only the proof flag is reported.
        return new ExactOutcome(
            anySolved ? PlanBuilder.Plan(layouts, new List<UnplacedPart>()) : null,
            proven);
    }

    private static MaterialResult? Solve(
        CuttingTask task,
        string materialId,
        IReadOnlyList<Part> parts,
        CuttingPlan incumbent,
        TimeSpan budget,
        CancellationToken cancellationToken)
    {
        var problem = Exact.CuttingSubproblem.TryBuild(task, materialId, parts);
        if (problem is null)
        {
            return null;
        }

        // Column generation gives the pattern pool and a lower bound on the cost.
        Exact.ColumnGeneration.Result generation = Exact.ColumnGeneration.Solve(
            problem,
            cancellationToken);
        if (!generation.Converged || generation.Pool.Count == 0)
        {
            return null;
        }

        double bound = RoundUp(problem, generation.Bound);
        double incumbentCost = CostOf(incumbent, materialId, problem.Cost);

        // The incumbent already meets the lower bound, so it is optimal for this material.
        if (problem.CoversAllStock && incumbentCost <= bound + Tolerance)
        {
            return new MaterialResult(null, true);
        }

        Exact.PatternPoolSolver.Result? packed = Exact.PatternPoolSolver.Solve(
            problem,
            generation.Pool,
            incumbentCost,
            budget,
            NodeLimit,
            cancellationToken);

        if (packed is null)
        {
            return new MaterialResult(null, false);
        }

        // A pool solution that cannot be turned into layouts proves nothing.
        List<CutLayout>? layouts = Materialize(problem, packed.Pool, packed.Counts);
        return layouts is null
            ? new MaterialResult(null, false)
            : new MaterialResult(layouts, problem.CoversAllStock && packed.Cost <= bound + Tolerance);
    }

    private static List<CutLayout> LayoutsOf(CuttingPlan plan, string materialId) =>
        plan.Layouts
            .Where(layout => string.Equals(layout.MaterialId, materialId, StringComparison.Ordinal))
            .SelectMany(layout => Enumerable.Repeat(
                layout with { Repetitions = 1 },
                layout.Repetitions))
            .ToList();

    private static double CostOf(
        CuttingPlan plan,
        string materialId,
        Func<StockItem, double> cost) =>
        plan.Layouts
            .Where(layout => string.Equals(layout.MaterialId, materialId, StringComparison.Ordinal))
            .Sum(layout => cost(layout.Stock) * layout.Repetitions);

    /// <summary>
    /// With every stock item at the same positive cost, a plan costs a whole multiple of it, so the
    /// bound is rounded up to the next multiple. Example: cost 10 and bound 23.4 give 30. The
    /// tolerance stops a bound like 30.0000001 becoming 40.
    /// </summary>
    private static double RoundUp(Exact.CuttingSubproblem problem, double bound)
    {
        double first = problem.Stock[0].Cost;
        if (problem.Stock.All(stock => Math.Abs(stock.Cost - first) < Tolerance)
            && first > Tolerance)
        {
            return Math.Ceiling(bound / first - Tolerance) * first;
        }

        return bound;
    }

    private static List<CutLayout>? Materialize(
        Exact.CuttingSubproblem problem,
        IReadOnlyList<Exact.Pattern> pool,
        int[] counts)
    {
        // The parts of each demand, one entry per piece.
        var queues = problem.Demands.Select(
            demand => new Queue<Part>(demand.Parts.SelectMany(
                part => Enumerable.Repeat(part, part.Quantity))))
            .ToList();

        var layouts = new List<CutLayout>();
        for (int p = 0; p < counts.Length; p++)
        {
            for (int copy = 0; copy < counts[p]; copy++)
            {
                Exact.Pattern pattern = pool[p];
                var placed = new List<Part>();
                for (int demand = 0; demand < pattern.Counts.Length; demand++)
                {
                    // Patterns may over-cover a demand; slots beyond the remaining pieces stay
                    // empty rather than failing.
                    for (int n = 0; n < pattern.Counts[demand] && queues[demand].Count > 0; n++)
                    {
                        placed.Add(queues[demand].Dequeue());
                    }
                }

                // A copy whose slots all found empty queues gets no layout, so no empty stock is
                // cut.
                if (placed.Count > 0)
                {
                    layouts.Add(PlanBuilder.Layout(
                        problem.MaterialId,
                        problem.Stock[pattern.Stock].Item,
                        problem.Settings,
                        placed));
                }
            }
        }

        // If any piece is left over the pool solution did not cover the demand, and null makes the
        // caller treat the material as unproven.
        return queues.Any(queue => queue.Count > 0) ? null : layouts;
    }

    private sealed record MaterialResult(List<CutLayout>? Layouts, bool Proven);
}
