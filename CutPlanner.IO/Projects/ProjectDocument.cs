/*
 * Mutable data holders for a saved cutting project: global settings, a list of materials, the
 * parts to cut and the stock to cut them from. Parts and stock refer to a material by string id.
 * Material, part and stock ids all start from the same default, so items given no material id
 * match the default material.
 */
using CutPlanner.Domain;

namespace CutPlanner.IO.Projects;

public sealed class ProjectDocument
{
    public const int CurrentSchemaVersion = 1;
    /// <summary>
    /// Settable, unlike the constant, so a document can carry a version other than the current one.
    /// </summary>
    public int SchemaVersion { get; set; } = CurrentSchemaVersion;
    public string? Name { get; set; }
    public SettingsDocument Settings { get; set; } = new();
    /// <summary>
    /// The lists start empty rather than null, so callers can add to them without creating them
    /// first.
    /// </summary>
    public List<MaterialDocument> Materials { get; set; } = [];
    public List<PartDocument> Parts { get; set; } = [];
    public List<StockDocument> Stock { get; set; } = [];
}

public sealed class SettingsDocument
{
    public decimal Kerf { get; set; } = 3m;
    public decimal TrimStart { get; set; }
    public decimal TrimEnd { get; set; }
    public decimal MinUsableRemnant { get; set; } = 300m;
    public OptimizationGoal Goal { get; set; }
    public OptimizationEffort Effort { get; set; } = OptimizationEffort.Balanced;
    public bool PreferRemnants { get; set; } = true;
    public int? TimeBudgetMilliseconds { get; set; }
    public LengthUnit DisplayUnit { get; set; }
}

public sealed class MaterialDocument
{
    public string Id { get; set; } = "default";
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Each of these is nullable, so a material can leave a value unset, unlike the non-nullable
    /// counterparts in SettingsDocument.
    /// </summary>
    public decimal? Kerf { get; set; }
    public decimal? TrimStart { get; set; }
    public decimal? TrimEnd { get; set; }
    public decimal? MinUsableRemnant { get; set; }
}

public sealed class PartDocument
{
    public decimal Length { get; set; }
    public int Quantity { get; set; } = 1;
    public string MaterialId { get; set; } = "default";
    public decimal AngleLeft { get; set; } = 90m;
    public decimal AngleRight { get; set; } = 90m;
    public string? Label { get; set; }
    public int Priority { get; set; }
}

public sealed class StockDocument
{
    public decimal Length { get; set; }
    /// <summary>
    /// Null means unlimited stock.
    /// </summary>
    public int? Quantity { get; set; }
    public decimal Price { get; set; }
    public int Priority { get; set; }
    public bool IsRemnant { get; set; }
    public string? Label { get; set; }
    public string MaterialId { get; set; } = "default";
}
