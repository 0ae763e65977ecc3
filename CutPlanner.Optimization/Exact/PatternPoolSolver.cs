/*
 * Finds the cheapest whole-number count of cutting patterns that covers a subproblem's demand,
 * keeping only solutions cheaper than a given incumbent. Solve first runs a greedy cover to set an
 * early bound. It then runs a depth-first branch and bound whose nodes share the best cost, node
 * counter, stopwatch and pattern pool. Each node bounds itself with a linear relaxation that may
 * price up to four new patterns into the shared pool. It then branches on a fractional pair of
 * single-piece rows (together, then apart) or on the most fractional pattern (one more copy, then
 * excluded). Pricing runs a knapsack per stock type that treats rows held together as one group
 * and splits its search when a pattern joins groups held apart.
 */
using System.Diagnostics;

namespace CutPlanner.Optimization.Exact;

/// <summary>
/// Minimises a subproblem's value over integer combinations of a finite pattern pool by
/// branch and bound. The bound at each node is the continuous relaxation of the pool,
/// extended by a few priced columns.
/// </summary>
internal sealed class PatternPoolSolver
{
    private readonly CuttingSubproblem problem;
    private readonly List<Pattern> pool;
    private readonly double costScale;
    private readonly double? commonCost;
    private readonly TimeSpan budget;
    private readonly int nodeLimit;
    /// <summary>
    /// Started when the solver is built, so the time budget also covers seeding.
    /// </summary>
    private readonly Stopwatch stopwatch = Stopwatch.StartNew();
    private readonly int rows;
    private readonly UnitColumns units;

    /// <summary>
    /// Counts nodes over the whole search, not per branch.
    /// </summary>
    private int nodes;
    private double bestCost;
    private Dictionary<int, int>? bestCounts;

    private PatternPoolSolver(CuttingSubproblem problem, IEnumerable<Pattern> pool,
        double incumbent, TimeSpan budget, int nodeLimit)
    {
        this.problem = problem;
        // The pool is copied because Relax appends priced patterns to it; it only grows, so an
        // index into it stays valid for the whole search and for the returned counts.
        this.pool = [.. pool];
        this.budget = budget;
        this.nodeLimit = nodeLimit;
        rows = problem.Demands.Count;
        units = new UnitColumns(rows);
        // Starting at the incumbent means only solutions cheaper than it by more than the
        // tolerance are recorded; bestCounts stays null if none is found.
        bestCost = incumbent;
        // Largest cost in the pool at construction; it is handed to every master program and is
        // not updated when priced patterns are added.
        costScale = this.pool.Max(pattern => pattern.Cost);

        var first = this.pool[0].Cost;
        // A common cost is kept only when every pattern, and every stock type that pricing may add
        // a column for, costs the same positive amount; the bound can then be rounded up to a whole
        // number of patterns.
        commonCost = this.pool.TrueForAll(pattern => Math.Abs(pattern.Cost - first) < Tolerance) && first > Tolerance
            && problem.Stock.All(stock => Math.Abs(stock.Cost - first) < Tolerance)
            ? first : null;
    }

    public static Result? Solve(CuttingSubproblem problem, IReadOnlyList<Pattern> pool, double incumbent,
        TimeSpan budget, int nodeLimit, CancellationToken cancellationToken)
    {
        // The constructor also needs at least one pattern, for its maximum and its first cost.
        if (pool.Count == 0)
        {
            return null;
        }

        var solver = new PatternPoolSolver(problem, pool, incumbent, budget, nodeLimit);
        // Seeding runs before the search so its cost, if below the incumbent, already prunes
        // subtrees from the root on.
        solver.Seed();
        solver.Visit(problem.Demand, null, [], new Dictionary<int, int>(), 0, 0, cancellationToken);

        // Counts are spread over the final pool, which includes every pattern priced during the
        // search, so Result.Counts lines up with Result.Pool.
        return solver.bestCounts is null ? null
            : new Result(solver.pool, solver.Spread(solver.bestCounts), solver.bestCost);
    }

    /// <summary>
    /// Turns a sparse count map keyed by pool index into a dense array the length of the current
    /// pool; unused patterns stay zero.
    /// </summary>
    private int[] Spread(Dictionary<int, int> counts)
    {
        var result = new int[pool.Count];
        foreach (var (index, repeats) in counts)
        {
            result[index] += repeats;
        }

        return result;
    }

