/*
 * Chooses which pending pieces to cut from one stock bar and turns that choice into a placed
 * layout. Fill removes both trims, then picks piece indexes either by a greedy in-order scan or by
 * a bounded knapsack over piece lengths. The chosen parts go to PlanBuilder.Place, which supplies
 * positions, cuts, waste and remnant. The knapsack route returns null when its table would be too
 * large or no length can fit, and Fill then falls back to the greedy scan.
 */
using CutPlanner.Domain;

namespace CutPlanner.Optimization;

internal static class StockFiller
{
    /// <summary>
    /// Caps both the scaled capacity and the item-by-capacity flag table, so the table's memory
    /// stays bounded.
    /// </summary>
    private const long MaxTableCells = 8_000_000;

    public static StockFill? Fill(
        StockItem stock,
        CuttingSettings settings,
        IReadOnlyList<Piece> pieces,
        Length shortestPiece,
        FillStrategy strategy = FillStrategy.FirstFit)
    {
        // If the trims consume the whole bar, it yields an empty fill.
        var usable = stock.Length
            - settings.TrimStart
            - settings.TrimEnd;

        if (!usable.IsPositive)
            return Empty(stock);

        // Only a null from KnapsackPick triggers the greedy scan; an empty list from it is kept
        // and gives an empty fill.
        var chosen = strategy == FillStrategy.Knapsack
            ? KnapsackPick(usable, settings, pieces)
              ?? FirstFitPick(usable, settings, pieces, shortestPiece)
            : FirstFitPick(usable, settings, pieces, shortestPiece);

        return chosen.Count == 0
            ? Empty(stock)
            : Build(stock, settings, pieces, chosen);
    }

    private static List<int> FirstFitPick(
        Length usable,
        CuttingSettings settings,
        IReadOnlyList<Piece> pieces,
        Length shortestPiece)
    {
        var chosen = new List<int>();
        var remaining = usable;

        for (var index = 0; index < pieces.Count; index++)
        {
            var piece = pieces[index];

            if (piece.Taken)
                continue;

            // The first piece on a bar needs no kerf and each later one pays one; extraLength is
            // the least any further piece could still need.
            var extraLength = chosen.Count == 0
                ? shortestPiece
                : settings.Kerf + shortestPiece;

            // Once even the shortest piece cannot fit, no later one can, so the scan stops.
            // Example: usable 1000, kerf 3, lengths 600, 500, 390: take 600 (400 left), skip 503,
            // take 393 (7 left), then stop once kerf plus shortest exceeds 7.
            if (extraLength > remaining)
                break;

            var pieceLength = chosen.Count == 0
                ? piece.Part.Length
                : settings.Kerf + piece.Part.Length;

            if (pieceLength > remaining)
                continue;

            chosen.Add(index);
            remaining -= pieceLength;
        }

        return chosen;
    }

    private static StockFill Build(
        StockItem stock,
        CuttingSettings settings,
        IReadOnlyList<Piece> pieces,
        List<int> chosen)
    {
        var parts = new List<Part>();
        // Parts go in ascending piece-index order on both routes.
        parts.AddRange(chosen.Select(index => pieces[index].Part));

        var placement = PlanBuilder.Place(stock, settings, parts);

        return new StockFill
        {
            Placed = placement.Placed,
            PieceIndexes = chosen,
            UsableRemnant = placement.UsableRemnant,
            Waste = placement.Waste,
            Cuts = placement.Cuts,
        };
    }

    /// <summary>
    /// The whole bar, trims included, counts as waste, with no usable remnant.
    /// </summary>
    private static StockFill Empty(StockItem stock) => new()
    {
        Placed = Array.Empty<PlacedPart>(),
        PieceIndexes = Array.Empty<int>(),
        Waste = stock.Length,
        UsableRemnant = Length.Zero,
        Cuts = 0,
    };

    private static List<int>? KnapsackPick(
        Length usable,
        CuttingSettings settings,
        IReadOnlyList<Piece> pieces)
    {
        var groups = GroupByLength(pieces);

        if (groups.Count == 0)
            return null;

        // Each piece is charged its length plus one kerf, so one kerf is added back to the
        // capacity. n pieces need n lengths and n-1 kerfs, which fit usable exactly when n times
        // (length + kerf) fits usable + kerf.
        var capacity = usable.Millimetres + settings.Kerf.Millimetres;

        var scale = ScaleFor(groups, settings.Kerf, capacity);

        if (scale is null)
            return null;

        // Capacity is floored while weights are ceilinged, so rounding only makes the knapsack
        // stricter and its picks still fit.
        var capacityUnits = (int)decimal.Floor(capacity * scale.Value);
        var items = SplitBinary(groups, settings.Kerf, scale.Value, capacityUnits);

        if (items.Count == 0 ||
            (long)items.Count * (capacityUnits + 1) > MaxTableCells)
        {
            return null;
        }

        var takenPerLength = Solve(items, capacityUnits, groups.Count);
        var chosen = new List<int>();

        // Equal-length pieces are interchangeable, so the first N indexes of each group are taken;
        // sorting restores ascending order.
        for (var group = 0; group < takenPerLength.Length; group++)
            chosen.AddRange(groups[group].Indexes.Take(takenPerLength[group]));

        chosen.Sort();
        return chosen;
    }

