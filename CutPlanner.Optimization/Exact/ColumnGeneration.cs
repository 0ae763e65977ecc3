/*
 * Runs column generation on a cutting subproblem and reports the linear program's objective as a
 * bound. Seed patterns holding one part type each start the program. Each round solves it, reads
 * the duals, asks PatternPricer for each stock's best pattern, and adds the most negative
 * reduced-cost pattern as a new column. The result is converged when no pattern prices out. It
 * carries bound 0 and Converged false when the solve fails, the program is infeasible, or the pool
 * reaches MaxColumns.
 */
namespace CutPlanner.Optimization.Exact;

internal static class ColumnGeneration
{
    private const double Tolerance = 1e-7;
    private const int MaxSimplexIterations = 20_000;
    private const int MaxColumns = 4000;

    public static Result Solve(
        CuttingSubproblem problem, CancellationToken cancellationToken)
    {
        var demand = problem.Demand;
        var weights = problem.Weights;
        var limits = problem.Limits;

        // Seeds and every later pattern are added to both the pool and the program, so column i
        // always matches pool[i].
        var pool = Homogeneous(problem);
        var program = new LinearProgram(
            demand, problem.Stock.Max(stock => stock.Cost));

        foreach (var pattern in pool)
            program.AddColumn(pattern.Cost, pattern.Coefficients);

        while (pool.Count < MaxColumns)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!program.Solve(MaxSimplexIterations, cancellationToken)
                || !program.IsFeasible())
            {
                return new Result(0, pool, false);
            }

            var duals = program.Duals();
            var entering = Price(problem, duals, weights, limits);

            if (entering is null)
                return new Result(program.Objective(), pool, true);

            pool.Add(entering);
            program.AddColumn(entering.Cost, entering.Coefficients);
        }

        return new Result(0, pool, false);
    }

    private static Pattern? Price(
        CuttingSubproblem problem,
        double[] duals,
        int[] weights,
        int[] limits)
    {
        Pattern? best = null;
        // Starting at minus the tolerance lets a pattern enter only when its reduced cost is
        // clearly negative, so near-zero rounding noise never counts as an improvement.
        var bestReduced = -Tolerance;

        for (var s = 0; s < problem.Stock.Count; s++)
        {
            var stock = problem.Stock[s];
            var found = PatternPricer.Best(
                duals, weights, limits, stock.Capacity);

            if (found is null)
                continue;

            // Reduced cost is the stock cost minus the dual value of its best pattern: cost 10
            // against value 12.5 gives -2.5, which can enter.
            var reduced = stock.Cost - found.Value.Value;

            // Patterns with no parts are skipped; across all stock, only the most negative pattern
            // survives.
            if (reduced >= bestReduced || found.Value.Counts.Sum() == 0)
                continue;

            bestReduced = reduced;
            best = new Pattern(s, found.Value.Counts, stock.Cost);
        }

        return best;
    }

    private static List<Pattern> Homogeneous(CuttingSubproblem problem)
    {
        var patterns = new List<Pattern>();
        var weights = problem.Weights;

        for (var s = 0; s < problem.Stock.Count; s++)
        {
            var stock = problem.Stock[s];

            for (var part = 0; part < weights.Length; part++)
            {
                // A seed repeats one part as often as both capacity and demand allow: capacity
                // 1000, weight 300, quantity 2 gives min(3, 2) = 2.
                var count = Math.Min(
                    stock.Capacity / weights[part],
                    problem.Demands[part].Quantity);

                if (count <= 0)
                    continue;

                var counts = new int[weights.Length];
                counts[part] = count;
                patterns.Add(new Pattern(s, counts, stock.Cost));
            }
        }

        return patterns;
    }

    internal sealed record Result(
        double Bound, IReadOnlyList<Pattern> Pool, bool Converged);
}
