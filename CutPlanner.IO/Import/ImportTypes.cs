using CutPlanner.Domain;

namespace CutPlanner.IO.Import;

/// <summary>What a column of an imported table holds.</summary>
public enum ColumnRole
{
    Ignore,
    Length,
    Quantity,
    Label,
    Material,
    Price,
    Priority,
    AngleLeft,
    AngleRight,
}

/// <summary>Which table the imported rows go into.</summary>
public enum ImportTarget
{
    Parts,
    Stock,
    Remnants,
}

/// <summary>One sheet of a table file, every cell as text.</summary>
public sealed record TableSheet(string Name, IReadOnlyList<IReadOnlyList<string>> Rows);

/// <summary>The rows an import turned into parts or stock, and the rows it could not read.</summary>
public sealed record ImportResult
{
    public IReadOnlyList<Part> Parts { get; init; } = [];
    public IReadOnlyList<StockItem> Stock { get; init; } = [];
    public IReadOnlyList<ImportIssue> Issues { get; init; } = [];

    /// <summary>Rows imported: parts and stock together.</summary>
    public int RowCount => Parts.Count + Stock.Count;
}