    private static List<LengthGroup> GroupByLength(IReadOnlyList<Piece> pieces)
    {
        var groups = new List<LengthGroup>();
        var positionOf = new Dictionary<decimal, int>();

        for (var index = 0; index < pieces.Count; index++)
        {
            if (pieces[index].Taken)
                continue;

            var millimetres = pieces[index].Part.Length.Millimetres;

            // Groups are keyed by exact millimetre value and collect indexes in ascending order.
            if (!positionOf.TryGetValue(millimetres, out var position))
            {
                position = groups.Count;
                positionOf[millimetres] = position;
                groups.Add(new(millimetres, []));
            }

            groups[position].Indexes.Add(index);
        }

        return groups;
    }

    /// <summary>
    /// Picks the first of 1, 10, 100 that makes capacity and every length-plus-kerf whole; 0.5 mm
    /// values give 10. If none does, 100 is used and rounding applies. The scale then drops by tens
    /// while scaled capacity exceeds MaxTableCells; null means even 1 is too large.
    /// </summary>
    private static int? ScaleFor(
        List<LengthGroup> groups,
        Length kerf,
        decimal capacity)
    {
        var scale = 1;

        while (scale <= 100 && !IsWhole(groups, kerf, capacity, scale))
            scale *= 10;

        if (scale > 100)
            scale = 100;

        while (scale > 1 && capacity * scale > MaxTableCells)
            scale /= 10;

        return capacity * scale > MaxTableCells ? null : scale;
    }

    private static bool IsWhole(
        List<LengthGroup> groups,
        Length kerf,
        decimal capacity,
        int scale) => IsWhole(capacity, scale)
        && groups.All(group => IsWhole(
            group.Millimetres + kerf.Millimetres, scale));

    private static bool IsWhole(decimal value, int scale) =>
        decimal.Truncate(value * scale) == value * scale;

    private static List<KnapsackItem> SplitBinary(
        List<LengthGroup> groups,
        Length kerf,
        int scale,
        int capacityUnits)
    {
        var items = new List<KnapsackItem>();

        for (var group = 0; group < groups.Count; group++)
        {
            // A group whose single piece outweighs the capacity is dropped.
            var weight = (int)decimal.Ceiling(
                (groups[group].Millimetres + kerf.Millimetres) * scale);

            if (weight <= 0 || weight > capacityUnits)
                continue;

            // At most capacityUnits / weight pieces of one length can fit, so larger counts are
            // cut down first.
            var remaining = Math.Min(
                groups[group].Indexes.Count, capacityUnits / weight);

            // Binary splitting: chunks 1, 2, 4 and a remainder let any count from zero to the
            // limit be a sum of distinct chunks; 6 pieces become 1, 2 and 3.
            for (var chunk = 1; remaining > 0; chunk *= 2)
            {
                var take = Math.Min(chunk, remaining);
                items.Add(new(group, take, take * weight));
                remaining -= take;
            }
        }

        return items;
    }

    /// <summary>
    /// A 0/1 knapsack whose value equals weight, so it maximises scaled length filled; value[c] is
    /// the best fill within c units.
    /// </summary>
    private static int[] Solve(
        List<KnapsackItem> items, int capacityUnits, int groupCount)
    {
        var value = new int[capacityUnits + 1];
        var chosen = new bool[items.Count * (long)(capacityUnits + 1)];

        for (var item = 0; item < items.Count; item++)
        {
            var weight = items[item].Weight;

            if (weight > capacityUnits)
                continue;

            var row = item * (long)(capacityUnits + 1);

            // Capacity runs downward so each chunk is used at most once.
            for (var used = capacityUnits; used >= weight; used--)
            {
                var candidate = value[used - weight] + weight;

                if (candidate <= value[used])
                    continue;

                value[used] = candidate;
                // Marks that this item improved the fill at this capacity; the backtrack below
                // reads it.
                chosen[row + used] = true;
            }
        }

        var takenPerLength = new int[groupCount];
        var remaining = capacityUnits;

        // Walking items backwards from full capacity, a set flag puts the item in the optimum,
        // crediting its count to its group and removing its weight.
        for (var item = items.Count - 1; item >= 0; item--)
        {
            if (!chosen[item * (long)(capacityUnits + 1) + remaining])
                continue;

            takenPerLength[items[item].Group] += items[item].Count;
            remaining -= items[item].Weight;
        }

        return takenPerLength;
    }

    private sealed record LengthGroup(decimal Millimetres, List<int> Indexes);

    private sealed record KnapsackItem(int Group, int Count, int Weight);
}

internal sealed record StockFill
{
    public required IReadOnlyList<PlacedPart> Placed { get; init; }
    public required IReadOnlyList<int> PieceIndexes { get; init; }
    public required Length Waste { get; init; }
    public required Length UsableRemnant { get; init; }
    public required int Cuts { get; init; }

    /// <summary>
    /// Sums placed part lengths only; kerfs and trims are excluded.
    /// </summary>
    public Length UsedLength =>
        Placed.Aggregate(Length.Zero, (sum, placed) => sum + placed.Part.Length);

    public int Count => Placed.Count;
}
