using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CutPlanner.Domain;
using CutPlanner.Domain.Text;
using CutPlanner.IO.Export;
using CutPlanner.IO.Import;
using CutPlanner.IO.Projects;
using CutPlanner.Optimization;
using CutPlanner.App.Services;

namespace CutPlanner.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject
{
    /// <summary>
    /// Digits a converted length keeps in millimetres. A single micrometre: nobody cuts or orders
    /// at that resolution, but it erases the decimal noise of converting between units, so a
    /// length survives round trips unchanged.
    /// </summary>
    private const int MicrometreDecimals = 3;

    private static readonly TimeSpan RecalculateDelay = TimeSpan.FromMilliseconds(300);

    /// <summary>
    /// How long the exact optimisation runs before the window admits it is busy. Short enough
    /// that nobody stares at a stale layout, long enough that an answer within it shows no
    /// spinner at all.
    /// </summary>
    private static readonly TimeSpan BusyIndicatorDelay = TimeSpan.FromMilliseconds(250);

    private static readonly IReadOnlyList<FileFilter> ProjectFilters =
    [
        new("Проект Cut Planner", ["*.cutplan"])
    ];

    private static readonly IReadOnlyList<FileFilter> TableFilters =
    [
        new("Таблицы", ["*.xlsx", "*.xlsm", "*.csv", "*.txt"]),
        new("Все файлы", ["*"])
    ];

    private static readonly TimeSpan AutosaveDelay = TimeSpan.FromSeconds(2);

    private readonly IShellServices shell;
    private readonly SessionStore session;
    private readonly BudgetedOptimizer optimizer = new();
    private readonly DispatcherTimer debounce;
    private readonly DispatcherTimer autosave;

    private CancellationTokenSource? calculation;
    private IReadOnlyList<Material> materials = [];
    private bool loading;

    /// <summary>
    /// Every change to the inputs bumps this. The plan computed for an older revision never
    /// lands, and nothing may be exported before a plan for the current one arrives.
    /// </summary>
    private long inputRevision;
    private long planRevision = -1;

    /// <summary>
    /// Rows taken out of an editable table, kept so a press of Delete or of the toolbar button
    /// can be taken back. The history is dropped when the tables are cleared or replaced by a
    /// loaded project or the sample, so an undo never brings back a row from another task.
    /// </summary>
    private readonly Stack<RowRemoval> removedRows = new();

    [ObservableProperty] private decimal kerf = 3;
    [ObservableProperty] private decimal trimStart = 10;
    [ObservableProperty] private decimal trimEnd = 10;
    [ObservableProperty] private decimal minUsableRemnant = 300;
    [ObservableProperty] private OptimizationGoal goal = OptimizationGoal.MinimumWaste;
    [ObservableProperty] private OptimizationEffort effort = OptimizationEffort.Comfortable;
    [ObservableProperty] private bool isCalculating;
    [ObservableProperty] private string calculationHint = string.Empty;
    [ObservableProperty] private LengthUnit unit = LengthUnit.Millimetre;
    [ObservableProperty] private CuttingPlan plan = CuttingPlan.Empty;
    [ObservableProperty] private string issues = string.Empty;
    [ObservableProperty] private string status = string.Empty;
    [ObservableProperty] private string? projectPath;
    [ObservableProperty] private PartRow? selectedPart;
    [ObservableProperty] private StockRow? selectedStock;
    [ObservableProperty] private bool isSampleProject;
    [ObservableProperty] private bool hasUnsavedChanges;

    public ObservableCollection<PartRow> Parts { get; } = new();
    public ObservableCollection<StockRow> Stocks { get; } = new();
    public ObservableCollection<LayoutRow> Layouts { get; } = new();

    public IReadOnlyList<GoalOption> Goals { get; } =
        Enum.GetValues<OptimizationGoal>().Select(goal => new GoalOption(goal, UnitNames.Describe(goal))).ToList();

    public IReadOnlyList<UnitOption> Units { get; } =
        Enum.GetValues<LengthUnit>().Select(unit => new UnitOption(unit, UnitNames.Abbreviation(unit))).ToList();

    public IReadOnlyList<EffortOption> Efforts { get; } =
        Enum.GetValues<OptimizationEffort>().Select(effort => new EffortOption(effort, UnitNames.Describe(effort))).ToList();

    public MainWindowViewModel(IShellServices shell)
        : this(shell, SessionStore.Default) { }

    public MainWindowViewModel(IShellServices shell, SessionStore session)
    {
        this.shell = shell;
        this.session = session;
        Updates = UpdatesViewModel.ForThisProgram(shell, session.Directory);

        debounce = new DispatcherTimer { Interval = RecalculateDelay };
        debounce.Tick += (_, _) =>
        {
            debounce.Stop();
            RecalculateAsync();
        };

        autosave = new DispatcherTimer { Interval = AutosaveDelay };
        autosave.Tick += (_, _) =>
        {
            autosave.Stop();
            SaveSession();
        };

        Parts.CollectionChanged += OnRowsChanged;
        Stocks.CollectionChanged += OnRowsChanged;
    }

