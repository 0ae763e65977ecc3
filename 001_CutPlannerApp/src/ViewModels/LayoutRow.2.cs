using CutPlanner.Domain;

namespace CutPlanner.App.ViewModels;

/// <summary>Строка списка схем с готовым текстом интерфейса.</summary>
public sealed class LayoutRow
{
    public required CutLayout Layout { get; init; }
    public required LengthUnit Unit { get; init; }
    public required string Header { get; init; }
    public required string Summary { get; init; }

    /// <summary>
    /// The index is zero-based and is turned into the scheme letter, so 0 becomes A.
    /// </summary>
    public static LayoutRow Create(CutLayout layout, CuttingTask task, LengthUnit unit, int index)
    {
        var unitName = UnitNames.Abbreviation(unit);
        var material = task.DisplayNameFor(layout.MaterialId);
        // A repeat marker such as " ×3" is added only when the layout is used more than once.
        var repeat = layout.Repetitions > 1 ? $" ×{layout.Repetitions}" : string.Empty;
        var remnant = layout.Stock.IsRemnant ? ", остаток" : string.Empty;

        return new LayoutRow
        {
            Layout = layout,
            Unit = unit,
            Header = $"Схема {Letter(index)}{repeat} — {material}, {layout.Stock.Length.ToString(unit)} {unitName}{remnant}",
            Summary = $"Деталей: {layout.Parts.Count} · "
                      + $"использовано {layout.UsedLength.ToString(unit)} {unitName} · "
                      + $"остаток {layout.UsableRemnant.ToString(unit)} {unitName} · "
                      + $"отход {layout.Waste.ToString(unit)} {unitName}",
        };
    }

    private static string Letter(int index)
    {
        if (index >= 26)
        {
            // Past Z the label becomes two letters: index 26 gives AA and 27 gives AB. The scheme
            // only covers indexes below 702; beyond that the first character runs past Z.
            return $"{(char)('A' + (index / 26) - 1)}{(char)('A' + (index % 26))}";
        }

        return ((char)('A' + index)).ToString();
    }
}
