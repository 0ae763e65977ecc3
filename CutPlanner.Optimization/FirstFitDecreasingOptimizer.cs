using System;
using System.Collections.Generic;
using System.Linq;
using CutPlanner.Domain;

namespace CutPlanner.Optimization;

/// <summary>
/// A seedable cutting optimizer that is deterministic by default. For each material it expands the
/// parts into single pieces, longest first, and fills one stock bar at a time. For every bar it
/// scores the fill of each stock pool and keeps the best one for the settings' goal.
///
/// <para>With a seed, the optimizer sometimes swaps nearby pieces in the order and sometimes takes
/// the runner-up fill, so different seeds give different plans. Without a seed it never does
/// either.</para>
/// </summary>
public sealed class FirstFitDecreasingOptimizer : ICuttingOptimizer
{
    /// <summary>
    /// A seeded run takes the runner-up fill for a bar with this chance, whenever more than one
    /// pool can fill it.
    /// </summary>
    private const double JitterProbability = 0.35;
    /// <summary>
    /// Per piece, the chance of swapping it with one of the next SwapWindow pieces; so a piece
    /// drifts only a few places from its longest-first slot.
    /// </summary>
    private const double SwapProbability = 0.25;
    private const int SwapWindow = 6;

    private readonly int? _seed;
    private readonly FillStrategy _fill;

    /// <summary>
    /// Builds an optimizer. With no <paramref name="seed"/> the result is fully deterministic (first
    /// fit, longest piece first); with one, the order is jittered. <paramref name="fill"/> selects
    /// how a single bar is filled.
    /// </summary>
    public FirstFitDecreasingOptimizer(int? seed = null, FillStrategy fill = FillStrategy.FirstFit)
    {
        _seed = seed;
        _fill = fill;
    }

    /// <summary>
    /// The seed is part of the name so seeded runs of the same fill strategy can be told apart.
    /// </summary>
    public string Name => _seed is null ? $"FFD/{_fill}" : $"FFD/{_fill}#{_seed}";

    public CuttingPlan Optimize(CuttingTask task, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(task);

        var layouts = new List<CutLayout>();
        var unplaced = new List<UnplacedPart>();

        // One Random is shared by all materials, so the order of materials affects what each seed
        // produces.
        var random = _seed is null ? null : new Random(_seed.Value);

        foreach (var materialId in MaterialOrder(task))
        {
            cancellationToken.ThrowIfCancellationRequested();
            OptimizeMaterial(task, materialId, layouts, unplaced, random, _fill, cancellationToken);
        }

        return PlanBuilder.Plan(layouts, unplaced);
    }

    /// <summary>Materials in the order the task lists their parts.</summary>
    private static IEnumerable<string> MaterialOrder(CuttingTask task) =>
        task.Parts.Select(part => part.MaterialId).Distinct(StringComparer.Ordinal);

    private static void OptimizeMaterial(
        CuttingTask task,
        string materialId,
        List<CutLayout> layouts,
        List<UnplacedPart> unplaced,
        Random? random,
        FillStrategy fill,
        CancellationToken cancellationToken)
    {
        var settings = task.SettingsFor(materialId);
        var pieces = ExpandPieces(task, materialId, random);

        if (pieces.Count == 0)
        {
            return;
        }

        // Pools are ordered remnants first, then by priority, then longest first; this order is
        // also the last tiebreaker in Score through the pool index.
        var pools = task.Stock
            .Where(s => string.Equals(s.MaterialId, materialId, StringComparison.Ordinal) && s.Length.IsPositive)
            .Where(s => s.IsInStock)
            .OrderBy(s => s.IsRemnant ? 0 : 1)                   // remnants before main stock
            .ThenBy(s => s.Priority)
            .ThenByDescending(s => s.Length.Millimetres)
            .Select(s => new StockPool(s))
            .ToList();

        if (pools.Count == 0)
        {
            CollectUnplaced(pieces, unplaced, UnplacedReason.NoStockForMaterial);
            return;
        }

        // The longest piece a beam could ever hold.
        var longestStock = pools.Max(p => (p.Stock.Length - settings.TrimStart - settings.TrimEnd).Millimetres);

        var knownPatterns = new HashSet<string>(StringComparer.Ordinal);
        var remainingPieces = pieces.Count;
        var takenSinceCompaction = 0;

        while (remainingPieces > 0)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Computed before each bar from the untaken pieces; passed to the filler as the
            // smallest piece still to be placed.
            var shortestPiece = ShortestUntaken(pieces);

            // Fill the bar from the pool whose fill scores best for the goal; a seeded run
            // sometimes takes the runner-up instead.
            var pick = SelectBestFill(pools, pieces, settings, knownPatterns, shortestPiece, random, fill);

            // No pool can fill a bar with any remaining piece, so the rest are reported below.
            if (pick is null)
            {
                break;
            }

            var chosen = pick.Value.pool;
            var bestFill = pick.Value.fill;
            var layout = new CutLayout
            {
                MaterialId = materialId,
                Stock = chosen.Stock,
                Parts = bestFill.Placed,
                Waste = bestFill.Waste,
                UsableRemnant = bestFill.UsableRemnant,
                Cuts = bestFill.Cuts,
            };

            layouts.Add(layout);
            // Recording the pattern lets the MinimizePatterns goal favour repeating it on
            // later bars.
            knownPatterns.Add(layout.PatternKey);
            chosen.Take();
            // Indexes refer to the current pieces list, so compaction must only run after they are
            // marked taken.
            foreach (var index in bestFill.PieceIndexes)
            {
                pieces[index].Taken = true;
            }

            remainingPieces -= bestFill.PieceIndexes.Count;

            // Drop taken pieces from the working list once more than 64 have been taken since the
            // last rebuild and they make up more than half of the list.
            takenSinceCompaction += bestFill.PieceIndexes.Count;
            // Compaction is batched because RemoveAll is linear; doing it per bar would make long
            // orders quadratic.
            if (takenSinceCompaction > 64 && takenSinceCompaction * 2 > pieces.Count)
            {
                pieces.RemoveAll(piece => piece.Taken);
                takenSinceCompaction = 0;
            }
        }