    public void Initialize()
    {
        var restored = session.TryLoad();
        if (restored is null)
        {
            // With no saved session, the program starts with the sample project, which is not
            // counted as unsaved work.
            LoadSample();
            return;
        }

        Load(restored.Task);
        ProjectPath = restored.ProjectPath;
        IsSampleProject = restored.IsSample;
        HasUnsavedChanges = restored.HasUnsavedChanges;
        Status = restored.ProjectPath is null
            ? "Восстановлен несохранённый проект"
            : $"Восстановлен {Path.GetFileName(restored.ProjectPath)}";
        // Title is computed and not raised by ProjectPath's own change notification, so it is
        // refreshed by hand after a restore.
        OnPropertyChanged(nameof(Title));
    }

    /// <summary>
    /// Writes the current task to the session file. Called on a timer and when the window
    /// closes; failures are logged and reported in the status line rather than in a dialog,
    /// because the user asked to save nothing.
    /// </summary>
    public void SaveSession()
    {
        try
        {
            session.Save(new SessionState
            {
                Task = BuildTask(),
                ProjectPath = ProjectPath,
                IsSample = IsSampleProject,
                HasUnsavedChanges = HasUnsavedChanges,
            });
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // One line, because this runs on a timer and on exit — worse if it chose to interrupt.
            AppLog.Warning(ex, "Could not save the session");
            Status = $"Не удалось сохранить сеанс: {ex.Message}";
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Unexpected failure while saving the session");
            Status = AppLog.UnexpectedMessage(ex);
        }
    }

    /// <summary>
    /// What this very copy of the program would be replaced with. The window keeps the model
    /// and the banner it drives together, so neither half needs to know the other exists.
    /// </summary>
    public UpdatesViewModel Updates { get; }

    public EffortOption SelectedEffort
    {
        // The null-forgiving operator holds because every enum value has an option, since these
        // lists are built from Enum.GetValues.
        get => Efforts.FirstOrDefault(option => option.Value == Effort)!;
        // A null from the binding, such as while a combo box is being rebuilt, is ignored so the
        // setting is kept.
        set { if (value is not null) Effort = value.Value; }
    }

    public GoalOption SelectedGoal
    {
        get => Goals.FirstOrDefault(option => option.Value == Goal)!;
        set { if (value is not null) Goal = value.Value; }
    }

    public UnitOption SelectedUnit
    {
        get => Units.FirstOrDefault(option => option.Value == Unit)!;
        set { if (value is not null) Unit = value.Value; }
    }

    public string Title => ProjectPath is null
        ? "Cut Planner — раскрой линейных заготовок"
        : $"Cut Planner — {Path.GetFileNameWithoutExtension(ProjectPath)}";

    public string ProjectCaption => ProjectPath is null
        ? "Раскрой линейных заготовок"
        : Path.GetFileName(ProjectPath);

    public bool CanUndoDelete => removedRows.Count > 0;

    /// <summary>
    /// The plan on screen is not the plan for the parts and stock on screen: the optimiser works
    /// behind a debounce and a cancellation, so editing the tables makes the two disagree while
    /// the new task calculates. Exporting in that window would write down a plan that no longer
    /// matches the inputs — the worst kind of mistake, because it reads as authoritative.
    /// </summary>
    public bool IsResultPending => planRevision != inputRevision;
    public bool CanExport => !IsResultPending && Plan.Layouts.Count > 0;

    public string DisplayUnitText => UnitNames.Abbreviation(Unit);
    public string SettingsSummary =>
        $"Параметры · пропил {Kerf:0.###} {DisplayUnitText} · остаток от {MinUsableRemnant:0.###} {DisplayUnitText}";
    public string UtilizationText => $"{Plan.Statistics.UtilizationPercent:0.##} %";
    public string WasteText => $"{Format(Plan.Statistics.WasteLength)} ({Plan.Statistics.WastePercent:0.##} %)";
    public string RemnantText => Format(Plan.Statistics.UsableRemnantLength);
    public string StockCountText => Plan.Statistics.StockCount.ToString(CultureInfo.CurrentCulture);
    public string PatternCountText => Plan.Statistics.PatternCount.ToString(CultureInfo.CurrentCulture);
    public string CutCountText => Plan.Statistics.CutCount.ToString(CultureInfo.CurrentCulture);
    public string CostText => Plan.Statistics.TotalCost.ToString("0.##", CultureInfo.CurrentCulture);
    public string KerfHint
    {
        get
        {
            // A layout of n parts needs n − 1 cuts between them, counted once for each repetition;
            // an empty layout adds none.
            var cuts = Plan.Layouts.Sum(l => Math.Max(l.Parts.Count - 1, 0) * l.Repetitions);
            var total = Kerf * cuts;
            return cuts == 0
                ? "Пропил не влияет: резов нет"
                : $"{Kerf:0.##} × {cuts} резов = {total:0.##} {UnitNames.Abbreviation(Unit)}";
        }
    }
    public bool HasIssues => Issues.Length > 0;
    /// <summary>
    /// Spin steps in the displayed unit: a round millimetre step, converted and rounded to a
    /// single significant digit, so a spin leaves the displayed number on a plain decimal.
    /// </summary>
    public decimal KerfStep => StepIn(Unit, KerfStepMillimetres);
    public decimal TrimStep => StepIn(Unit, TrimStepMillimetres);
    public decimal RemnantStep => StepIn(Unit, RemnantStepMillimetres);

