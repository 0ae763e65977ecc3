namespace CutPlanner.Domain;

/// <summary>Where a part sits on a stock item.</summary>
public sealed record PlacedPart
{
    public required Part Part { get; init; }
    public required Length Offset { get; init; }

    /// <summary>
    /// Only the part's own length is added: an 800 mm part at offset 1200 mm ends at 2000 mm.
    /// </summary>
    public Length End => Offset + Part.Length;
}

/// <summary>
/// One stock item and the parts cut from it. It stands for every identical copy of
/// the same pattern, indistinguishable by the plan — so there is deliberately no
/// stock-item id: "bar 3" only has a meaning once concrete stock is matched to the
/// cut list on site. <see cref="Repetitions"/> is the multiplier.
/// </summary>
public sealed record CutLayout
{
    /// <summary>
    /// PatternKey reads the material from Stock, not from this property, so this value does not
    /// affect how layouts group.
    /// </summary>
    public required string MaterialId { get; init; }
    public required StockItem Stock { get; init; }
    public required IReadOnlyList<PlacedPart> Parts { get; init; }

    /// <summary>Offcut too small to be worth keeping — scrap.</summary>
    public required Length Waste { get; init; }

    /// <summary>Remnant at least as long as <see cref="CuttingSettings.MinUsableRemnant"/>, kept as new stock.</summary>
    public required Length UsableRemnant { get; init; }

    /// <summary>Actual operations on the saw.</summary>
    public required int Cuts { get; init; }

    /// <summary>How many identical pieces of stock this layout stands for. At least 1.</summary>
    public int Repetitions { get; init; } = 1;

    /// <summary>Total length of the parts cut from the stock.</summary>
    public Length UsedLength => Parts.Aggregate(Length.Zero, (sum, placed) => sum + placed.Part.Length);

    /// <summary>
    /// What every copy of this pattern has in common — the material, the stock length it
    /// is cut from, and the parts cut from it — but not how many copies there are.
    /// </summary>
    public string PatternKey => PatternKeyOf(Stock, Parts);

    /// <summary>
    /// <see cref="PatternKey"/> followed by the price of the stock. Two patterns with the
    /// same <see cref="PricedPatternKey"/> are cut the same way from stock of the same price.
    /// </summary>
    public string PricedPatternKey => $"{PatternKey}|{Stock.Price}";

    /// <summary>
    /// The canonical description of a pattern: its material, its stock length, whether the
    /// stock is a remnant, and the lengths and labels of its parts in order. No repetition,
    /// offsets, remnants or price — two lines that agree here are interchangeable, and
    /// there is no second place that spells it out.
    /// </summary>
    public static string PatternKeyOf(StockItem stock, IEnumerable<PlacedPart> parts) =>
        $"{stock.MaterialId}|{stock.Length.Millimetres}|{stock.IsRemnant}|" +
        string.Join(',', parts.Select(p => $"{p.Part.Length.Millimetres}:{p.Part.Label}"));
}

/// <summary>Parts that cannot be cut from stock held at the time, with the reason.</summary>
public sealed record UnplacedPart
{
    public required Part Part { get; init; }
    public required int Quantity { get; init; }
    public required UnplacedReason Reason { get; init; }
}

public sealed record PlanStatistics
{
    /// <summary>Everything that has to be bought: every full-length stock item, stock remnants included.</summary>
    public required Length TotalStockLength { get; init; }
    public required Length UsedLength { get; init; }
    public required Length WasteLength { get; init; }
    public required Length UsableRemnantLength { get; init; }
    /// <summary>Physical stock pieces required (repetitions summed, stock remnants included).</summary>
    public required int StockCount { get; init; }
    /// <summary>Distinct cut patterns, one each however many times they repeat.</summary>
    public required int PatternCount { get; init; }
    public required int CutCount { get; init; }
    public required decimal TotalCost { get; init; }

    /// <summary>
    /// Returns zero when no stock is bought, as in Empty, so a plan without layouts never divides
    /// by zero. Otherwise this is the used share of bought stock as a percentage, rounded to two
    /// places.
    /// </summary>
    public decimal UtilizationPercent => TotalStockLength.Millimetres == 0
        ? 0
        : Math.Round(UsedLength.Millimetres / TotalStockLength.Millimetres * 100m, 2);

    /// <summary>
    /// Uses the same zero guard and rounding as UtilizationPercent. Only WasteLength is counted, so
    /// remnants kept as stock do not appear here.
    /// </summary>
    public decimal WastePercent => TotalStockLength.Millimetres == 0
        ? 0
        : Math.Round(WasteLength.Millimetres / TotalStockLength.Millimetres * 100m, 2);
}

public sealed record CuttingPlan
{
    /// <summary>A plan with no layouts, no unplaced parts and all statistics at zero.</summary>
    public static readonly CuttingPlan Empty = new()
    {
        Layouts = Array.Empty<CutLayout>(),
        Unplaced = Array.Empty<UnplacedPart>(),
        Statistics = new PlanStatistics
        {
            TotalStockLength = Length.Zero,
            UsedLength = Length.Zero,
            WasteLength = Length.Zero,
            UsableRemnantLength = Length.Zero,
            StockCount = 0,
            PatternCount = 0,
            CutCount = 0,
            TotalCost = 0m,
        },
    };

    /// <summary>
    /// One entry per pattern, which may stand for several stock pieces through Repetitions. The
    /// number of entries is therefore not the number of stock pieces.
    /// </summary>
    public required IReadOnlyList<CutLayout> Layouts { get; init; }
    public required IReadOnlyList<UnplacedPart> Unplaced { get; init; }
    public required PlanStatistics Statistics { get; init; }

    /// <summary>
    /// Depends only on Unplaced. A plan with no layouts, such as Empty, counts as complete.
    /// </summary>
    public bool IsComplete => Unplaced.Count == 0;
}