    /// <summary>
    /// Greedy cover: each step takes the pattern with the highest weighted coverage of the open
    /// demand per unit cost and applies it as often as Repeats gives. It stops without recording
    /// when no pattern covers anything or the running cost reaches the best cost.
    /// </summary>
    private void Seed()
    {
        var residual = (double[])problem.Demand.Clone();
        var counts = new Dictionary<int, int>();
        var value = 0.0;

        while (residual.Any(value => value > Tolerance))
        {
            var best = -1;
            var bestRatio = 0.0;
            for (var index = 0; index < pool.Count; index++)
            {
                var covered = 0.0;
                for (var row = 0; row < rows; row++)
                {
                    covered += Math.Min(residual[row], pool[index].Counts[row]) * problem.Demands[row].Weight;
                }

                var ratio = covered / pool[index].Cost;
                // Because bestRatio starts at zero, a pattern must cover something to be chosen;
                // on ties the earlier index wins.
                if (ratio > bestRatio + Tolerance)
                {
                    bestRatio = ratio;
                    best = index;
                }
            }

            if (best < 0)
            {
                return;
            }

            var repeats = Repeats(residual, pool[best]);
            counts[best] = counts.GetValueOrDefault(best) + repeats;
            value += pool[best].Cost * repeats;
            Subtract(residual, pool[best], repeats);
            if (value >= bestCost)
            {
                return;
            }
        }

        Record(counts, value);
    }

    /// <summary>
    /// Copies to apply: the smallest, over rows the pattern serves that still have demand, of the
    /// copies needed to finish that row. Example: residual [5, 1] with counts [2, 1] gives
    /// ceil(5/2)=3 and ceil(1/1)=1, so 1 copy. Zero when the pattern serves no open row.
    /// </summary>
    private static int Repeats(double[] residual, Pattern pattern)
    {
        var repeats = int.MaxValue;
        for (var row = 0; row < residual.Length; row++)
        {
            if (pattern.Counts[row] > 0 && residual[row] > Tolerance)
            {
                repeats = Math.Min(repeats, (int)Math.Ceiling(residual[row] / pattern.Counts[row]));
            }
        }

        return repeats == int.MaxValue ? 0 : Math.Max(repeats, 1);
    }

    private static void Subtract(double[] residual, Pattern pattern, int repeats)
    {
        for (var row = 0; row < residual.Length; row++)
        {
            // Clamped at zero so overproduction on one row never turns into negative demand for
            // later bounds.
            residual[row] = Math.Max(0, residual[row] - pattern.Counts[row] * (double)repeats);
        }
    }

    /// <summary>
    /// One search node: residual is the demand still open after the fixed copies in counts, which
    /// together cost cost; restrictions and excluded narrow the patterns the relaxation may use.
    /// Children get new collections, so a node's own inputs are never changed.
    /// </summary>
    private void Visit(double[] residual, Restriction? restrictions, HashSet<int> excluded,
        Dictionary<int, int> counts, double cost, int depth, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The post-increment lets exactly nodeLimit nodes do work: with a limit of 3, counts 0, 1
        // and 2 pass and the fourth call returns. Hitting any limit drops the subtree unrecorded.
        if (nodes++ >= nodeLimit || depth >= MaxDepth || stopwatch.Elapsed > budget)
        {
            return;
        }

        // The fixed copies alone meet all demand, so this is an integer solution at the given
        // cost.
        if (!residual.Any(value => value > Tolerance))
        {
            Record(counts, cost);
            return;
        }

        var relaxation = Relax(residual, restrictions, excluded, cancellationToken);
        if (relaxation is not { } relax)
        {
            return;
        }

        var (values, value) = relax;
        // Prune when even the relaxed remainder cannot beat the best cost by the tolerance.
        if (cost + value >= bestCost - Tolerance)
        {
            return;
        }

        // Pair branching comes first and leaves residual and counts unchanged; only the
        // restriction chain grows, and the together branch runs before the apart one.
        var pair = ChoosePair(values, residual, restrictions);
        if (pair is not null)
        {
            var (left, right) = pair.Value;
            var together = new Restriction(left, right, true, restrictions);
            Visit(residual, together, excluded, counts, cost, depth + 1, cancellationToken);

            var apart = new Restriction(left, right, false, restrictions);
            Visit(residual, apart, excluded, counts, cost, depth + 1, cancellationToken);
            return;
        }

        var fractional = MostFractional(values, excluded, restrictions);
        // No eligible pattern is fractional, so the relaxation is taken as integral: its rounded
        // values join the fixed copies and are recorded at the bound's cost.
        if (fractional < 0)
        {
            Record(Combine(counts, values), cost + value);
            return;
        }

        // Include branch: fix one more copy of the most fractional pattern and remove what it cuts
        // from the residual; the exclude branch then bars that pattern from every relaxation
        // below.
        var includesPattern = (double[])residual.Clone();
        Subtract(includesPattern, pool[fractional], 1);
        var withPattern = new Dictionary<int, int>(counts) { [fractional] = counts.GetValueOrDefault(fractional) + 1 };
        Visit(includesPattern, restrictions, excluded, withPattern, cost + pool[fractional].Cost,
            depth + 1, cancellationToken);

        var excludesPattern = new HashSet<int>(excluded) { fractional };
        Visit(residual, restrictions, excludesPattern, counts, cost, depth + 1, cancellationToken);
    }