    private static readonly decimal KerfStepMillimetres = 0.5m;
    private static readonly decimal TrimStepMillimetres = 1;
    private static readonly decimal RemnantStepMillimetres = 50;

    private static decimal StepIn(LengthUnit unit, decimal millimetres)
    {
        var step = Length.FromMillimetres(millimetres).To(unit);
        // Rounds the step to one significant digit: a 0.5 mm kerf step in inches is about 0.0197,
        // the magnitude is 0.01, and the step becomes 0.02. The step is assumed to be positive,
        // because Log10 of zero or less gives no usable magnitude.
        var magnitude = (decimal)Math.Pow(10d, Math.Floor(Math.Log10((double)step)));
        return Math.Round(step / magnitude) * magnitude;
    }

    [RelayCommand]
    public async Task Paste()
    {
        try
        {
            AddPartsFromText(await shell.ReadClipboardTextAsync());
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Could not read the clipboard");
            Status = AppLog.UnexpectedMessage(ex);
        }
    }

    [RelayCommand]
    public void AddPart()
    {
        var row = new PartRow();
        Parts.Add(row);
        SelectedPart = row;
    }

    [RelayCommand]
    public void AddStock()
    {
        var row = new StockRow();
        Stocks.Add(row);
        SelectedStock = row;
    }

    [RelayCommand]
    public void DuplicatePart() => DuplicatePartRow(SelectedPart);

    /// <summary>
    /// Inserts a copy straight after the original and selects it, so duplicating repeatedly
    /// fills the table down in place — the same gesture Excel, Numbers and a spreadsheet
    /// offer, and the thing a grid of a dozen rows does most.
    /// </summary>
    [RelayCommand]
    public void DuplicatePartRow(PartRow row)
    {
        if (row is null)
        {
            return;
        }
        var at = Parts.IndexOf(row);
        if (at < 0)
        {
            return;
        }
        var copy = row.Copy();
        Parts.Insert(at + 1, copy);
        SelectedPart = copy;
    }

    [RelayCommand]
    public void DeletePart() => DeletePartRow(SelectedPart);

    [RelayCommand]
    public void DeletePartRow(PartRow row)
    {
        if (row is not null)
        {
            var index = Parts.IndexOf(row);
            if (index >= 0)
            {
                // The unit is recorded with the row, because the row's text is in that unit and
                // the user may switch units before undoing.
                removedRows.Push(new PartRemoval(row, index, Unit));
                Parts.RemoveAt(index);
                NotifyDeletionHistory();
                Status = "Деталь удалена — можно отменить";
            }
        }
    }

    [RelayCommand]
    public void DuplicateStock() => DuplicateStockRow(SelectedStock);

    [RelayCommand]
    public void DuplicateStockRow(StockRow row)
    {
        if (row is null)
        {
            return;
        }
        var at = Stocks.IndexOf(row);
        if (at < 0)
        {
            return;
        }
        var copy = row.Copy();
        Stocks.Insert(at + 1, copy);
        SelectedStock = copy;
    }

    [RelayCommand]
    public void DeleteStock() => DeleteStockRow(SelectedStock);

    [RelayCommand]
    public void DeleteStockRow(StockRow row)
    {
        if (row is not null)
        {
            var index = Stocks.IndexOf(row);
            if (index >= 0)
            {
                removedRows.Push(new StockRemoval(row, index, Unit));
                Stocks.RemoveAt(index);
                NotifyDeletionHistory();
                Status = "Заготовка удалена — можно отменить";
            }
        }
    }

    [RelayCommand(CanExecute = nameof(CanUndoDelete))]
    public void UndoDelete()
    {
        if (removedRows.TryPop(out var removal))
        {
            removal.Restore(this);
            NotifyDeletionHistory();
            Status = "Удалённая строка восстановлена";
        }
    }

    /// <summary>
    /// The user change that asked for a dialog, and the one that may lose their work.
    /// </summary>
    [RelayCommand]
    public async Task ClearProjectData()
    {
        var untouched = Parts.Count == 0 && Stocks.Count == 0;
        // An empty project is cleared without asking, because there is nothing to lose.
        if (untouched || await shell.ConfirmAsync(
                "Очистить данные",
                "Удалить все детали и заготовки текущего проекта?"))
        {
            ClearAll();
        }
    }

    private void NotifyDeletionHistory()
    {
        OnPropertyChanged(nameof(CanUndoDelete));
        UndoDeleteCommand.NotifyCanExecuteChanged();
    }

    private void ClearDeletionHistory()
    {
        removedRows.Clear();
        NotifyDeletionHistory();
    }

