using CutPlanner.Domain;

namespace CutPlanner.Optimization.Exact;

/// <summary>A stock item with its usable capacity in exact integer units (millimetres times a common scale).</summary>
internal sealed record ExactStock(StockItem Item, int Capacity, double Cost);

internal sealed record ExactDemand(Length Length, int Weight, int Quantity, List<Part> Parts);

/// <summary>
/// One cutting pattern: how many parts of each distinct demand length are cut from a stock item, and at what cost.
/// <c>Coefficients</c> holds the counts as the columns of the linear program see them.
/// </summary>
internal sealed record Pattern(int Stock, int[] Counts, double Cost)
{
    public double[] Coefficients { get; } = Counts.Select(count => (double)count).ToArray();

    public int PartCount => Counts.Sum();
}

/// <summary>The per-material problem the exact engines solve.</summary>
internal sealed class CuttingSubproblem
{
    /// <summary>Ceiling on any overhead-inclusive length, in capacity units.</summary>
    private const int MaxCapacityUnits = 400_000;

    private CuttingSubproblem(string materialId, CuttingSettings settings, IReadOnlyList<ExactStock> stock,
        IReadOnlyList<ExactDemand> demands, Func<StockItem, double> cost, bool coversAllStock)
    {
        MaterialId = materialId;
        Settings = settings;
        Stock = stock;
        Demands = demands;
        Cost = cost;
        CoversAllStock = coversAllStock;
    }

    public string MaterialId { get; }
    public CuttingSettings Settings { get; }
    public IReadOnlyList<ExactStock> Stock { get; }
    public IReadOnlyList<ExactDemand> Demands { get; }
    public Func<StockItem, double> Cost { get; }

    /// <summary>Whether every usable stock item of the material is unlimited and so part of the problem.</summary>
    public bool CoversAllStock { get; }

    public double[] Demand => Demands.Select(demand => (double)demand.Quantity).ToArray();
    public int[] Weights => Demands.Select(demand => demand.Weight).ToArray();
    public int[] Limits => Demands.Select(demand => demand.Quantity).ToArray();

    /// <summary>Builds the exact problem of one material, when an exact engine can represent it.</summary>
    public static CuttingSubproblem? TryBuild(CuttingTask task, string materialId, IReadOnlyList<Part> parts)
    {
        var settings = task.SettingsFor(materialId);
        var cost = CostOf(settings);
        if (cost is null)
        {
            return null;
        }

        var usable = task.Stock
            .Where(item => string.Equals(item.MaterialId, materialId, StringComparison.Ordinal))
            .Where(item => item.IsInStock)
            .Where(item => item.Length.IsPositive)
            .Where(item => (item.Length - settings.TrimStart - settings.TrimEnd).IsPositive)
            .ToList();
        var bars = usable.Where(item => item.IsUnlimited).ToList();
        if (bars.Count == 0 || parts.Count == 0)
        {
            return null;
        }

        var groups = parts.GroupBy(part => part.Length).OrderByDescending(group => group.Key.Millimetres).ToList();
        var scale = ScaleFor(bars, settings, groups.Select(group => group.Key));
        if (scale is null)
        {
            return null;
        }

        var kerf = settings.Kerf.Millimetres;
        var stock = bars.Select(item => new ExactStock(item,
            (int)decimal.Floor(((item.Length - settings.TrimStart - settings.TrimEnd).Millimetres + kerf) * scale.Value),
            cost(item))).ToList();
        var capacity = stock.Max(item => item.Capacity);

        var demands = new List<ExactDemand>();
        foreach (var group in groups)
        {
            // Ceiling rounds each part weight up so a pattern that fits in integer units also fits
            // in millimetres. With scale 10 and kerf 3, a 1200.25 mm part weighs ceil(12032.5) =
            // 12033.
            var weight = (int)decimal.Ceiling((group.Key.Millimetres + kerf) * scale.Value);
            // A part longer than the largest bar cannot be cut at all, so the material is left to
            // the other engines.
            if (weight <= 0 || weight > capacity)
            {
                return null;
            }

            demands.Add(new ExactDemand(group.Key, weight, group.Sum(part => part.Quantity), group.ToList()));
        }

        // CoversAllStock holds only when no limited-quantity item of the material was filtered out
        // of the problem.
        return demands.Count == 0 ? null : new CuttingSubproblem(materialId, settings, stock, demands, cost, bars.Count == usable.Count);
    }

    /// <summary>The exact objective of the goals, or <c>null</c> for the heuristic-only goals.</summary>
    private static Func<StockItem, double>? CostOf(CuttingSettings settings)
    {
        return settings.Goal switch
        {
            OptimizationGoal.MinimizeStockCount => _ => 1d,
            OptimizationGoal.MinimizeCost => item => (double)item.Price,
            OptimizationGoal.MinimizeRemnants => item => (double)item.Length.Millimetres,
            OptimizationGoal.MinimizeWaste when !settings.MinUsableRemnant.IsPositive => item => (double)item.Length.Millimetres,
            _ => null,
        };
    }

    /// <summary>The smallest power of ten that keeps every overhead-inclusive length integral and the capacity safe.</summary>
    private static int? ScaleFor(IReadOnlyList<StockItem> bars, CuttingSettings settings, IEnumerable<Length> lengths)
    {
        var kerf = settings.Kerf.Millimetres;
        var values = lengths.Select(length => length.Millimetres + kerf)
            .Concat(bars.Select(item => (item.Length - settings.TrimStart - settings.TrimEnd).Millimetres + kerf))
            .ToList();
        var maximum = values.Max();
        var scale = 1;
        // This tries scales 1, 10 and 100; lengths with more than two decimals leave the loop at
        // 1000, which the next line caps to 100.
        while (scale <= 100 && values.Exists(value => decimal.Truncate(value * scale) != value * scale))
        {
            scale *= 10;
        }

        scale = scale > 100 ? 100 : scale;
        // The scale shrinks until the largest length fits under the ceiling, trading precision for
        // integer ranges the engines can handle. For example, 5000.5 mm at scale 100 gives 500050
        // units, too many, so scale 10 gives 50005.
        while (scale > 1 && maximum * scale > MaxCapacityUnits)
        {
            scale /= 10;
        }

        // This returns null only when even scale 1 leaves the largest length above the ceiling.
        return maximum * scale > MaxCapacityUnits ? null : scale;
    }
}
