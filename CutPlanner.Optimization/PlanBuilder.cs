using CutPlanner.Domain;

namespace CutPlanner.Optimization;

/// <summary>Lays a set of parts contiguously on one stock item and totals the results into a plan.</summary>
internal static class PlanBuilder
{
    /// <summary>
    /// Places parts end to end after the leading trim, with the saw blade between consecutive parts.
    /// </summary>
    public static Placement Place(StockItem stock, CuttingSettings settings, IReadOnlyList<Part> parts)
    {
        var cuttable = stock.Length - settings.TrimStart - settings.TrimEnd;
        var placed = new List<PlacedPart>(parts.Count);
        var position = settings.TrimStart;
        var used = Length.Zero;

        for (var i = 0; i < parts.Count; i++)
        {
            if (i > 0)
            {
                position += settings.Kerf;
            }

            placed.Add(new PlacedPart { Part = parts[i], Offset = position });
            position += parts[i].Length;
            used += parts[i].Length;
        }

        // One kerf separates each pair of parts; with no parts this adds one kerf back.
        var waste = cuttable - used - settings.Kerf * (parts.Count - 1);
        // A remnant needs one more kerf to cut off. Example: 3000 bar, trims 0, kerf 3, parts 1000
        // and 1500 give waste 497 and afterLastCut 494.
        var afterLastCut = waste.IsPositive ? Length.Max(waste - settings.Kerf, Length.Zero) : Length.Zero;
        // Without a positive minimum no remnant counts as usable.
        var usableRemnant = settings.MinUsableRemnant.IsPositive && afterLastCut >= settings.MinUsableRemnant ? afterLastCut : Length.Zero;

        // One cut for the leading trim, one between each pair of parts, one to cut off any
        // leftover or, with none, the end trim.
        var cuts = (settings.TrimStart.IsPositive ? 1 : 0)
                   + (parts.Count - 1)
                   + (waste.IsPositive || settings.TrimEnd.IsPositive ? 1 : 0);

        // Reported waste includes trims and kerfs; only the usable remnant is excluded. At least
        // one cut is always counted.
        return new Placement(placed, stock.Length - used - usableRemnant, usableRemnant, Math.Max(cuts, 1));
    }

    public static CutLayout Layout(string materialId, StockItem stock, CuttingSettings settings, IReadOnlyList<Part> parts)
    {
        var placement = Place(stock, settings, parts);

        return new CutLayout
        {
            MaterialId = materialId,
            Stock = stock,
            Parts = placement.Placed,
            Waste = placement.Waste,
            UsableRemnant = placement.UsableRemnant,
            Cuts = placement.Cuts,
        };
    }

    /// <summary>Combines identical bars (same stock and cutting pattern) into repetitions.</summary>
    public static List<CutLayout> GroupPatterns(List<CutLayout> layouts)
    {
        var result = new List<CutLayout>();
        var index = new Dictionary<string, int>(StringComparer.Ordinal);

        foreach (var layout in layouts)
        {
            // Bars are grouped by their priced pattern key.
            var key = layout.PricedPatternKey;
            // Only the first bar of each pattern is kept; later ones only add to its repetitions.
            if (index.TryGetValue(key, out var existing))
            {
                result[existing] = result[existing] with { Repetitions = result[existing].Repetitions + 1 };
            }
            else
            {
                index[key] = result.Count;
                result.Add(layout);
            }
        }

        return result;
    }

    public static PlanStatistics Summarize(List<CutLayout> layouts)
    {
        var totalStock = Length.Zero;
        var used = Length.Zero;
        var waste = Length.Zero;
        var usableRemnant = Length.Zero;
        var stockCount = 0;
        var cuts = 0;
        var cost = 0m;

        foreach (var layout in layouts)
        {
            totalStock += layout.Stock.Length * layout.Repetitions;
            // Totals multiply by repetitions because grouped layouts stand for several identical
            // bars.
            used += layout.UsedLength * layout.Repetitions;
            waste += layout.Waste * layout.Repetitions;
            usableRemnant += layout.UsableRemnant * layout.Repetitions;
            stockCount += layout.Repetitions;
            cuts += layout.Cuts * layout.Repetitions;
            cost += layout.Stock.Price * layout.Repetitions;
        }

        return new PlanStatistics
        {
            TotalStockLength = totalStock,
            UsedLength = used,
            WasteLength = waste,
            UsableRemnantLength = usableRemnant,
            StockCount = stockCount,
            PatternCount = layouts.Select(layout => layout.PatternKey).Distinct(StringComparer.Ordinal).Count(),
            CutCount = cuts,
            TotalCost = cost,
        };
    }

    public static CuttingPlan Plan(List<CutLayout> layouts, List<UnplacedPart> unplaced)
    {
        var grouped = GroupPatterns(layouts);

        return new CuttingPlan
        {
            Layouts = grouped,
            Unplaced = unplaced,
            Statistics = Summarize(grouped),
        };
    }
}