    /// <summary>
    /// Clears the tables and may not be undone — empty the model rows directly.
    /// </summary>
    [RelayCommand]
    public void ClearAll()
    {
        // The history is cleared before the rows so that no undo could reinsert a row into the
        // new, empty task.
        ClearDeletionHistory();
        Parts.Clear();
        Stocks.Clear();
        IsSampleProject = false;
        Status = "Очищено";
    }

    /// <summary>
    /// Starts from a clean sheet. Unlike ClearAll — which a bench uses to wipe one task before
    /// dictating the next — «Новый проект» begins a whole new file, so unsaved work is asked
    /// about first: losing it to a mis-tap would be a painful surprise.
    /// </summary>
    [RelayCommand]
    public async Task NewProject()
    {
        if (!await ConfirmDiscardAsync())
        {
            return;
        }

        ClearAll();
        // Materials come only from a loaded task, so a new project must not keep the previous
        // project's materials.
        materials = [];
        ProjectPath = null;
        IsSampleProject = false;
        HasUnsavedChanges = false;
        Status = "Новый проект";
        OnPropertyChanged(nameof(Title));
    }

    private async Task<bool> ConfirmDiscardAsync() =>
        !HasUnsavedChanges
        || await shell.ConfirmAsync(
            "Несохранённые изменения",
            "Текущий проект изменён и не сохранён в файл. Продолжить и потерять правки?");

    [RelayCommand]
    public void LoadSample()
    {
        ClearDeletionHistory();
        // Same guard as in Load: filling the sample must not count as a user edit, so
        // HasUnsavedChanges stays false.
        loading = true;
        Parts.Clear();
        Stocks.Clear();
        Parts.Add(new PartRow { LengthText = "2400", Quantity = 3, Label = "Балка" });
        Parts.Add(new PartRow { LengthText = "1200", Quantity = 4, Label = "Стойка" });
        Parts.Add(new PartRow { LengthText = "850", Quantity = 12, Label = "Перемычка" });
        Stocks.Add(new StockRow { LengthText = "6000", Price = 1250m });
        Stocks.Add(new StockRow { LengthText = "2830", Quantity = 1, IsRemnant = true });
        loading = false;
        IsSampleProject = true;
        HasUnsavedChanges = false;
        Status = "Загружен пример проекта";
    }

    [RelayCommand]
    public async Task OpenProject()
    {
        if (!await ConfirmDiscardAsync())
        {
            return;
        }

        var path = await shell.PickFileToOpenAsync("Открыть проект", ProjectFilters);
        if (path is null)
        {
            return;
        }

        try
        {
            var task = await ProjectFile.LoadAsync(path);
            Load(task);
            ProjectPath = path;
            HasUnsavedChanges = false;
            Status = $"Открыт {Path.GetFileName(path)}";
            AppLog.Information("Opened project {Path}", path);
            OnPropertyChanged(nameof(Title));
        }
        catch (Exception ex) when (ex is ProjectFormatException or IOException)
        {
            AppLog.Warning(ex, "Could not open project {Path}", path);
            Status = $"Не удалось открыть файл: {ex.Message}";
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Unexpected failure while opening project {Path}", path);
            Status = AppLog.UnexpectedMessage(ex);
        }
    }

    [RelayCommand]
    public async Task SaveProject()
    {
        var path = ProjectPath ?? await shell.PickFileToSaveAsync("Сохранить проект", "Раскрой.cutplan", ProjectFilters);
        if (path is not null)
        {
            await SaveTo(path);
        }
    }

    [RelayCommand]
    public async Task SaveProjectAs()
    {
        var path = await shell.PickFileToSaveAsync("Сохранить проект как", "Раскрой.cutplan", ProjectFilters);
        if (path is not null)
        {
            await SaveTo(path);
        }
    }

    [RelayCommand]
    public async Task ImportTable()
    {
        var path = await shell.PickFileToOpenAsync("Импорт таблицы", TableFilters);
        if (path is null)
        {
            return;
        }

        IReadOnlyList<TableSheet> sheets;
        try
        {
            sheets = TableReader.Read(path);
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException)
        {
            AppLog.Warning(ex, "Could not read table {Path}", path);
            Status = $"Не удалось прочитать файл: {ex.Message}";
            return;
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Unexpected failure while reading table {Path}", path);
            Status = AppLog.UnexpectedMessage(ex);
            return;
        }

        if (sheets.Count == 0)
        {
            Status = "В файле нет данных";
            return;
        }

        var choice = await shell.ShowImportWizardAsync(Path.GetFileName(path), sheets, Unit);
        if (choice is null)
        {
            return;
        }

        // Imported rows are appended to the current tables rather than replacing them, so existing
        // rows and the undo history stay.
        var result = TableImporter.Apply(choice.Sheet, choice.Mapping);
        foreach (var part in result.Parts)
        {
            Parts.Add(PartRow.From(part, Unit));
        }
        foreach (var item in result.Stock)
        {
            Stocks.Add(StockRow.From(item, Unit));
        }
        Status = result.Issues.Count == 0
            ? $"Импортировано строк: {result.RowCount}"
            : $"Импортировано строк: {result.RowCount}, не распознано: {result.Issues.Count}";
    }