    /// <summary>
    /// Keeps a solution only if it is cheaper by more than the tolerance. The map is stored by
    /// reference; no caller changes a map after passing it here.
    /// </summary>
    private void Record(Dictionary<int, int> counts, double cost)
    {
        if (cost >= bestCost - Tolerance)
        {
            return;
        }

        bestCost = cost;
        bestCounts = counts;
    }

    /// <summary>
    /// Adds the relaxation's values, rounded to nearest, to the fixed copies; value positions match
    /// pool indices.
    /// </summary>
    private static Dictionary<int, int> Combine(Dictionary<int, int> counts, double[] values)
    {
        var result = new Dictionary<int, int>(counts);
        for (var index = 0; index < values.Length; index++)
        {
            var repeats = (int)Math.Round(values[index]);
            if (repeats > 0)
            {
                result[index] = result.GetValueOrDefault(index) + repeats;
            }
        }

        return result;
    }

    /// <summary>
    /// Picks the allowed, non-excluded pattern whose value is farthest from its nearest integer,
    /// ignoring distances within the tolerance. Example: 2.3 and 1.6 are 0.3 and 0.4 away, so 1.6's
    /// pattern wins; ties keep the lower index. Returns -1 when none is fractional.
    /// </summary>
    private int MostFractional(double[] values, HashSet<int> excluded, Restriction? restrictions)
    {
        var chosen = -1;
        var best = Tolerance;
        for (var index = 0; index < values.Length; index++)
        {
            if (excluded.Contains(index) || restrictions?.Allows(pool[index]) == false)
            {
                continue;
            }

            var fraction = Math.Abs(values[index] - Math.Round(values[index]));
            if (fraction > best)
            {
                best = fraction;
                chosen = index;
            }
        }

        return chosen;
    }

    /// <summary>
    /// For each pair of rows that need one piece, still have demand and appear in a pattern with
    /// positive value, sums the values of such patterns containing both. Eligible pairs have a
    /// fractional sum and no restriction either way; the one nearest 0.5 wins. Example: sums 0.3
    /// and 0.6 are 0.2 and 0.1 from 0.5, so the 0.6 pair is chosen.
    /// </summary>
    private (int left, int right)? ChoosePair(double[] values, double[] residual, Restriction? restrictions)
    {
        var usage = new Dictionary<(int, int), double>();
        for (var index = 0; index < values.Length; index++)
        {
            if (values[index] <= Tolerance)
            {
                continue;
            }

            var unit = new List<int>();
            for (var row = 0; row < rows; row++)
            {
                if (pool[index].Counts[row] > 0 && problem.Demands[row].Quantity == 1 && residual[row] > Tolerance)
                {
                    unit.Add(row);
                }
            }

            for (var left = 0; left < unit.Count; left++)
            {
                for (var right = left + 1; right < unit.Count; right++)
                {
                    var pair = (unit[left], unit[right]);
                    usage[pair] = usage.GetValueOrDefault(pair) + values[index];
                }
            }
        }

        (int, int)? chosen = null;
        var closest = double.MaxValue;
        foreach (var ((left, right), total) in usage)
        {
            if (Math.Abs(total - Math.Round(total)) <= Tolerance || restrictions?.Holds(left, right, true) == true
                || restrictions?.Holds(left, right, false) == true)
            {
                continue;
            }

            var away = Math.Abs(total - 0.5);
            if (away < closest)
            {
                closest = away;
                chosen = (left, right);
            }
        }

        return chosen;
    }

    private const double Tolerance = 1e-6;
    /// <summary>Iterations given to the restricted-master solve at each node.</summary>
    private const int MaxSimplexIterations = 20000;
    /// <summary>Column-generation rounds within one node's bound.</summary>
    private const int MaxColumnsPerNode = 4;
    /// <summary>Knapsack solves allowed per stock when branching on conflicting groups.</summary>
    private const int MaxConflictSolves = 64;
    /// <summary>Deepest branching level explored.</summary>
    private const int MaxDepth = 2000;

