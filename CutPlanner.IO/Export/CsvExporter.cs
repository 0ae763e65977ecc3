using System.Text;
using CutPlanner.Domain;
using CutPlanner.IO.Resources;

namespace CutPlanner.IO.Export;

/// <summary>How the cut list is written: the delimiter between fields and the unit of lengths.</summary>
public sealed record CsvOptions
{
    public char Delimiter { get; init; } = ';';

    public LengthUnit Unit { get; init; } = LengthUnit.Millimetre;
}

/// <summary>Writes the cut list as delimited text: a header and one line per placed part.</summary>
public static class CsvExporter
{
    public static string BuildCutList(CuttingPlan plan, CuttingTask task, CsvOptions options)
    {
        var text = new StringBuilder();
        Line(text, options, Strings.Pattern, Strings.Repetitions, Strings.Material, Strings.StockPiece,
            Strings.NumberSign, Strings.Length, Strings.Label, Strings.Offset, Strings.Stop);
        foreach (var row in CutListRow.Build(plan))
        {
            Line(text, options,
                row.Pattern,
                row.Repetitions.ToString(),
                task.DisplayNameFor(row.MaterialId),
                row.StockLength.ToString(options.Unit) + (row.FromRemnant ? Strings.RemnantSuffix : string.Empty),
                row.Position.ToString(),
                row.PartLength.ToString(options.Unit),
                row.Label ?? string.Empty,
                row.Offset.ToString(options.Unit),
                row.StopPosition.ToString(options.Unit));
        }

        return text.ToString();
    }

    /// <summary>Saved with a byte order mark, so a spreadsheet opens the Cyrillic text as UTF-8.</summary>
    public static Task SaveCutListAsync(CuttingPlan plan, CuttingTask task, string path, CsvOptions options,
        CancellationToken cancellationToken = default) =>
        File.WriteAllTextAsync(path, BuildCutList(plan, task, options), new UTF8Encoding(true), cancellationToken);

    private static void Line(StringBuilder text, CsvOptions options, params string[] fields)
    {
        text.AppendJoin(options.Delimiter, fields.Select(field => Quote(field, options.Delimiter)));
        text.Append("\r\n");
    }

    /// <summary>A field holding the delimiter, a quote or a line break is quoted, its quotes doubled.</summary>
    private static string Quote(string field, char delimiter) =>
        field.IndexOfAny([delimiter, '"', '\r', '\n']) >= 0
            ? $"\"{field.Replace("\"", "\"\"")}\""
            : field;
}
