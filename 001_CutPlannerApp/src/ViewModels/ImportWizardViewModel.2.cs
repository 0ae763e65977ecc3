using System.Collections.ObjectModel;
using CutPlanner.App.Services;
using CutPlanner.Domain;
using CutPlanner.IO.Import;
using CommunityToolkit.Mvvm.ComponentModel;

namespace CutPlanner.App.ViewModels;

/// <summary>Окно сопоставления колонок и предпросмотра импорта.</summary>
public sealed partial class ImportWizardViewModel : ObservableObject
{
    private bool suspendPreview;

    [ObservableProperty]
    private TableSheet selectedSheet;

    [ObservableProperty]
    private int headerRow;

    [ObservableProperty]
    private UnitOption selectedUnit;

    [ObservableProperty]
    private TargetOption selectedTarget;

    [ObservableProperty]
    private string preview = string.Empty;

    [ObservableProperty]
    private string issues = string.Empty;

    [ObservableProperty]
    private bool canImport;

    public ObservableCollection<ColumnMappingRow> Columns { get; } = [];

    public IReadOnlyList<RoleOption> Roles { get; } =
    [
        new(ColumnRole.Ignore, "— не импортировать"),
        new(ColumnRole.Length, "Длина"),
        new(ColumnRole.Count, "Количество"),
        new(ColumnRole.Label, "Метка"),
        new(ColumnRole.Material, "Материал"),
        new(ColumnRole.Price, "Цена"),
        new(ColumnRole.Priority, "Приоритет"),
        new(ColumnRole.LeftEdge, "Угол слева"),
        new(ColumnRole.RightEdge, "Угол справа"),
    ];

    public IReadOnlyList<UnitOption> Units { get; } =
        Enum.GetValues<LengthUnit>().Select(e => new UnitOption(e, UnitNames.Abbreviation(e))).ToList();

    public IReadOnlyList<TargetOption> Targets { get; } =
    [
        new(ImportTarget.Demands, "Детали"),
        new(ImportTarget.Stocks, "Заготовки"),
        new(ImportTarget.Remnants, "Остатки склада"),
    ];

    public ImportWizardViewModel(
        string fileName,
        IReadOnlyList<TableSheet> sheets,
        LengthUnit unit)
    {
        FileName = fileName;
        Sheets = sheets;
        SelectedUnit = Units.FirstOrDefault(option => option.Value == unit);
        SelectedTarget = Targets[0];
        // Setting the sheet last means ApplySuggestion sees the unit and target already chosen; an
        // empty sheet list leaves everything blank.
        SelectedSheet = sheets.FirstOrDefault();
    }

    public string FileName { get; }
    public IReadOnlyList<TableSheet> Sheets { get; }
    public ImportChoice? Result { get; private set; }

    /// <summary>
    /// Changing the sheet re-runs the suggestion, which replaces the header row and every column
    /// role.
    /// </summary>
    partial void OnSelectedSheetChanged(TableSheet value) => ApplySuggestion();
    partial void OnHeaderRowChanged(int value) => UpdatePreview();
    partial void OnSelectedUnitChanged(UnitOption value) => UpdatePreview();
    partial void OnSelectedTargetChanged(TargetOption value) => UpdatePreview();

    public void ApplySuggestion()
    {
        if (SelectedSheet is null)
        {
            return;
        }

        var suggestion = TableImporter.Suggest(SelectedSheet, Unit, Target);
        // The flag keeps the HeaderRow change and each column added in BuildColumns from running a
        // preview against a half-built column list; one preview follows once the set is complete.
        suspendPreview = true;
        // HeaderRow is one-based for display while the mapping index is zero-based, so a suggested
        // index of 0 shows as row 1.
        HeaderRow = suggestion.HeaderRowIndex + 1;
        BuildColumns(suggestion);
        suspendPreview = false;
        UpdatePreview();
    }

    public void UpdatePreview()
    {
        if (suspendPreview || SelectedSheet is null)
        {
            return;
        }

        var result = TableImporter.Apply(SelectedSheet, BuildMapping());
        Preview = $"Распознано строк: {result.RowCount}. Не распознано: {result.Issues.Count}.";
        // Only the first 12 issues are listed, while the count above still reports all of them.
        Issues = string.Join(Environment.NewLine, result.Issues.Take(12)
            .Select(issue => $"Строка {issue.RowNumber}: {issue.Text}"));
        // Import is allowed only when at least one row is recognised, however many issues there
        // are.
        CanImport = result.RowCount > 0;
    }

    public void Confirm()
    {
        if (SelectedSheet is null)
        {
            return;
        }

        Result = new ImportChoice(SelectedSheet, BuildMapping());
    }

    /// <summary>
    /// If no unit option matches the unit passed in, SelectedUnit is null and millimetres are used.
    /// </summary>
    private LengthUnit Unit => SelectedUnit?.Value ?? LengthUnit.Millimetre;

    private ImportTarget Target => SelectedTarget?.Value ?? ImportTarget.Demands;

    private ImportMapping BuildMapping()
    {
        return new ImportMapping
        {
            Roles = [.. Columns.Select(column => column.Role)],
            HeaderRowIndex = HeaderRow - 1,
            Unit = Unit,
            Target = Target,
        };
    }

    private void BuildColumns(ImportMapping suggestion)
    {
        // Handlers are detached before clearing, so rows from the previous sheet no longer trigger
        // previews.
        foreach (var item in Columns)
        {
            item.PropertyChanged -= OnColumnChanged;
        }

        Columns.Clear();
        if (SelectedSheet is null)
        {
            return;
        }

        // A negative suggested header index means there is no header row, and titles fall back to
        // "Колонка N".
        var headerSource = suggestion.HeaderRowIndex >= 0 ? SelectedSheet.Rows[suggestion.HeaderRowIndex] : null;
        // The sample is the first row after the header; with index -1 this skips nothing and takes
        // the first row of the sheet.
        var sample = SelectedSheet.Rows.Skip(suggestion.HeaderRowIndex + 1).FirstOrDefault();
        for (var index = 0; index < suggestion.Roles.Count; index++)
        {
            var column = new ColumnMappingRow
            {
                Index = index,
                Title = headerSource is not null && index < headerSource.Count && headerSource[index].Length > 0
                    ? headerSource[index]
                    : $"Колонка {index + 1}",
                Sample = sample is not null && index < sample.Count ? sample[index] : string.Empty,
                Detected = suggestion.Roles[index] != ColumnRole.Ignore,
                Role = suggestion.Roles[index],
            };
            column.PropertyChanged += OnColumnChanged;
            Columns.Add(column);
        }
    }

    private void OnColumnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        => UpdatePreview();
}