    /// <summary>The best integer solution found: its pattern counts in <see cref="Pool"/>, and their cost.</summary>
    internal sealed record Result(IReadOnlyList<Pattern> Pool, int[] Counts, double Cost);

    /// <summary>
    /// The bound rounds the objective up only when every pattern's cost is one common value.
    /// </summary>
    private double RoundUp(double bound) =>
        commonCost is null ? bound : Math.Ceiling(bound / commonCost.Value - Tolerance) * commonCost.Value;

    /// <summary>
    /// The continuous relaxation of the pool under the node's restrictions and exclusions,
    /// extended by at most a few priced columns. Null when the master cannot be solved or
    /// is infeasible.
    /// </summary>
    private (double[] Values, double Cost)? Relax(double[] residual, Restriction? restrictions,
        HashSet<int> excluded, CancellationToken cancellationToken)
    {
        // The master takes the residual as its demand; variable maps each added column to its pool
        // index, and basis entries without a mapping are skipped below.
        var master = new LinearProgram(residual, costScale, units);
        var variable = new Dictionary<int, int>();
        for (var index = 0; index < pool.Count; index++)
        {
            if (!excluded.Contains(index) && (restrictions?.Allows(pool[index]) ?? true))
            {
                variable[master.AddColumn(pool[index].Cost, pool[index].Coefficients)] = index;
            }
        }

        var extensions = 0;
        while (true)
        {
            if (!master.Solve(MaxSimplexIterations, cancellationToken) || !master.IsFeasible())
            {
                return null;
            }

            // The master is re-solved after each added column. With MaxColumnsPerNode at 4,
            // extensions 0 to 3 each price one column and the check after the fifth solve ends the
            // loop.
            if (extensions++ >= MaxColumnsPerNode)
            {
                break;
            }

            // A null candidate means no improving column, so the current solve is the bound.
            var candidate = Price(residual, restrictions, master.Duals(), cancellationToken);
            if (candidate is null)
            {
                break;
            }

            // Priced patterns join the shared pool for good, so later nodes and the final result
            // can use them.
            pool.Add(candidate);
            variable[master.AddColumn(candidate.Cost, candidate.Coefficients)] = pool.Count - 1;
        }

        var values = new double[pool.Count];
        var (basis, basicValues) = master.BasicSolution();
        for (var position = 0; position < basis.Length; position++)
        {
            if (variable.TryGetValue(basis[position], out var index))
            {
                // Negative basic values are clamped to zero so rounding and branching never see
                // them.
                values[index] = Math.Max(0, basicValues[position]);
            }
        }

        // With a common cost of 10, an objective of 23 becomes ceil(2.3 − 1e-6)·10 = 30; the
        // tolerance keeps 30.0000001 at 30 rather than 40.
        return (values, RoundUp(master.Objective()));
    }