    [RelayCommand(CanExecute = nameof(CanExport))]
    public async Task ExportPdf() =>
        await Export("Экспорт в PDF", "Карты раскроя.pdf",
            [new FileFilter("PDF", ["*.pdf"])],
            (plan, task, path) => PdfExporter.Save(plan, task, path, ProjectName));

    [RelayCommand(CanExecute = nameof(CanExport))]
    public async Task ExportExcel() =>
        await Export("Экспорт в Excel", "Раскрой.xlsx",
            [new FileFilter("Excel", ["*.xlsx"])],
            (plan, task, path) => ExcelExporter.Save(plan, task, path));

    [RelayCommand(CanExecute = nameof(CanExport))]
    public async Task ExportCsv() =>
        await Export("Экспорт списка резов", "Резы.csv",
            [new FileFilter("CSV", ["*.csv"])],
            (plan, task, path) => CsvExporter.SaveCutListAsync(plan, task, path,
                new CsvOptions { Unit = Unit }).GetAwaiter().GetResult());

    /// <summary>
    /// Copies the cut list as tab-separated text, ready to paste into a spreadsheet or a
    /// message to the supplier — no file, no dialog, no name to choose. Tab rather than the
    /// settings' culture semicolon, because what is pasted is a table, not a file to be
    /// re-imported under a particular locale.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExport))]
    public async Task CopyCutList()
    {
        // Repeats the CanExport checks, because the command can also be called directly, not only
        // from a button whose state follows CanExecute.
        if (IsResultPending)
        {
            Status = "Дождитесь обновления плана раскроя";
            return;
        }
        if (Plan.Layouts.Count == 0)
        {
            Status = "Нечего копировать: план пуст";
            return;
        }
        try
        {
            // The plan and the task are both taken now, on the UI thread, so the text describes
            // the plan that is on screen.
            var text = CsvExporter.BuildCutList(Plan, BuildTask(),
                new CsvOptions { Delimiter = '\t', Unit = Unit });
            await shell.WriteClipboardTextAsync(text);
            Status = "Список резов скопирован в буфер обмена";
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Could not write the cut list to the clipboard");
            Status = AppLog.UnexpectedMessage(ex);
        }
    }

    public int AddPartsFromText(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            Status = "В буфере обмена нет текста.";
            return 0;
        }

        var lines = PartTextParser.Parse(text, Unit);
        var added = 0;
        // Unparsed lines are counted as skipped in the status rather than added as blank rows.
        foreach (var line in lines.Where(l => l.IsValid))
        {
            Parts.Add(PartRow.From(line.Part!, Unit));
            added++;
        }