        // ToList snapshots the untaken pieces before grouping; parts are grouped by Part, so one
        // entry is reported per distinct part.
        foreach (var group in pieces.Where(p => !p.Taken).ToList().GroupBy(p => p.Part))
        {
            var reason = group.Key.Length.Millimetres > longestStock
                ? UnplacedReason.LongerThanStock
                : UnplacedReason.OutOfStock;
            unplaced.Add(new UnplacedPart { Part = group.Key, Quantity = group.Count(), Reason = reason });
        }
    }

    /// <summary>Expands the programme into individual pieces, jittered for a seeded run.</summary>
    private static List<Piece> ExpandPieces(CuttingTask task, string materialId, Random? random)
    {
        // Parts with zero quantity or non-positive length are dropped silently and never reported
        // as unplaced.
        var pieces = task.Parts
            .Where(p => string.Equals(p.MaterialId, materialId, StringComparison.Ordinal))
            .Where(p => p.Quantity > 0 && p.Length.IsPositive)
            .SelectMany(p => Enumerable.Repeat(p, p.Quantity))
            .Select((part, index) => (part, index))
            .OrderByDescending(x => x.part.Length.Millimetres)
            .ThenBy(x => x.part.Priority)
            .ThenBy(x => x.part.Label, StringComparer.Ordinal)
            .ThenBy(x => x.index)
            .Select((x, order) => new Piece(x.part, order))
            .ToList();

        if (random is not null)
        {
            Perturb(pieces, random);
        }

        return pieces;
    }

    /// <summary>Occasionally swaps nearby pieces, so seeded runs explore different orders.</summary>
    private static void Perturb(List<Piece> pieces, Random random)
    {
        // Pieces can be swapped again from later positions, so one piece may move further than
        // SwapWindow in total.
        for (var i = 0; i < pieces.Count - 1; i++)
        {
            if (random.NextDouble() >= SwapProbability)
            {
                continue;
            }

            // Near the end the window shrinks so j stays in range; for i = Count - 2 the only
            // choice is the last piece.
            var window = Math.Min(SwapWindow, pieces.Count - i - 1);
            var j = i + 1 + random.Next(window);
            (pieces[i], pieces[j]) = (pieces[j], pieces[i]);
        }
    }

    /// <summary>The shortest piece that has not been cut yet — no future beam can hold less.</summary>
    private static Length ShortestUntaken(List<Piece> pieces)
    {
        // Returns zero when every piece is taken; the loop only calls this while pieces remain.
        var shortest = Length.Zero;
        var found = false;

        foreach (var piece in pieces)
        {
            if (!piece.Taken && (!found || piece.Part.Length < shortest))
            {
                shortest = piece.Part.Length;
                found = true;
            }
        }

        return shortest;
    }

    private static void CollectUnplaced(IEnumerable<Piece> pieces, List<UnplacedPart> unplaced, UnplacedReason reason)
    {
        foreach (var group in pieces.GroupBy(p => p.Part))
        {
            unplaced.Add(new UnplacedPart { Part = group.Key, Quantity = group.Count(), Reason = reason });
        }
    }

    /// <summary>
    /// Fills a bar from every stock pool that still has stock and keeps the fill with the best
    /// score.
    /// </summary>
    private static (StockPool pool, StockFill fill)? SelectBestFill(
        List<StockPool> pools,
        List<Piece> pieces,
        CuttingSettings settings,
        HashSet<string> knownPatterns,
        Length shortestPiece,
        Random? random,
        FillStrategy fill)
    {
        var candidates = new List<(StockPool pool, StockFill fill, decimal[] score)>();

        for (var i = 0; i < pools.Count; i++)
        {
            var pool = pools[i];
            if (!pool.HasStock)
            {
                continue;
            }

            var filled = StockFiller.Fill(pool.Stock, settings, pieces, shortestPiece, fill);
            // Pools whose bar can hold none of the remaining pieces are not candidates.
            if (filled.Count == 0)
            {
                continue;
            }

            candidates.Add((pool, filled, Score(pool.Stock, filled, settings, knownPatterns, i)));
        }

        if (candidates.Count == 0)
        {
            return null;
        }

        var bestIndex = 0;
        for (var i = 1; i < candidates.Count; i++)
        {
            if (IsBetter(candidates[i].score, candidates[bestIndex].score))
            {
                bestIndex = i;
            }
        }

        // A seeded run occasionally settles for a near-best fill to climb out of local optima.
        if (random is not null && candidates.Count > 1 && random.NextDouble() < JitterProbability)
        {
            var alternative = PickAlternative(candidates, bestIndex);
            if (alternative is not null)
            {
                bestIndex = alternative.Value;
            }
        }

        return (candidates[bestIndex].pool, candidates[bestIndex].fill);
    }

    private static int? PickAlternative(
        List<(StockPool pool, StockFill fill, decimal[] score)> candidates,
        int bestIndex)
    {
        // Returns the best candidate other than the winner, using the same ranking.
        int? second = null;
        for (var i = 0; i < candidates.Count; i++)
        {
            if (i == bestIndex)
            {
                continue;
            }

            if (second is null || IsBetter(candidates[i].score, candidates[second.Value].score))
            {
                second = i;
            }
        }

        return second;
    }

    /// <summary>
    /// Ranks a beam fill for the settings' goal; scores are compared element by element and lower
    /// is better. Remnants come first when the settings prefer them. Pattern reuse counts patterns
    /// already in use for this material.
    /// </summary>
    private static decimal[] Score(StockItem stock, StockFill fill, CuttingSettings settings, HashSet<string> knownPatterns, int poolIndex)
    {
        // The remnant tier is always 0 or 1, so it dominates every other component except the
        // pattern penalty.
        var preferenceTier = settings.PreferRemnants && stock.IsRemnant ? 0m : 1m;
        var waste = fill.Waste.Millimetres;
        // Negated so that more pieces, being lower, ranks better.
        var negativePartCount = -fill.Count; // more parts per beam is better
        var patternPenalty = knownPatterns.Contains(CutLayout.PatternKeyOf(stock, fill.Placed)) ? 0m : 1m;
        var wastePlusRemnant = fill.Waste.Millimetres + fill.UsableRemnant.Millimetres;
        // Rounded to four places so near-equal ratios tie and fall through to waste.
        var cutsPerPart = Math.Round(fill.Cuts / (decimal)fill.Count, 4);

        return settings.Goal switch
        {
            OptimizationGoal.MinimizeRemnants => [preferenceTier, wastePlusRemnant, negativePartCount, stock.Priority, poolIndex],
            OptimizationGoal.MinimizeStockCount => [preferenceTier, negativePartCount, waste, stock.Priority, poolIndex],
            OptimizationGoal.MinimizeCuts => [preferenceTier, cutsPerPart, waste, negativePartCount, stock.Priority, poolIndex],
            OptimizationGoal.MinimizeCost => [preferenceTier, stock.Price, waste, negativePartCount, stock.Priority, poolIndex],
            OptimizationGoal.MinimizePatterns => [patternPenalty, preferenceTier, waste, negativePartCount, stock.Priority, poolIndex],
            // Any other goal ranks by waste, then parts per beam, then stock priority, then a
            // stable pool index.
            _ => [preferenceTier, waste, negativePartCount, stock.Priority, poolIndex],
        };
    }

    private static bool IsBetter(decimal[] candidate, decimal[] current)
    {
        // Arrays from one Score call share a length; the shorter bound only guards mismatches.
        for (var i = 0; i < candidate.Length && i < current.Length; i++)
        {
            if (candidate[i] != current[i])
            {
                return candidate[i] < current[i];
            }
        }

        // Equal scores keep the earlier candidate, so pool order wins ties.
        return false;
    }
}