    /// <summary>
    /// Prices a new pattern over the stock types: rows held together by a restriction form
    /// one group taken at most once, and groups held apart may not share a pattern. Null
    /// when no pattern with negative reduced cost is found, or it is already in the pool.
    /// </summary>
    private Pattern? Price(double[] residual, Restriction? restrictions, double[] duals,
        CancellationToken cancellationToken)
    {
        // Open rows are grouped by their merged root, so rows held together are priced as one item
        // whose weight and dual are the sums of its rows.
        var merged = new MergedLengths(rows, restrictions);
        var groupOf = new Dictionary<int, int>();
        var groups = new List<List<int>>();
        for (var row = 0; row < rows; row++)
        {
            if (residual[row] <= Tolerance)
            {
                continue;
            }

            var root = merged.Find(row);
            if (!groupOf.TryGetValue(root, out var index))
            {
                index = groups.Count;
                groupOf[root] = index;
                groups.Add([]);
            }

            groups[index].Add(row);
        }

        if (groups.Count == 0)
        {
            return null;
        }

        var weights = new int[groups.Count];
        var values = new double[groups.Count];
        var limits = new int[groups.Count];
        for (var index = 0; index < groups.Count; index++)
        {
            foreach (var row in groups[index])
            {
                weights[index] += problem.Demands[row].Weight;
                values[index] += duals[row];
            }

            // A group of several rows may be taken at most once; a single row may repeat up to its
            // remaining demand, truncated and capped at int.MaxValue.
            limits[index] = groups[index].Count > 1 ? 1 : (int)Math.Min(residual[groups[index][0]], int.MaxValue);
        }

        var conflicts = Conflicts(restrictions, merged, groupOf);
        Pattern? best = null;
        var bestReduced = -Tolerance;
        for (var stock = 0; stock < problem.Stock.Count; stock++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The solve budget is reset per stock type, so MaxConflictSolves bounds knapsack calls
            // per stock, not per pricing.
            var solves = 0;
            var found = Constrained(values, weights, limits, conflicts, problem.Stock[stock].Capacity,
                new HashSet<int>(), ref solves);
            if (found is null)
            {
                continue;
            }

            // Reduced cost is the stock's cost minus the pattern's dual value; only the most
            // negative below -Tolerance is kept.
            var reduced = problem.Stock[stock].Cost - found.Value.Value;
            if (reduced >= bestReduced)
            {
                continue;
            }
            var counts = new int[rows];
            var pieces = 0;
            for (var index = 0; index < groups.Count; index++)
            {
                foreach (var row in groups[index])
                {
                    // Each row of a group receives the group's count, so taking a merged group
                    // once cuts one piece of each of its rows.
                    counts[row] += found.Value.Counts[index];
                    pieces += found.Value.Counts[index];
                }
            }

            // An empty knapsack result, which occurs when no item has positive value, is not a
            // column.
            if (pieces == 0)
            {
                continue;
            }

            bestReduced = reduced;
            best = new Pattern(stock, counts, problem.Stock[stock].Cost);
        }

        // A duplicate of an existing pattern gives null, which ends column generation for this
        // node instead of adding the same column again.
        return best is not null && pool.Exists(pattern =>
            pattern.Stock == best.Stock && pattern.Counts.SequenceEqual(best.Counts)) ? null : best;
    }

    /// <summary>Group pairs that some restriction keeps apart.</summary>
    private static List<(int, int)> Conflicts(Restriction? restrictions, MergedLengths merged,
        Dictionary<int, int> groupOf)
    {
        // Only apart restrictions between two different open groups count; restrictions on a row
        // with no residual drop out.
        var pairs = new List<(int, int)>();
        for (var node = restrictions; node is not null; node = node.Parent)
        {
            if (!node.Together && groupOf.TryGetValue(merged.Find(node.Left), out var left)
                && groupOf.TryGetValue(merged.Find(node.Right), out var right) && left != right)
            {
                pairs.Add((left, right));
            }
        }

        return pairs;
    }

    /// <summary>
    /// <see cref="PatternPricer.Best"/>'s search without the conflict pairs: a candidate
    /// violating one branches on blocking either of its groups. Null when no pattern is
    /// found or the solve budget runs out.
    /// </summary>
    private static (double Value, int[] Counts)? Constrained(double[] values, int[] weights, int[] limits,
        List<(int Left, int Right)> conflicts, int capacity, IReadOnlySet<int> blocked, ref int solves)
    {
        // solves is shared by reference through the whole recursion, so the cap counts every
        // knapsack call in this search tree.
        if (++solves > MaxConflictSolves)
        {
            return null;
        }

        // Blocked groups get zero value, which the knapsack skips, and their counts are zeroed
        // again after the solve.
        var masked = (double[])values.Clone();
        foreach (var index in blocked)
        {
            masked[index] = 0;
        }

        var found = PatternPricer.Best(masked, weights, limits, capacity);
        if (found is null)
        {
            return null;
        }

        var counts = found.Value.Counts;
        foreach (var index in blocked)
        {
            counts[index] = 0;
        }

        var violation = conflicts.FindIndex(pair => counts[pair.Left] > 0 && counts[pair.Right] > 0);
        if (violation < 0)
        {
            var value = 0.0;
            for (var index = 0; index < counts.Length; index++)
            {
                // The value is recomputed from the unmasked values on the final counts.
                value += counts[index] * values[index];
            }

            return (value, counts);
        }

        // The first violated pair is split: one solve blocks its left group, one its right, and
        // the higher value is kept, with ties or a missing right result keeping the left. Example:
        // conflict (0, 2) with both taken gives one branch barring group 0 and one barring group
        // 2.
        var (left, right) = conflicts[violation];
        var underLeft = Constrained(values, weights, limits, conflicts, capacity,
            new HashSet<int>(blocked) { left }, ref solves);
        var underRight = Constrained(values, weights, limits, conflicts, capacity,
            new HashSet<int>(blocked) { right }, ref solves);
        return underLeft is null ? underRight : underRight is not null && underRight.Value.Value > underLeft.Value.Value
            ? underRight : underLeft;
    }
}