        var skipped = lines.Count - added;
        Status = skipped == 0 ? $"Вставлено строк: {added}" : $"Вставлено строк: {added}, не распознано: {skipped}";
        return added;
    }

    public CuttingTask BuildTask() => new()
    {
        Settings = new CuttingSettings
        {
            Kerf = Length.FromUnit(Kerf, Unit),
            TrimStart = Length.FromUnit(TrimStart, Unit),
            TrimEnd = Length.FromUnit(TrimEnd, Unit),
            MinUsableRemnant = Length.FromUnit(MinUsableRemnant, Unit),
            Goal = Goal,
            Effort = Effort,
            DisplayUnit = Unit
        },
        Materials = materials,
        Parts = Parts.Select(row => row.ToPart(Unit)).OfType<Part>().ToList(),
        Stock = Stocks.Select(row => row.ToStock(Unit)).OfType<StockItem>().ToList()
    };

    public static bool AffectsCalculation(string? propertyName) => propertyName
        is nameof(Kerf) or nameof(Goal) or nameof(Unit) or nameof(TrimStart)
        or nameof(TrimEnd) or nameof(MinUsableRemnant) or nameof(Effort);

    partial void OnUnitChanged(LengthUnit oldValue, LengthUnit newValue)
    {
        // During Load the settings arrive already in the loaded unit, so converting them again
        // would scale them twice.
        if (loading || oldValue == newValue)
        {
            return;
        }
        RewriteDisplayedLengths(oldValue, newValue);
    }

    /// <summary>
    /// Switching unit rewrites every length that is being displayed, which is what a user who
    /// toggles the switch means. Converting the numbers without converting their unit would make
    /// the optimiser cut a 5000 mm bar into 5 inch parts.
    ///
    /// Each setting passes through millimetres rounded to micrometres on its way to the new
    /// unit, so switching the unit back and forth does not make a value drift.
    /// </summary>
    private void RewriteDisplayedLengths(LengthUnit from, LengthUnit to)
    {
        Kerf = ConvertSetting(Kerf, from, to);
        TrimStart = ConvertSetting(TrimStart, from, to);
        TrimEnd = ConvertSetting(TrimEnd, from, to);
        MinUsableRemnant = ConvertSetting(MinUsableRemnant, from, to);
        foreach (var row in Parts)
        {
            row.ConvertLength(from, to);
        }
        foreach (var row in Stocks)
        {
            row.ConvertLength(from, to);
        }
    }

    private static decimal ConvertSetting(decimal value, LengthUnit from, LengthUnit to)
    {
        // For example, 3 mm shown in inches reads as about 0.11811; going back multiplies it out
        // to 2.99999…, and rounding to three decimals in millimetres restores 3.000 exactly.
        var millimetres = Length.FromUnit(value, from);
        millimetres = Length.FromMillimetres(
            Math.Round(millimetres.Millimetres, MicrometreDecimals));
        return millimetres.To(to);
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.PropertyName == nameof(Goal))
        {
            OnPropertyChanged(nameof(SelectedGoal));
        }
        if (e.PropertyName == nameof(Unit))
        {
            // The spin steps depend on the unit, so their bindings are refreshed together with the
            // unit.
            OnPropertyChanged(nameof(SelectedUnit));
            OnPropertyChanged(nameof(DisplayUnitText));
            OnPropertyChanged(nameof(KerfStep));
            OnPropertyChanged(nameof(TrimStep));
            OnPropertyChanged(nameof(RemnantStep));
        }
        if (e.PropertyName == nameof(Effort))
        {
            OnPropertyChanged(nameof(SelectedEffort));
        }
        if (e.PropertyName == nameof(ProjectPath))
        {
            OnPropertyChanged(nameof(ProjectCaption));
        }
        if (AffectsCalculation(e.PropertyName))
        {
            OnPropertyChanged(nameof(SettingsSummary));
            // A change to a setting invalidates the plan just as editing a row does.
            ScheduleRecalculate();
        }
    }

    private string? ProjectName => ProjectPath is null ? null : Path.GetFileNameWithoutExtension(ProjectPath);

    private async Task SaveTo(string path)
    {
        try
        {
            await ProjectFile.SaveAsync(BuildTask(), path, Path.GetFileNameWithoutExtension(path));
            // The path is adopted only after a successful save, so a failed Save As keeps pointing
            // at the previous file.
            ProjectPath = path;
            HasUnsavedChanges = false;
            Status = $"Сохранено: {Path.GetFileName(path)}";
            AppLog.Information("Saved project {Path}", path);
            OnPropertyChanged(nameof(Title));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            AppLog.Warning(ex, "Could not save project {Path}", path);
            Status = $"Не удалось сохранить файл: {ex.Message}";
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Unexpected failure while saving project {Path}", path);
            Status = AppLog.UnexpectedMessage(ex);
        }
    }

    private async Task Export(
        string title,
        string suggestedName,
        IReadOnlyList<FileFilter> filters,
        Action<CuttingPlan, CuttingTask, string> write)
    {
        if (IsResultPending)
        {
            Status = "Дождитесь обновления плана раскроя";
            return;
        }
        if (Plan.Layouts.Count == 0)
        {
            Status = "Нечего выгружать: план пуст";
            return;
        }

        var path = await shell.PickFileToSaveAsync(title, suggestedName, filters);
        if (path is null)
        {
            return;
        }
        // Checked again after the dialog, because the user may have edited the tables while the
        // file picker was open.
        if (IsResultPending)
        {
            Status = "Исходные данные изменились — дождитесь обновления плана";
            return;
        }

        // The task is captured before the work starts: an export takes a plan and the words
        // printed beside it, and those two must agree — not whatever the user typed while a
        // cut-list was being written.
        var plan = Plan;
        var task = BuildTask();
        try
        {
            // The CSV writer blocks on an async save inside this delegate; it runs on a pool
            // thread here, so it does not deadlock the UI dispatcher.
            await Task.Run(() => write(plan, task, path));           // off the UI thread
            Status = $"Выгружено: {Path.GetFileName(path)}";
            AppLog.Information("Exported {Path}", path);
            shell.RevealFile(path);
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or UnauthorizedAccessException)
        {
            AppLog.Warning(ex, "Could not export {Path}", path);
            Status = $"Не удалось выгрузить: {ex.Message}";
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Unexpected failure while exporting {Path}", path);
            Status = AppLog.UnexpectedMessage(ex);
        }
    }

    private void Load(CuttingTask task)
    {
        ClearDeletionHistory();
        // The loading flag keeps the Clear and Add calls below from marking the project as changed
        // or clearing the sample flag. The row events still fire and schedule a recalculation for
        // the loaded task.
        loading = true;
        Parts.Clear();
        Stocks.Clear();
        materials = task.Materials;
        // Unit is set before the lengths are converted into it, and OnUnitChanged skips the
        // rewrite while loading, so the settings are converted once, straight from the stored
        // millimetres.
        Unit = task.Settings.DisplayUnit;
        Kerf = task.Settings.Kerf.To(Unit);
        TrimStart = task.Settings.TrimStart.To(Unit);
        TrimEnd = task.Settings.TrimEnd.To(Unit);
        MinUsableRemnant = task.Settings.MinUsableRemnant.To(Unit);
        Goal = task.Settings.Goal;
        Effort = task.Settings.Effort;
        foreach (var part in task.Parts)
        {
            Parts.Add(PartRow.From(part, Unit));
        }
        foreach (var item in task.Stock)
        {
            Stocks.Add(StockRow.From(item, Unit));
        }
        loading = false;
        IsSampleProject = false;
    }

    private void OnRowsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Handlers move with the rows: a removed row stops reporting edits, and a restored or
        // added row starts. Clear raises Reset with no OldItems, so rows cleared that way keep
        // their handler attached.
        foreach (var item in e.OldItems?.OfType<ObservableObject>() ?? [])
        {
            item.PropertyChanged -= OnRowPropertyChanged;
        }
        foreach (var item in e.NewItems?.OfType<ObservableObject>() ?? [])
        {
            item.PropertyChanged += OnRowPropertyChanged;
        }
        MarkTouched();
        ScheduleRecalculate();
    }

    private void OnRowPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        MarkTouched();
        ScheduleRecalculate();
    }

    private void MarkTouched()
    {
        if (!loading)
        {
            IsSampleProject = false;
            HasUnsavedChanges = true;
        }
    }

    private void ScheduleRecalculate()
    {
        // Bumped before the timers restart, so export is disabled from the first keystroke and not
        // only once the debounce fires.
        inputRevision++;
        NotifyPlanAvailability();
        // Stop then Start restarts the interval, so a burst of edits yields one recalculation 300
        // ms after the last one, and one autosave 2 s after it.
        debounce.Stop();
        debounce.Start();
        autosave.Stop();
        autosave.Start();
    }

    public async Task RecalculateAsync()
    {
        var revision = inputRevision;
        // The previous run is cancelled only after this run is published as the current one, so
        // the finally block of the older run sees a different source and leaves IsCalculating and
        // the field alone.
        var previous = calculation;
        var current = new CancellationTokenSource();
        calculation = current;
        if (previous is not null)
        {
            await previous.CancelAsync();
            previous.Dispose();
        }

        var task = BuildTask();
        try
        {
            var work = Task.Run(() => optimizer.Run(task, current.Token), current.Token);
            // Racing the optimiser against a short delay: if the work wins, the spinner never
            // appears. The delay shares the cancellation token, so a newer calculation that
            // cancels this one ends the wait early and the await below throws instead of flagging
            // busy.
            var showBusy = await Task.WhenAny(work, Task.Delay(BusyIndicatorDelay, current.Token)) != work;
            if (showBusy)
            {
                // Only a calculation that is *still running* counts as busy: the layout stays on
                // screen for however long it takes to replace, and a run that finishes inside the
                // delay — which is what happens most of the time — never draws attention to itself.
                IsCalculating = true;
            }
            var run = await work;

            // Both checks are needed: cancellation covers a newer run that has already started,
            // and the revision check covers an edit whose debounce has not fired yet, which bumps
            // inputRevision without cancelling anything.
            if (!current.IsCancellationRequested && revision == inputRevision)
            {
                Apply(run, task, revision);
            }
        }
        catch (OperationCanceledException)
        {
            // A newer calculation replaced this one.
        }
        catch (Exception ex)
        {
            AppLog.Error(ex, "Calculation failed");
            Status = AppLog.UnexpectedMessage(ex);
        }
        finally
        {
            // Only the run that is still the newest clears the busy flag and disposes its own
            // source; an older run must not dispose the source a newer run is using.
            if (ReferenceEquals(calculation, current))
            {
                IsCalculating = false;
                calculation = null;
                current.Dispose();
            }
        }
    }

    private void Apply(OptimizationRun run, CuttingTask task, long revision)
    {
        Plan = run.Plan;
        CalculationHint = Describe(run);

        Layouts.Clear();
        var index = 0;
        foreach (var layout in Plan.Layouts)
        {
            Layouts.Add(LayoutRow.Create(layout, task, Unit, index++));
        }

        Issues = DescribeIssues(task);
        // Recorded last: once this flips, the export commands consider the plan on screen
        // current, so it must already be the plan of the inputs they will export.
        planRevision = revision;
        NotifyPlanAvailability();

        OnPropertyChanged(nameof(UtilizationText));
        OnPropertyChanged(nameof(WasteText));
        OnPropertyChanged(nameof(RemnantText));
        OnPropertyChanged(nameof(StockCountText));
        OnPropertyChanged(nameof(PatternCountText));
        OnPropertyChanged(nameof(CutCountText));
        OnPropertyChanged(nameof(CostText));
        OnPropertyChanged(nameof(KerfHint));
        OnPropertyChanged(nameof(HasIssues));
    }

    private void NotifyPlanAvailability()
    {
        OnPropertyChanged(nameof(IsResultPending));
        OnPropertyChanged(nameof(CanExport));
        ExportPdfCommand.NotifyCanExecuteChanged();
        ExportExcelCommand.NotifyCanExecuteChanged();
        ExportCsvCommand.NotifyCanExecuteChanged();
        CopyCutListCommand.NotifyCanExecuteChanged();
    }

    private static string Describe(OptimizationRun run)
    {
        if (run.ProvenOptimal)
        {
            return $"Оптимум доказан за {run.Elapsed.TotalSeconds:0.0} с — плана лучше не существует";
        }
        if (run.Attempts > 1)
        {
            return $"Вариантов: {run.Attempts} за {run.Elapsed.TotalSeconds:0.0} с"
                + (run.Improved ? ", улучшено" : ", лучше не найдено");
        }
        return $"Расчёт за {run.Elapsed.TotalMilliseconds:0} мс";
    }

    private string DescribeIssues(CuttingTask task)
    {
        var messages = new List<string>();
        if (task.Parts.Count == 0)
        {
            messages.Add("Не задано ни одной детали.");
        }
        if (task.Stock.Count == 0)
        {
            messages.Add("Не задано ни одной заготовки.");
        }
        // Compares the displayed value; zero or less is zero in every unit, so the unit does not
        // matter here.
        if (Kerf <= 0 && task.Parts.Count > 0)
        {
            messages.Add("Пропил равен нулю — обычно ширина диска 3 мм. Проверьте параметр.");
        }
        DescribeRowsLeftOutOfThePlan(messages);

        foreach (var unplaced in Plan.Unplaced)
        {
            var reason = unplaced.Reason switch
            {
                UnplacedReason.Oversized => "длиннее доступной заготовки",
                UnplacedReason.OutOfStock => "закончились заготовки",
                _ => "нет заготовок для материала"
            };
            // Plan here is the plan just assigned in Apply, so these entries belong to the same
            // task whose issues are listed.
            messages.Add($"Не размещено: {Format(unplaced.Part.Length)} × {unplaced.Quantity} — {reason}.");
        }

        return string.Join(Environment.NewLine, messages);
    }

    /// <summary>
    /// A row the planner cannot use is not part of the task silently: it is dropped from `Parts`/
    /// `Stock` (no <see cref="UnplacedPart"/> exists for it either), so without a message it
    /// would look like the optimiser lost a piece. A blank row is exempt — it is the empty table
    /// ready for input.
    /// </summary>
    private void DescribeRowsLeftOutOfThePlan(List<string> messages)
    {
        for (var i = 0; i < Parts.Count; i++)
        {
            var row = Parts[i];
            // The same conversion that BuildTask uses, so a row reported here is exactly one that
            // the task left out.
            if (!row.IsBlank && row.ToPart(Unit) is null)
            {
                messages.Add($"Деталь в строке {i + 1} не участвует в расчёте: {DescribeInvalid(row.LengthText, row.Quantity)}.");
            }
        }
        for (var i = 0; i < Stocks.Count; i++)
        {
            var row = Stocks[i];
            if (!row.IsBlank && row.ToStock(Unit) is null)
            {
                messages.Add($"Заготовка в строке {i + 1} не участвует в расчёте: {DescribeInvalid(row.LengthText, null)}.");
            }
        }
    }

    private string DescribeInvalid(string? lengthText, int? quantity)
    {
        if (!LengthParser.TryParse(lengthText, Unit, out var length))
        {
            return string.IsNullOrWhiteSpace(lengthText)
                ? "длина не задана"
                : $"длина «{lengthText!.Trim()}» не распознана";
        }
        // The length parsed, so the row was rejected for its length being zero or less, or else
        // for its quantity. Stock rows pass no quantity, so they only reach the second message
        // when the length is the problem.
        return !length.IsPositive ? "длина должна быть больше нуля" : $"количество {quantity} должно быть больше нуля";
    }

    private string Format(Length length) => $"{length.ToString(Unit)} {UnitNames.Abbreviation(Unit)}";

    /// <summary>
    /// One deletion, as it can be undone, holds the row and where it was.
    /// </summary>
    private abstract record RowRemoval
    {
        /// <summary>
        /// Puts the row back at the index it was taken from, or at the end if the table has
        /// since become shorter than that.
        /// </summary>
        public abstract void Restore(MainWindowViewModel model);
    }

    /// <summary>
    /// Restores a deleted part row.
    /// </summary>
    private sealed record PartRemoval(PartRow Row, int Index, LengthUnit Unit) : RowRemoval
    {
        public override void Restore(MainWindowViewModel model)
        {
            // Rows can be restored into the live editor while user has changed the displayed
            // unit since delete. Restore the value, not the old display string.
            Row.ConvertLength(Unit, model.Unit);
            // Clamped, because a later deletion or a clear may have shortened the table below the
            // original index.
            model.Parts.Insert(Math.Min(Index, model.Parts.Count), Row);
            model.SelectedPart = Row;
        }
    }

    /// <summary>
    /// Restores a deleted stock row.
    /// </summary>
    private sealed record StockRemoval(StockRow Row, int Index, LengthUnit Unit) : RowRemoval
    {
        public override void Restore(MainWindowViewModel model)
        {
            Row.ConvertLength(Unit, model.Unit);
            model.Stocks.Insert(Math.Min(Index, model.Stocks.Count), Row);
            model.SelectedStock = Row;
        }
    }
}
