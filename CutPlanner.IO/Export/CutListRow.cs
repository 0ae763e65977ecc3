using CutPlanner.Domain;

namespace CutPlanner.IO.Export;

/// <summary>
/// One generated cutting instruction in a printable and exportable form.
/// </summary>
public sealed record CutListRow
{
    /// <summary>
    /// Gets the assigned pattern name.
    /// </summary>
    public required string Pattern { get; init; }

    /// <summary>
    /// Gets the number of identical cuts in the pattern.
    /// </summary>
    public required int Repetitions { get; init; }

    /// <summary>
    /// Gets the stock material identifier.
    /// </summary>
    public required string MaterialId { get; init; }

    /// <summary>
    /// Gets the stock length.
    /// </summary>
    public required Length StockLength { get; init; }

    /// <summary>
    /// Gets a value indicating whether the stock is a remnant.
    /// </summary>
    public required bool FromRemnant { get; init; }

    /// <summary>
    /// Gets the one-based part position within the pattern.
    /// </summary>
    public required int Position { get; init; }

    /// <summary>
    /// Gets the requested part length.
    /// </summary>
    public required Length PartLength { get; init; }

    /// <summary>
    /// Gets the optional part label.
    /// </summary>
    public string? Label { get; init; }

    /// <summary>
    /// Gets the part's offset from the stock beginning.
    /// </summary>
    public required Length Offset { get; init; }

    /// <summary>
    /// Gets the machine stop measured from the stock beginning.
    /// </summary>
    public required Length StopPosition { get; init; }

    /// <summary>
    /// Builds one row per physical part in a complete plan.
    /// </summary>
    public static IReadOnlyList<CutListRow> Build(CuttingPlan plan)
    {
        // One row per part in each layout, not per repetition; the layout's Repetitions is copied
        // onto every row instead. Rows keep layout order, then part order within the layout.
        var rows = new List<CutListRow>();
        for (var patternIndex = 0; patternIndex < plan.Layouts.Count; patternIndex++)
        {
            var layout = plan.Layouts[patternIndex];
            // Named from the layout index, as on the diagrams sheet, so letters match across
            // sheets: 0 gives "A", 25 "Z", 26 "AA", 27 "AB", 52 "BA".
            var pattern = PatternName(patternIndex);
            for (var position = 0; position < layout.Parts.Count; position++)
            {
                var part = layout.Parts[position];
                // Position is one-based, so the first part in a layout is 1. The stop is the
                // part's End, which measures from the stock beginning rather than from the
                // previous cut.
                rows.Add(new CutListRow
                {
                    Pattern = pattern,
                    Repetitions = layout.Repetitions,
                    MaterialId = layout.MaterialId,
                    StockLength = layout.Stock.Length,
                    FromRemnant = layout.Stock.IsRemnant,
                    Position = position + 1,
                    PartLength = part.Part.Length,
                    Label = part.Part.Label,
                    Offset = part.Offset,
                    StopPosition = part.End
                });
            }
        }
        return rows;
    }

    /// <summary>
    /// Returns an Excel-style pattern name for a zero-based index.
    /// </summary>
    public static string PatternName(int index)
        => index < 26 ? ((char)('A' + index)).ToString() : $"{(char)('A' + index / 26 - 1)}{(char)('A' + index % 26)}";
}
