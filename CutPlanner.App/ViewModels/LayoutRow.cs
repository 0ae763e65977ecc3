/*
 * Turns one cut layout into two display lines, a header and a usage summary, with every length
 * written in the chosen unit and its abbreviation. Create builds both strings from culture-aware
 * format resources, and Letter names the layout by its position in the plan.
 */
using System.Globalization;
using CutPlanner.App.Resources;
using CutPlanner.Domain;

namespace CutPlanner.App.ViewModels;

/// <summary>One layout as a plan header line: letter, repetitions, material, stock and its usage summary.</summary>
public sealed class LayoutRow
{
    public required CutLayout Layout { get; init; }

    public required LengthUnit Unit { get; init; }

    public required string Header { get; init; }

    public required string Summary { get; init; }

    public static LayoutRow Create(CutLayout layout, CuttingTask task, LengthUnit unit, int index)
    {
        var abbreviation = UnitNames.Abbreviation(unit);
        var material = task.DisplayNameFor(layout.MaterialId);
        // Repetitions appear only when a layout is cut more than once, e.g. 3 gives " ×3".
        var repetition = layout.Repetitions > 1 ? $" ×{layout.Repetitions}" : string.Empty;
        var remnant = layout.Stock.IsRemnant ? Strings.RemnantSuffix : string.Empty;
        var header = string.Format(CultureInfo.CurrentCulture, Strings.LayoutHeader,
            Letter(index), repetition, material, layout.Stock.Length.ToString(unit), abbreviation, remnant);

        var summary = string.Format(CultureInfo.CurrentCulture, Strings.LayoutSummary,
            layout.Parts.Count, layout.UsedLength.ToString(unit), abbreviation,
            layout.UsableRemnant.ToString(unit), abbreviation, layout.Waste.ToString(unit), abbreviation);

        return new LayoutRow { Layout = layout, Unit = unit, Header = header, Summary = summary };
    }

    /// <summary>
    /// Spreadsheet-style naming: 0 is A, 25 is Z, 26 is AA (26/26-1 = 0, 26%26 = 0), and 27 is AB.
    /// </summary>
    private static string Letter(int index) => index < 26
        ? ((char)('A' + index)).ToString()
        : $"{(char)('A' + index / 26 - 1)}{(char)('A' + index % 26)}";
}
