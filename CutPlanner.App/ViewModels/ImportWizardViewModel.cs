/*
 * Drives a spreadsheet import wizard: the constructor picks the unit, target and first sheet, and
 * picking a sheet runs ApplySuggestion through the generated change hook. ApplySuggestion asks
 * TableImporter for a suggested mapping, rebuilds one ColumnMappingRow per column and then
 * refreshes the preview. Changes to the header row, unit, target or any column row re-run
 * TableImporter.Apply on the current mapping, which updates the preview text, the issue list and
 * CanImport. Confirm stores the sheet and mapping in Result for the caller to read.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CutPlanner.App.Resources;
using CutPlanner.App.Services;
using CutPlanner.Domain;
using CutPlanner.IO.Import;

namespace CutPlanner.App.ViewModels;

/// <summary>Step-by-step wizard over a real importer: pick what this file is, check the column mapping, see the result, import.</summary>
public sealed partial class ImportWizardViewModel : ObservableObject
{
    /// <summary>
    /// Set while ApplySuggestion rebuilds state, so that the HeaderRow change hook does not preview
    /// a header row against the old columns.
    /// </summary>
    private bool suspendPreview;
    [ObservableProperty] private TableSheet? selectedSheet;
    [ObservableProperty] private int headerRow;
    [ObservableProperty] private UnitOption? selectedUnit;
    [ObservableProperty] private TargetOption? selectedTarget;
    [ObservableProperty] private bool canImport;
    [ObservableProperty] private string preview = string.Empty;
    [ObservableProperty] private string issues = string.Empty;

    /// <summary>One row per spreadsheet column, each with its guessed role.</summary>
    public ObservableCollection<ColumnMappingRow> Columns { get; } = [];

    public IReadOnlyList<RoleOption> Roles { get; } =
    [
        new(ColumnRole.Ignore, Strings.ImportSkipColumn),
        new(ColumnRole.Length, Strings.Length),
        new(ColumnRole.Quantity, Strings.Quantity),
        new(ColumnRole.Label, Strings.Label),
        new(ColumnRole.Material, Strings.Material),
        new(ColumnRole.Price, Strings.Price),
        new(ColumnRole.Priority, Strings.Priority),
        new(ColumnRole.AngleLeft, Strings.AngleLeft),
        new(ColumnRole.AngleRight, Strings.AngleRight),
    ];

    public IReadOnlyList<UnitOption> Units { get; } = Enum.GetValues<LengthUnit>()
        .Select(unit => new UnitOption(unit, UnitNames.Abbreviation(unit))).ToList();

    public IReadOnlyList<TargetOption> Targets { get; } =
    [
        new(ImportTarget.Parts, Strings.Parts),
        new(ImportTarget.Stock, Strings.Stock),
        new(ImportTarget.Remnants, Strings.WarehouseRemnants),
    ];

    public ImportWizardViewModel(string fileName, IReadOnlyList<TableSheet> sheets, LengthUnit unit)
    {
        FileName = fileName;
        Sheets = sheets;
        // Unit and target are set before the sheet, so their change hooks only reach UpdatePreview
        // while SelectedSheet is still null, and it returns at once.
        SelectedUnit = Units.FirstOrDefault(option => option.Value == unit);
        SelectedTarget = Targets[0];
        // With an empty sheet list this stays null, so no suggestion is made and Columns stays
        // empty.
        SelectedSheet = sheets.FirstOrDefault();
    }

    public string FileName { get; }

    public IReadOnlyList<TableSheet> Sheets { get; }

    /// <summary>What the user confirmed; null until then.</summary>
    public ImportChoice? Result { get; private set; }

    /// <summary>Throws the current column setup away and assumes a new one for the whole sheet.</summary>
    public void ApplySuggestion()
    {
        if (SelectedSheet is null)
        {
            return;
        }

        var suggestion = TableImporter.Suggest(SelectedSheet, Unit, Target);
        suspendPreview = true;
        // HeaderRow is one-based for display: a suggested index of 2 shows as 3, and an index of
        // -1 (no header) shows as 0.
        HeaderRow = suggestion.HeaderRowIndex + 1;
        BuildColumns(suggestion);
        suspendPreview = false;
        // Runs once, after the flag is cleared, so the preview sees the new header row and columns
        // together.
        UpdatePreview();
    }

    public void UpdatePreview()
    {
        if (suspendPreview || SelectedSheet is null)
        {
            return;
        }

        var result = TableImporter.Apply(SelectedSheet, BuildMapping());
        Preview = string.Format(CultureInfo.CurrentCulture, Strings.ImportPreview, result.RowCount, result.Issues.Count);
        // At most the first 12 issues are listed, while the preview text still reports the full
        // issue count.
        Issues = string.Join(Environment.NewLine, result.Issues.Take(12)
            .Select(issue => string.Format(CultureInfo.CurrentCulture, Strings.ImportIssueRow, issue.RowNumber, issue.Text)));
        // Import is offered only when at least one row would be produced.
        CanImport = result.RowCount > 0;
    }

    /// <summary>Locks the mapping in and exposes it through <see cref="Result"/>.</summary>
    public void Confirm()
    {
        if (SelectedSheet is not null)
        {
            Result = new ImportChoice(SelectedSheet, BuildMapping());
        }
    }

    /// <summary>
    /// Falls back to millimetres and parts when nothing is selected.
    /// </summary>
    private LengthUnit Unit => SelectedUnit?.Value ?? LengthUnit.Millimetre;
    private ImportTarget Target => SelectedTarget?.Value ?? ImportTarget.Parts;

    private ImportMapping BuildMapping() => new()
    {
        Roles = Columns.Select(column => column.Role).ToList(),
        HeaderRowIndex = HeaderRow - 1,
        Unit = Unit,
        Target = Target,
    };

    private void BuildColumns(ImportMapping suggestion)
    {
        // Old rows are unhooked first so that discarded rows no longer trigger previews.
        foreach (var column in Columns)
        {
            column.PropertyChanged -= OnColumnChanged;
        }

        Columns.Clear();
        if (SelectedSheet is null)
        {
            return;
        }

        // A negative index means the sheet has no header row, so every title falls back to a
        // column number.
        var header = suggestion.HeaderRowIndex >= 0 ? SelectedSheet.Rows[suggestion.HeaderRowIndex] : null;
        // The sample comes from the first row after the header; with index -1, Skip(0) yields the
        // sheet's first row.
        var first = SelectedSheet.Rows.Skip(suggestion.HeaderRowIndex + 1).FirstOrDefault();
        for (var index = 0; index < suggestion.Roles.Count; index++)
        {
            var row = new ColumnMappingRow
            {
                Index = index,
                Title = header is not null && index < header.Count && header[index].Length > 0
                    ? header[index] : string.Format(CultureInfo.CurrentCulture, Strings.ImportColumnNumber, index + 1),
                Sample = first is not null && index < first.Count ? first[index] : string.Empty,
                Detected = suggestion.Roles[index] != ColumnRole.Ignore,
                Role = suggestion.Roles[index],
            };
            row.PropertyChanged += OnColumnChanged;
            Columns.Add(row);
        }
    }

    private void OnColumnChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) => UpdatePreview();

    /// <summary>
    /// Changing the sheet discards the user's column setup and starts again from a fresh
    /// suggestion.
    /// </summary>
    partial void OnSelectedSheetChanged(TableSheet? value) => ApplySuggestion();

    partial void OnHeaderRowChanged(int value) => UpdatePreview();

    partial void OnSelectedUnitChanged(UnitOption? value) => UpdatePreview();

    partial void OnSelectedTargetChanged(TargetOption? value) => UpdatePreview();
}
