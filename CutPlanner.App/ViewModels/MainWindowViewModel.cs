/*
 * Backs the main window: it holds the parts and stock tables and the cutting settings as they
 * appear on screen, turns them into a CuttingTask with BuildTask, and keeps a computed CuttingPlan
 * in step with them. Setting changes, added or removed rows and edits inside rows all go through
 * MarkTouched and ScheduleRecalculate. These bump inputRevision and restart two dispatcher timers:
 * one runs RecalculateAsync on a background thread, the other writes the session. Apply records
 * which revision a plan came from, so exports can refuse a plan that no longer matches the inputs.
 * The loading flag keeps Load and LoadSample from counting as edits, and deleted rows wait on a
 * stack for undo.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CutPlanner.App.Services;
using CutPlanner.Domain;
using CutPlanner.Domain.Text;
using CutPlanner.IO.Export;
using CutPlanner.IO.Import;
using CutPlanner.IO.Projects;
using CutPlanner.Optimization;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Linq;
using AppStrings = CutPlanner.App.Resources.Strings;
using DomainLength = CutPlanner.Domain.Length;
using Path = System.IO.Path;

namespace CutPlanner.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject
{
    /// <summary>
    /// Three decimals of a millimetre value is micrometre precision; ConvertSetting rounds to it
    /// after each unit conversion.
    /// </summary>
    private const int MicrometreDecimals = 3;
    /// <summary>
    /// One optimizer instance serves every recalculation; RecalculateAsync calls it on the thread
    /// pool with the token of the run that started it.
    /// </summary>
    private readonly BudgetedOptimizer optimizer = new();
    private readonly IShellServices shell;
    private readonly SessionStore session;
    /// <summary>
    /// ScheduleRecalculate restarts this timer on every edit, so a calculation starts only after
    /// 300 ms without further input. The Tick handler stops it, so it fires once per burst of
    /// edits.
    /// </summary>
    private readonly Avalonia.Threading.DispatcherTimer debounce;
    /// <summary>
    /// Same restart pattern as the debounce timer but with a 2 s interval; when it fires, the
    /// session is written.
    /// </summary>
    private readonly Avalonia.Threading.DispatcherTimer autosave;
    /// <summary>
    /// A stack, so UndoDelete brings back the most recent deletion first. ClearAll, LoadSample and
    /// Load empty it.
    /// </summary>
    private readonly Stack<RowRemoval> removedRows = new();
    /// <summary>
    /// Token source of the newest calculation. RecalculateAsync installs a new one before
    /// cancelling the old one, and only the run that still owns it clears it in its finally block.
    /// </summary>
    private CancellationTokenSource? calculation;
    /// <summary>
    /// Taken unchanged from a loaded task and passed back out through BuildTask; nothing in this
    /// view model edits it, and NewProject resets it to empty.
    /// </summary>
    private IReadOnlyList<Material> materials = [];
    /// <summary>
    /// True while Load or LoadSample refill the tables. MarkTouched then records no edit and
    /// OnUnitChanged does not convert values. ScheduleRecalculate still runs for each added row, so
    /// a plan is computed afterwards.
    /// </summary>
    private bool loading;

    // The plan on screen is only valid for the inputs it was computed from. `inputRevision` counts
    // every change; `planRevision` records which revision the plan on screen belongs to. Comparing
    // them lets us detect an edit before the background calculation has finished — the state in
    // which an export would otherwise write the previous plan under the new settings.
    private long inputRevision;
    /// <summary>
    /// Starts at -1 while inputRevision starts at 0, so IsResultPending is true and exports stay
    /// disabled until the first Apply.
    /// </summary>
    private long planRevision = -1;

    /// <summary>
    /// The generated setters for these fields raise PropertyChanged through the override further
    /// down. Goal, Unit, Effort and the four length settings are the ones AffectsCalculation lists.
    /// </summary>
    [ObservableProperty]
    private OptimizationGoal goal;

    /// <summary>
    /// Set only when a calculation outlasts BusyIndicatorDelay; the finally block of the owning run
    /// resets it.
    /// </summary>
    [ObservableProperty]
    private bool isCalculating;

    /// <summary>
    /// Changing it converts every typed length to the new unit through OnUnitChanged, except while
    /// loading.
    /// </summary>
    [ObservableProperty]
    private LengthUnit unit;

    /// <summary>
    /// Null until the project has been opened from or saved to a file. Title, ProjectCaption and
    /// ProjectName derive from it, and SaveProject shows a file dialog only while it is null.
    /// </summary>
    [ObservableProperty]
    private string? projectPath;

    /// <summary>
    /// Target of DeletePart and DuplicatePart; set to each new, copied or restored row so the view
    /// follows it.
    /// </summary>
    [ObservableProperty]
    private PartRow? selectedPart;

    [ObservableProperty]
    private StockRow? selectedStock;

    /// <summary>
    /// True only from LoadSample, or from a restored session, until the first edit: MarkTouched,
    /// ClearAll and Load all reset it.
    /// </summary>
    [ObservableProperty]
    private bool isSampleProject;

    /// <summary>
    /// Set by MarkTouched and cleared after opening, saving, starting a new project or loading the
    /// sample; ConfirmDiscardAsync asks before losing work only while it is true.
    /// </summary>
    [ObservableProperty]
    private bool hasUnsavedChanges;

    /// <summary>
    /// These four lengths are plain numbers in the current Unit, not millimetres; BuildTask
    /// converts them with DomainLength.FromUnit.
    /// </summary>
    [ObservableProperty]
    private decimal kerf = 3;

    [ObservableProperty]
    private decimal trimStart = 10;

    [ObservableProperty]
    private decimal trimEnd = 10;

    [ObservableProperty]
    private decimal minUsableRemnant = 300;

    [ObservableProperty]
    private OptimizationEffort effort = OptimizationEffort.Balanced;

    /// <summary>
    /// Text produced by Describe for the latest applied run.
    /// </summary>
    [ObservableProperty]
    private string calculationHint = string.Empty;

    /// <summary>
    /// Replaced only by Apply. The statistics texts and KerfHint read from it and are re-announced
    /// there.
    /// </summary>
    [ObservableProperty]
    private CuttingPlan plan = CuttingPlan.Empty;

    /// <summary>
    /// Messages from DescribeIssues joined by new lines; an empty string means there is nothing to
    /// report.
    /// </summary>
    [ObservableProperty]
    private string issues = string.Empty;

    /// <summary>
    /// One-line feedback, overwritten by each action and by failures.
    /// </summary>
    [ObservableProperty]
    private string status = string.Empty;

    /// <summary>
    /// Uses the default session store; the second constructor takes another one.
    /// </summary>
    public MainWindowViewModel(IShellServices shell)
        : this(shell, SessionStore.Default)
    {
    }

    /// <summary>
    /// Quiet time the debounce timer waits after the last edit before recalculating.
    /// </summary>
    private static readonly TimeSpan RecalculateDelay = TimeSpan.FromMilliseconds(300);

    // A calculation this fast is over before the indicator could become visible, and showing it and
    // then hiding it again reads as a flicker. It appears only when the work is already slow.
    private static readonly TimeSpan BusyIndicatorDelay = TimeSpan.FromMilliseconds(250);
    /// <summary>
    /// A single filter matching the project file extension.
    /// </summary>
    private static readonly IReadOnlyList<FileFilter> ProjectFilters =
        [new(AppStrings.ProjectFileType, "*" + ProjectFile.Extension)];
    /// <summary>
    /// Spreadsheet and text extensions, plus a catch-all filter.
    /// </summary>
    private static readonly IReadOnlyList<FileFilter> TableFilters =
        [
            new(AppStrings.TableFileType, "*.xlsx", "*.xlsm", "*.csv", "*.txt"),
            new(AppStrings.AllFilesFileType, "*"),
        ];
    /// <summary>
    /// Quiet time after the last edit before the session is written.
    /// </summary>
    private static readonly TimeSpan AutosaveDelay = TimeSpan.FromSeconds(2);

    // Step sizes in millimetres; StepIn rounds them to one significant digit in the unit on screen.
    private static readonly decimal KerfStepMillimetres = 0.5m;
    /// <summary>
    /// In millimetres like KerfStepMillimetres; StepIn converts it to the unit on screen.
    /// </summary>
    private static readonly decimal TrimStepMillimetres = 1m;
    private static readonly decimal RemnantStepMillimetres = 50m;

    /// <summary>
    /// Rows are hooked through CollectionChanged, so rows added later, including those added by
    /// Load, get their PropertyChanged watched in OnRowsChanged.
    /// </summary>
    public MainWindowViewModel(IShellServices shell, SessionStore session)
    {
        this.shell = shell;
        this.session = session;
        // Update notifications are tied to the session directory.
        Updates = UpdatesViewModel.ForThisProgram(shell, session.Directory);
        debounce = new Avalonia.Threading.DispatcherTimer { Interval = RecalculateDelay };
        // Stopping first makes the timer one-shot until the next edit restarts it. The returned
        // task is discarded, and failures inside the run are reported through Status by
        // RecalculateAsync.
        debounce.Tick += (_, _) =>
        {
            debounce.Stop();
            _ = RecalculateAsync();
        };

        autosave = new Avalonia.Threading.DispatcherTimer { Interval = AutosaveDelay };
        autosave.Tick += (_, _) =>
        {
            autosave.Stop();
            SaveSession();
        };

        Parts.CollectionChanged += OnRowsChanged;
        Stocks.CollectionChanged += OnRowsChanged;
    }

    /// <summary>Update notifications for this program.</summary>
    public UpdatesViewModel Updates { get; }

    /// <summary>
    /// Resumes where the last session stopped. Sample data stands in when there is nothing to resume,
    /// so a first run still has a plan to show rather than two empty tables.
    /// </summary>
    public void Initialize()
    {
        // Null means there is no stored session to resume.
        var restored = session.TryLoad();
        if (restored is null)
        {
            LoadSample();
            return;
        }

        // Load runs first because it resets IsSampleProject. The flags stored in the session are
        // then applied on top of what Load left.
        Load(restored.Task);
        ProjectPath = restored.ProjectPath;
        IsSampleProject = restored.IsSample;
        HasUnsavedChanges = restored.HasUnsavedChanges;
        Status = restored.ProjectPath is null
            ? AppStrings.RestoredUnsaved
            : string.Format(CultureInfo.CurrentCulture, AppStrings.RestoredFile, Path.GetFileName(restored.ProjectPath));
        // Title depends on ProjectPath, but the override re-announces only ProjectCaption for it,
        // so Title is raised by hand here and wherever the path changes.
        OnPropertyChanged(nameof(Title));
    }

    /// <summary>Writes the table as it stands. Called on every input change and once more on exit.</summary>
    public void SaveSession()
    {
        // Edits reach this through the autosave timer, 2 s after the last one. Any exception is
        // caught: file access failures get a specific message, anything else is logged as an
        // error.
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
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            AppLog.Warning(failure, "Could not save the session");
            Status = string.Format(CultureInfo.CurrentCulture, AppStrings.SessionSaveFailed, failure.Message);
        }
        catch (Exception failure)
        {
            AppLog.Error(failure, "Unexpected failure while saving the session");
            Status = AppLog.UnexpectedMessage(failure);
        }
    }

    /// <summary>
    /// Changes to these two tables are watched in OnRowsChanged; Layouts is rebuilt from the plan
    /// by Apply.
    /// </summary>
    public ObservableCollection<PartRow> Parts { get; } = [];
    public ObservableCollection<StockRow> Stocks { get; } = [];
    public ObservableCollection<LayoutRow> Layouts { get; } = [];

    /// <summary>
    /// One option per enum value, built once; SelectedGoal maps between the option and Goal by
    /// value.
    /// </summary>
    public IReadOnlyList<GoalOption> Goals { get; } = Enum.GetValues<OptimizationGoal>()
        .Select(goal => new GoalOption(goal, UnitNames.Describe(goal))).ToList();

    public IReadOnlyList<UnitOption> Units { get; } = Enum.GetValues<LengthUnit>()
        .Select(unit => new UnitOption(unit, UnitNames.Abbreviation(unit))).ToList();

    public IReadOnlyList<EffortOption> Efforts { get; } = Enum.GetValues<OptimizationEffort>()
        .Select(effort => new EffortOption(effort, UnitNames.Describe(effort))).ToList();

    /// <summary>
    /// The getter looks the option up by value, so the selection follows Effort. A null from the
    /// view is ignored, so the setting is never cleared; the override re-announces this property
    /// when Effort changes.
    /// </summary>
    public EffortOption? SelectedEffort
    {
        get => Efforts.FirstOrDefault(option => option.Value == Effort);
        set
        {
            if (value is not null)
            {
                Effort = value.Value;
            }
        }
    }

    public GoalOption? SelectedGoal
    {
        get => Goals.FirstOrDefault(option => option.Value == Goal);
        set
        {
            if (value is not null)
            {
                Goal = value.Value;
            }
        }
    }

    public UnitOption? SelectedUnit
    {
        get => Units.FirstOrDefault(option => option.Value == Unit);
        set
        {
            if (value is not null)
            {
                Unit = value.Value;
            }
        }
    }

    /// <summary>
    /// Not re-announced when ProjectPath changes; callers raise it themselves after changing the
    /// path.
    /// </summary>
    public string Title => ProjectPath is null
        ? AppStrings.HelpHeading
        : $"Cut Planner — {Path.GetFileNameWithoutExtension(ProjectPath)}";

    /// <summary>Name-bar label: file name, or the app's own name when nothing is saved.</summary>
    public string ProjectCaption => ProjectPath is null ? AppStrings.AppSubtitle : Path.GetFileName(ProjectPath);

    /// <summary>
    /// Computed from the stack, so NotifyDeletionHistory has to raise it after every push, pop or
    /// clear.
    /// </summary>
    public bool CanUndoDelete => removedRows.Count > 0;

    /// <summary>True while the plan on screen no longer matches the inputs.</summary>
    public bool IsResultPending => planRevision != inputRevision;

    /// <summary>Exports write the plan on screen, so they stay disabled until it is ready.</summary>
    public bool CanExport => !IsResultPending && Plan.Layouts.Count > 0;

    /// <summary>The unit currently in use, for column headers and row holders; localised where one exists.</summary>
    public string DisplayUnitText => UnitNames.Abbreviation(Unit);

    /// <summary>One-line summary of the global settings, for the folded settings section.</summary>
    public string SettingsSummary =>
        string.Format(CultureInfo.CurrentCulture, AppStrings.SettingsSummary, Kerf, DisplayUnitText, MinUsableRemnant, DisplayUnitText);

    /// <summary>
    /// "0.##" keeps up to two decimals and drops trailing zeros, so 87.456 becomes "87.46 %" and 90
    /// becomes "90 %".
    /// </summary>
    public string UtilizationText => $"{Plan.Statistics.UtilizationPercent:0.##} %";

    /// <summary>
    /// Waste length in the display unit, followed by its share of the stock.
    /// </summary>
    public string WasteText =>
        $"{Format(Plan.Statistics.WasteLength)} ({Plan.Statistics.WastePercent:0.##} %)";

    public string RemnantText => Format(Plan.Statistics.UsableRemnantLength);

    public string StockCountText => Plan.Statistics.StockCount.ToString(CultureInfo.CurrentCulture);

    public string PatternCountText => Plan.Statistics.PatternCount.ToString(CultureInfo.CurrentCulture);

    public string CutCountText => Plan.Statistics.CutCount.ToString(CultureInfo.CurrentCulture);

    /// <summary>
    /// Total cost with up to two decimals and no currency sign.
    /// </summary>
    public string CostText => Plan.Statistics.TotalCost.ToString("0.##", CultureInfo.CurrentCulture);

    /// <summary>Explains the plan's kerf loss once there is a plan to show.</summary>
    public string KerfHint
    {
        get
        {
            // A layout of n parts needs n - 1 cuts between them, multiplied by how often the
            // layout repeats. Three parts repeated four times give 2 × 4 = 8 cuts, and with a kerf
            // of 3 that makes 24 of lost length. Math.Max keeps an empty layout from counting -1.
            var cutCount = Plan.Layouts.Sum(layout => Math.Max(layout.Parts.Count - 1, 0) * layout.Repetitions);
            var usedKerf = Kerf * cutCount;
            return cutCount == 0
                ? AppStrings.KerfNoCuts
                : string.Format(CultureInfo.CurrentCulture, AppStrings.KerfLoss, Kerf, cutCount, usedKerf, UnitNames.Abbreviation(Unit));
        }
    }

    /// <summary>
    /// Issues is empty when DescribeIssues found nothing.
    /// </summary>
    public bool HasIssues => Issues.Length > 0;

    [RelayCommand]
    public async Task Paste()
    {
        try
        {
            // AddPartsFromText deals with empty text itself; this catch covers failures while
            // reading the clipboard.
            AddPartsFromText(await shell.ReadClipboardTextAsync());
        }
        catch (Exception failure)
        {
            AppLog.Error(failure, "Could not read the clipboard");
            Status = AppLog.UnexpectedMessage(failure);
        }
    }

    [RelayCommand]
    public void AddPart()
    {
        // A new row is blank, and DescribeRowsLeftOutOfThePlan skips blank rows, so it raises no
        // issue until something is typed into it.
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

    [RelayCommand]
    public void DuplicatePartRow(PartRow? row)
    {
        if (row is null)
        {
            return;
        }

        // IndexOf guards against a row that is no longer in the table; the copy goes in directly
        // after the original.
        var index = Parts.IndexOf(row);
        if (index < 0)
        {
            return;
        }

        var copy = row.Copy();
        Parts.Insert(index + 1, copy);
        SelectedPart = copy;
    }

    [RelayCommand]
    public void DeletePart() => DeletePartRow(SelectedPart);

    [RelayCommand]
    public void DeletePartRow(PartRow? row)
    {
        if (row is null)
        {
            return;
        }

        var index = Parts.IndexOf(row);
        if (index < 0)
        {
            return;
        }

        // The position and the current unit are pushed before the row is removed, so undo can put
        // it back in the same place and convert its lengths if the unit has changed since.
        removedRows.Push(new PartRemoval(row, index, Unit));
        Parts.RemoveAt(index);
        NotifyDeletionHistory();
        Status = AppStrings.PartDeleted;
    }

    [RelayCommand]
    public void DuplicateStock() => DuplicateStockRow(SelectedStock);

    [RelayCommand]
    public void DuplicateStockRow(StockRow? row)
    {
        if (row is null)
        {
            return;
        }

        // Same steps as DuplicatePartRow, applied to the stock table.
        var index = Stocks.IndexOf(row);
        if (index < 0)
        {
            return;
        }

        var copy = row.Copy();
        Stocks.Insert(index + 1, copy);
        SelectedStock = copy;
    }

    [RelayCommand]
    public void DeleteStock() => DeleteStockRow(SelectedStock);

    [RelayCommand]
    public void DeleteStockRow(StockRow? row)
    {
        if (row is null)
        {
            return;
        }

        var index = Stocks.IndexOf(row);
        if (index < 0)
        {
            return;
        }

        // Same record as for parts: position and unit at the time of deletion.
        removedRows.Push(new StockRemoval(row, index, Unit));
        Stocks.RemoveAt(index);
        NotifyDeletionHistory();
        Status = AppStrings.StockDeleted;
    }

    [RelayCommand(CanExecute = nameof(CanUndoDelete))]
    public void UndoDelete()
    {
        // Returns quietly when there is nothing to undo, even if called directly rather than
        // through the command.
        if (!removedRows.TryPop(out var removal))
        {
            return;
        }

        // Reinserting the row raises CollectionChanged, which hooks the row again and schedules a
        // recalculation.
        removal.Restore(this);
        NotifyDeletionHistory();
        Status = AppStrings.RowRestored;
    }

    [RelayCommand]
    public async Task ClearProjectData()
    {
        // && binds tighter than ||, so the question is asked only when at least one table has
        // rows. Clearing empty tables needs no confirmation.
        var confirmed = Parts.Count == 0 && Stocks.Count == 0
            || await shell.ConfirmAsync(AppStrings.ClearData, AppStrings.ClearDataQuestion);
        if (confirmed)
        {
            ClearAll();
        }
    }

    private void NotifyDeletionHistory()
    {
        // Both the property and the command's CanExecute derive from the stack, and neither
        // updates itself.
        OnPropertyChanged(nameof(CanUndoDelete));
        UndoDeleteCommand.NotifyCanExecuteChanged();
    }

    private void ClearDeletionHistory()
    {
        removedRows.Clear();
        NotifyDeletionHistory();
    }

    [RelayCommand]
    public void ClearAll()
    {
        // Deletion history goes first so earlier deletions cannot be reinserted into the emptied
        // tables. The Clear calls go through OnRowsChanged, so clearing counts as an edit and
        // triggers a recalculation.
        ClearDeletionHistory();
        Parts.Clear();
        Stocks.Clear();
        IsSampleProject = false;
        Status = AppStrings.Cleared;
    }

    [RelayCommand]
    public async Task NewProject()
    {
        // Settings and the unit are kept; only the tables, materials and file state are reset.
        if (!await ConfirmDiscardAsync())
        {
            return;
        }

        ClearAll();
        materials = [];
        ProjectPath = null;
        IsSampleProject = false;
        // Reset after ClearAll, whose row changes have just marked the project as edited.
        HasUnsavedChanges = false;
        Status = AppStrings.NewProject;
        OnPropertyChanged(nameof(Title));
    }

    /// <summary>True unless there is work to lose and the user chooses to lose it.</summary>
    private async Task<bool> ConfirmDiscardAsync() =>
        !HasUnsavedChanges || await shell.ConfirmAsync(AppStrings.UnsavedTitle, AppStrings.UnsavedQuestion);

    [RelayCommand]
    public void LoadSample()
    {
        // loading is raised before the tables change, so clearing and filling them do not count as
        // edits.
        ClearDeletionHistory();
        loading = true;
        Parts.Clear();
        Stocks.Clear();

        // Length texts are parsed in whatever Unit is current, like typed text.
        Parts.Add(new PartRow { LengthText = "2400", Quantity = 3, Label = AppStrings.SampleBeam });
        Parts.Add(new PartRow { LengthText = "1200", Quantity = 4, Label = AppStrings.SamplePost });
        Parts.Add(new PartRow { LengthText = "850", Quantity = 12, Label = AppStrings.SampleLintel });
        Stocks.Add(new StockRow { LengthText = "6000", Price = 1250 });
        Stocks.Add(new StockRow { LengthText = "2830", Quantity = 1, IsRemnant = true });

        // Every added row has already scheduled a recalculation, so the sample plan follows once
        // the debounce fires.
        loading = false;
        ProjectPath = null;
        IsSampleProject = true;
        HasUnsavedChanges = false;
        Status = AppStrings.SampleLoaded;
        OnPropertyChanged(nameof(Title));
    }

    [RelayCommand]
    public async Task OpenProject()
    {
        // Confirms before the file dialog, so cancelling either one leaves the current project
        // untouched.
        if (!await ConfirmDiscardAsync())
        {
            return;
        }

        var path = await shell.PickFileToOpenAsync(AppStrings.ShortcutOpen, ProjectFilters);
        if (path is null)
        {
            return;
        }

        try
        {
            // If reading fails, Load is never reached, so the tables and ProjectPath keep their
            // previous contents.
            Load(await ProjectFile.LoadAsync(path));
            ProjectPath = path;
            // Load does not touch this flag, and the freshly opened file has nothing unsaved.
            HasUnsavedChanges = false;
            Status = string.Format(CultureInfo.CurrentCulture, AppStrings.Opened, Path.GetFileName(path));
            AppLog.Information("Opened project {Path}", path);
            OnPropertyChanged(nameof(Title));
        }
        catch (Exception failure) when (failure is ProjectFormatException or IOException)
        {
            AppLog.Warning(failure, "Could not open project {Path}", path);
            Status = string.Format(CultureInfo.CurrentCulture, AppStrings.OpenFailed, failure.Message);
        }
        catch (Exception failure)
        {
            AppLog.Error(failure, "Unexpected failure while opening project {Path}", path);
            Status = AppLog.UnexpectedMessage(failure);
        }
    }

    [RelayCommand]
    public async Task SaveProject()
    {
        // A known path is saved without asking. Otherwise a dialog asks, and cancelling it (null)
        // saves nothing.
        var target = ProjectPath
            ?? await shell.PickFileToSaveAsync(AppStrings.ShortcutSave, AppStrings.DefaultProjectFileName, ProjectFilters);
        if (target is not null)
        {
            await SaveTo(target);
        }
    }

    [RelayCommand]
    public async Task SaveProjectAs()
    {
        // Always asks; SaveTo switches ProjectPath to the new file only if the write succeeds.
        var target = await shell.PickFileToSaveAsync(AppStrings.SaveProjectAsTitle, AppStrings.DefaultProjectFileName, ProjectFilters);
        if (target is not null)
        {
            await SaveTo(target);
        }
    }

    [RelayCommand]
    public async Task ImportTable()
    {
        var path = await shell.PickFileToOpenAsync(AppStrings.ImportTable, TableFilters);
        if (path is null)
        {
            return;
        }

        IReadOnlyList<TableSheet> sheets;
        try
        {
            // Format and access problems get a specific message; anything else is logged as an
            // error. Either way the import stops.
            sheets = TableReader.Read(path);
        }
        catch (Exception failure) when (failure is IOException or InvalidOperationException)
        {
            AppLog.Warning(failure, "Could not read table {Path}", path);
            Status = string.Format(CultureInfo.CurrentCulture, AppStrings.ReadFailed, failure.Message);
            return;
        }
        catch (Exception failure)
        {
            AppLog.Error(failure, "Unexpected failure while reading table {Path}", path);
            Status = AppLog.UnexpectedMessage(failure);
            return;
        }

        if (sheets.Count == 0)
        {
            Status = AppStrings.FileHasNoData;
            return;
        }

        // Column mapping needs a person: guessing would throw rows in silently.
        var confirmed = await shell.ShowImportWizardAsync(Path.GetFileName(path), sheets, Unit);
        if (confirmed is null)
        {
            return;
        }

        // Imported rows are appended to the existing tables rather than replacing them, and each
        // addition schedules a recalculation.
        var result = TableImporter.Apply(confirmed.Sheet, confirmed.Mapping);
        foreach (var part in result.Parts)
        {
            Parts.Add(PartRow.From(part, Unit));
        }

        foreach (var item in result.Stock)
        {
            Stocks.Add(StockRow.From(item, Unit));
        }

        // Only the number of issues is reported, not the issues themselves.
        Status = result.Issues.Count == 0
            ? string.Format(CultureInfo.CurrentCulture, AppStrings.ImportedRows, result.RowCount)
            : string.Format(CultureInfo.CurrentCulture, AppStrings.ImportedRowsWithIssues, result.RowCount, result.Issues.Count);
    }

    /// <summary>
    /// Each export supplies a title, a default name, a filter and a synchronous writer; Export does
    /// the checks and runs the writer on the thread pool.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExport))]
    public Task ExportPdf() => Export(
        AppStrings.ExportToPdf,
        AppStrings.DefaultPdfFileName,
        [new("PDF", "*.pdf")],
        (plan, task, path) => PdfExporter.Save(plan, task, path, ProjectName));

    [RelayCommand(CanExecute = nameof(CanExport))]
    public Task ExportExcel() => Export(
        AppStrings.ExportToExcel,
        AppStrings.DefaultExcelFileName,
        [new("Excel", "*.xlsx")],
        (plan, task, path) => ExcelExporter.Save(plan, task, path));

    /// <summary>
    /// The writer is synchronous, so the asynchronous CSV writer is waited on inside Export's
    /// worker thread.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExport))]
    public Task ExportCsv() => Export(
        AppStrings.ExportCutList,
        AppStrings.DefaultCsvFileName,
        [new("CSV", "*.csv")],
        (plan, task, path) => CsvExporter.SaveCutListAsync(plan, task, path, new CsvOptions { Unit = Unit }).GetAwaiter().GetResult());

    [RelayCommand(CanExecute = nameof(CanExport))]
    public async Task CopyCutList()
    {
        // Repeats the CanExport condition so each case gets its own status message.
        if (IsResultPending)
        {
            Status = AppStrings.WaitForPlan;
            return;
        }

        if (Plan.Layouts.Count == 0)
        {
            Status = AppStrings.NothingToCopy;
            return;
        }

        try
        {
            // Tab separated, so pasting into a spreadsheet lands the cells in the right columns.
            var tsv = CsvExporter.BuildCutList(Plan, BuildTask(), new CsvOptions { Delimiter = '\t', Unit = Unit });
            await shell.WriteClipboardTextAsync(tsv);
            Status = AppStrings.CutListCopied;
        }
        catch (Exception failure)
        {
            AppLog.Error(failure, "Could not write the cut list to the clipboard");
            Status = AppLog.UnexpectedMessage(failure);
        }
    }

    /// <summary>Parses pasted text (TSV/CSV or one per line) into the parts list. Returns rows added.</summary>
    public int AddPartsFromText(string text)
    {
        // Null, empty or whitespace-only text adds nothing and returns 0.
        if (string.IsNullOrWhiteSpace(text))
        {
            Status = AppStrings.ClipboardEmpty;
            return 0;
        }

        // Lengths without a unit are read in the current display unit.
        var lines = PartTextParser.Parse(text, Unit);
        var added = 0;
        // Each Add restarts the debounce timer, so a long paste ends in a single calculation.
        foreach (var line in lines.Where(l => l.IsValid))
        {
            Parts.Add(PartRow.From(line.Part!, Unit));
            added++;
        }

        // Parsed lines that were not valid. For five lines of which two are invalid, added is 3,
        // skipped is 2, and the status uses the with-issues text.
        var skipped = lines.Count - added;
        Status = skipped == 0
            ? string.Format(CultureInfo.CurrentCulture, AppStrings.PastedRows, added)
            : string.Format(CultureInfo.CurrentCulture, AppStrings.PastedRowsWithIssues, added, skipped);
        return added;
    }

    /// <summary>
    /// Converts the numbers on screen into domain lengths. Rows whose ToPart or ToStock returns
    /// null, whether blank or invalid, are dropped by OfType, and DescribeRowsLeftOutOfThePlan
    /// reports the invalid ones.
    /// </summary>
    public CuttingTask BuildTask() => new()
    {
        Settings = new CuttingSettings
        {
            Kerf = DomainLength.FromUnit(Kerf, Unit),
            TrimStart = DomainLength.FromUnit(TrimStart, Unit),
            TrimEnd = DomainLength.FromUnit(TrimEnd, Unit),
            MinUsableRemnant = DomainLength.FromUnit(MinUsableRemnant, Unit),
            Goal = Goal,
            Effort = Effort,
            DisplayUnit = Unit,
        },
        Materials = materials,
        Parts = Parts.Select(row => row.ToPart(Unit)).OfType<Part>().ToList(),
        Stock = Stocks.Select(row => row.ToStock(Unit)).OfType<StockItem>().ToList(),
    };

    /// <summary>
    /// Value properties that change what the calculation computes. Anything toggled by the interface
    /// alone — which group a row sits in, whether a section is folded — stays out of this list: it is
    /// only consulted to respond to someone having <em>edited</em> something.
    /// </summary>
    public static bool AffectsCalculation(string? propertyName) => propertyName is
        nameof(Kerf) or nameof(Goal) or nameof(Unit) or nameof(TrimStart) or nameof(TrimEnd)
        or nameof(MinUsableRemnant) or nameof(Effort);

    /// <summary>
    /// Load sets Unit first and then assigns values already in the new unit, so converting while
    /// loading would apply the change twice.
    /// </summary>
    partial void OnUnitChanged(LengthUnit oldValue, LengthUnit newValue)
    {
        if (loading || oldValue == newValue)
        {
            return;
        }

        RewriteDisplayedLengths(oldValue, newValue);
    }

    /// <summary>
    /// Re-expresses every length the user typed in the new unit, instead of keeping the number and
    /// merely relabelling it. Switching a project between millimetres and inches is not a
    /// relabelling — 100 mm is a different length from 100 in. Rounding to micrometres stops an
    /// inch-to-millimetre round trip leaving behind a measurement no tape could ever show.
    /// </summary>
    private void RewriteDisplayedLengths(LengthUnit from, LengthUnit to)
    {
        // Each assignment counts as an edit and restarts the debounce, so the whole conversion
        // ends in one recalculation.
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
        // Example with 25.4 mm per inch: 3 mm becomes 0.1181102… in. Converting that back gives
        // 2.9999… mm, which rounding to three decimals returns to 3.000. The rounding is done in
        // millimetres, before converting to the target unit.
        var inSource = DomainLength.FromUnit(value, from);
        inSource = DomainLength.FromMillimetres(Math.Round(inSource.Millimetres, MicrometreDecimals));
        return inSource.To(to);
    }

    /// <summary>Nudge amounts sized to the unit on screen, rounded to one significant digit.</summary>
    public decimal KerfStep => StepIn(Unit, KerfStepMillimetres);

    public decimal TrimStep => StepIn(Unit, TrimStepMillimetres);

    public decimal RemnantStep => StepIn(Unit, RemnantStepMillimetres);

    /// <summary>
    /// The step is rounded to one significant digit in the unit on screen. For 0.5 mm in
    /// millimetres, log10 is -0.30, the magnitude is 0.1 and the step stays 0.5. In inches it is
    /// 0.019685, the magnitude is 0.01, and it rounds to 0.02. 50 mm in inches is 1.9685 and rounds
    /// to 2.
    /// </summary>
    private static decimal StepIn(LengthUnit unit, decimal millimetres)
    {
        var inUnit = DomainLength.FromMillimetres(millimetres).To(unit);
        var magnitude = (decimal)Math.Pow(10, Math.Floor(Math.Log10((double)inUnit)));
        return Math.Round(inUnit / magnitude) * magnitude;
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        // Every generated setter ends up here. The base call first notifies listeners of the
        // property itself. The derived names raised below match neither the switch nor
        // AffectsCalculation, so the recursion stops after one level.
        base.OnPropertyChanged(e);
        switch (e.PropertyName)
        {
            case nameof(Goal):
                OnPropertyChanged(nameof(SelectedGoal));
                break;
            case nameof(Unit):
                OnPropertyChanged(nameof(SelectedUnit));
                OnPropertyChanged(nameof(DisplayUnitText));
                OnPropertyChanged(nameof(KerfStep));
                OnPropertyChanged(nameof(TrimStep));
                OnPropertyChanged(nameof(RemnantStep));
                break;
            case nameof(Effort):
                OnPropertyChanged(nameof(SelectedEffort));
                break;
            case nameof(ProjectPath):
                OnPropertyChanged(nameof(ProjectCaption));
                break;
        }

        // Only settings that change the result count as edits, refresh the summary and schedule a
        // recalculation. The cases above merely re-announce derived text.
        if (AffectsCalculation(e.PropertyName))
        {
            MarkTouched();
            OnPropertyChanged(nameof(SettingsSummary));
            ScheduleRecalculate();
        }
    }

    /// <summary>
    /// Passed to the PDF exporter; null while the project has no file.
    /// </summary>
    private string? ProjectName => ProjectPath is null ? null : Path.GetFileNameWithoutExtension(ProjectPath);

    private async Task SaveTo(string path)
    {
        try
        {
            // The project name stored in the file is taken from the chosen file name.
            await ProjectFile.SaveAsync(BuildTask(), path, Path.GetFileNameWithoutExtension(path));
            // Updated only after a successful write, so a failed Save As keeps the previous path.
            ProjectPath = path;
            HasUnsavedChanges = false;
            Status = string.Format(CultureInfo.CurrentCulture, AppStrings.Saved, Path.GetFileName(path));
            AppLog.Information("Saved project {Path}", path);
            OnPropertyChanged(nameof(Title));
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            AppLog.Warning(failure, "Could not save project {Path}", path);
            Status = string.Format(CultureInfo.CurrentCulture, AppStrings.SaveFailed, failure.Message);
        }
        catch (Exception failure)
        {
            AppLog.Error(failure, "Unexpected failure while saving project {Path}", path);
            Status = AppLog.UnexpectedMessage(failure);
        }
    }

    private async Task Export(string title, string suggestedName, IReadOnlyList<FileFilter> filters, Action<CuttingPlan, CuttingTask, string> write)
    {
        // An edit made while the previous plan was still on screen would otherwise be written out
        // under the new settings. The calculation re-runs on every edit, so asking the user to wait
        // a moment is all it takes to keep the file and the settings in agreement.
        if (IsResultPending)
        {
            Status = AppStrings.WaitForPlan;
            return;
        }

        if (Plan.Layouts.Count == 0)
        {
            Status = AppStrings.NothingToExport;
            return;
        }

        // The dialog is awaited, so edits and calculations can complete while it is open.
        var path = await shell.PickFileToSaveAsync(title, suggestedName, filters);
        if (path is null)
        {
            return;
        }

        // Checked again because an edit made while the dialog was open makes the plan stale.
        if (IsResultPending)
        {
            Status = AppStrings.InputChangedWait;
            return;
        }

        // Captured before the background task so that a later recalculation cannot change what is
        // written: the export uses exactly the plan and settings that were on screen when it began.
        var plan = Plan;
        var task = BuildTask();

        try
        {
            // The writer runs off the UI thread, and its exceptions surface at this await to be
            // caught below.
            await Task.Run(() => write(plan, task, path));
            Status = string.Format(CultureInfo.CurrentCulture, AppStrings.Exported, Path.GetFileName(path));
            AppLog.Information("Exported {Path}", path);
            // Reached only after the file was written without an exception.
            shell.RevealFile(path);
        }
        catch (Exception failure) when (failure is IOException or InvalidOperationException or UnauthorizedAccessException)
        {
            AppLog.Warning(failure, "Could not export {Path}", path);
            Status = string.Format(CultureInfo.CurrentCulture, AppStrings.ExportFailed, failure.Message);
        }
        catch (Exception failure)
        {
            AppLog.Error(failure, "Unexpected failure while exporting {Path}", path);
            Status = AppLog.UnexpectedMessage(failure);
        }
    }

    private void Load(CuttingTask task)
    {
        // Deletions belong to the previous project and are dropped.
        ClearDeletionHistory();
        loading = true;
        Parts.Clear();
        Stocks.Clear();
        materials = task.Materials;
        // Unit is set before the lengths so that To(Unit) gives them in the loaded unit; the
        // loading flag stops OnUnitChanged from converting them.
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

        foreach (var stock in task.Stock)
        {
            Stocks.Add(StockRow.From(stock, Unit));
        }

        // Every added row has already scheduled a recalculation, so the loaded project gets a plan
        // once the debounce fires.
        loading = false;
        IsSampleProject = false;
    }

    /// <summary>Rows added or removed are unsaved just as much as typed values, so both ways count.</summary>
    private void OnRowsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Removed rows are unhooked and added rows hooked. For a move, both lists hold the item,
        // and unhooking before hooking leaves exactly one subscription. Events without item lists
        // fall back to an empty sequence.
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
        // Every row property counts, whichever it is.
        MarkTouched();
        ScheduleRecalculate();
    }

    private void MarkTouched()
    {
        // Loading and the initial sample do not count as edits to save.
        if (!loading)
        {
            // Leaves the sample state on the first real edit.
            IsSampleProject = false;
            HasUnsavedChanges = true;
        }
    }

    private void ScheduleRecalculate()
    {
        // Bumped before the timers restart, so IsResultPending turns true and exports disable at
        // once. Edits at 0, 200 and 400 ms start a calculation at 700 ms and save the session at
        // 2.4 s.
        inputRevision++;
        NotifyPlanAvailability();
        debounce.Stop();
        debounce.Start();
        autosave.Stop();
        autosave.Start();
    }

    public async Task RecalculateAsync()
    {
        // Captured at the start; if an edit lands during the run, the counter moves on and the
        // result is thrown away, because that edit has already scheduled a newer run.
        var revision = inputRevision;
        var previous = calculation;
        // The new source is installed before the old one is cancelled, so the older run's finally
        // block sees it is no longer current and leaves IsCalculating and calculation alone.
        var current = new CancellationTokenSource();
        calculation = current;
        if (previous is not null)
        {
            // The older run's awaits then end in OperationCanceledException. Its source is
            // disposed here only, because its own finally block skips disposal once it is no
            // longer current.
            await previous.CancelAsync();
            previous.Dispose();
        }

        // Built on the UI thread from the tables, before any work moves to the thread pool.
        var task = BuildTask();
        try
        {
            var work = Task.Run(() => optimizer.Run(task, current.Token), current.Token);

            // Start the indicator only when the work is slow to appear: a result that lands within a
            // moment replaces the plan directly rather than reading as a flicker.
            var finished = await Task.WhenAny(work, Task.Delay(BusyIndicatorDelay, current.Token));
            if (finished != work)
            {
                IsCalculating = true;
            }

            var run = await work;
            // Both checks are needed, since the optimizer may return a result despite
            // cancellation, and an edit can arrive without any cancellation yet.
            if (!current.IsCancellationRequested && revision == inputRevision)
            {
                Apply(run, task, revision);
            }
        }
        catch (OperationCanceledException)
        {
            // A newer calculation replaced this one.
        }
        catch (Exception failure)
        {
            AppLog.Error(failure, "Calculation failed");
            Status = AppLog.UnexpectedMessage(failure);
        }
        finally
        {
            // Only the run that still owns calculation clears the indicator and disposes its
            // source.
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
        // Layout rows are numbered from 0 in plan order, because number++ passes the value before
        // incrementing.
        Plan = run.Plan;
        CalculationHint = Describe(run);

        Layouts.Clear();
        var number = 0;
        foreach (var layout in Plan.Layouts)
        {
            Layouts.Add(LayoutRow.Create(layout, task, Unit, number++));
        }

        Issues = DescribeIssues(task);

        // revision equals inputRevision here, since RecalculateAsync checked it, so
        // IsResultPending turns false.
        planRevision = revision;
        NotifyPlanAvailability();

        // These texts are computed from Plan and not announced by anything else.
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

    /// <summary>
    /// CanExport and the four commands' CanExecute all depend on the two revision counters and must
    /// be raised by hand.
    /// </summary>
    private void NotifyPlanAvailability()
    {
        OnPropertyChanged(nameof(IsResultPending));
        OnPropertyChanged(nameof(CanExport));
        ExportPdfCommand.NotifyCanExecuteChanged();
        ExportExcelCommand.NotifyCanExecuteChanged();
        ExportCsvCommand.NotifyCanExecuteChanged();
        CopyCutListCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Checked in order: a proven optimum first, then several attempts, with a suffix saying
    /// whether one improved the plan, and otherwise a single timing in milliseconds.
    /// </summary>
    private static string Describe(OptimizationRun run) => run switch
    {
        _ when run.ProvenOptimal => string.Format(CultureInfo.CurrentCulture, AppStrings.OptimumProven, run.Elapsed.TotalSeconds),
        _ when run.Attempts > 1 => string.Format(CultureInfo.CurrentCulture, AppStrings.VariantsTried, run.Attempts, run.Elapsed.TotalSeconds)
            + (run.Improved ? AppStrings.ImprovedSuffix : AppStrings.NoBetterSuffix),
        _ => string.Format(CultureInfo.CurrentCulture, AppStrings.CalculatedIn, run.Elapsed.TotalMilliseconds),
    };

    /// <summary>
    /// Uses the task the plan was built from for the counts, and the current tables for invalid
    /// rows.
    /// </summary>
    private string DescribeIssues(CuttingTask task)
    {
        var messages = new List<string>();
        if (task.Parts.Count == 0)
        {
            messages.Add(AppStrings.NoParts);
        }

        if (task.Stock.Count == 0)
        {
            messages.Add(AppStrings.NoStock);
        }

        // A zero kerf is only worth reporting when there are parts to cut.
        if (Kerf <= 0 && task.Parts.Count > 0)
        {
            messages.Add(AppStrings.KerfZero);
        }

        DescribeRowsLeftOutOfThePlan(messages);

        foreach (var missing in Plan.Unplaced)
        {
            // Any reason other than the two named is reported as having no stock of the part's
            // material.
            var reason = missing.Reason switch
            {
                UnplacedReason.LongerThanStock => AppStrings.ReasonTooLong,
                UnplacedReason.OutOfStock => AppStrings.ReasonOutOfStock,
                _ => AppStrings.ReasonNoStockForMaterial,
            };
            messages.Add(string.Format(CultureInfo.CurrentCulture, AppStrings.NotPlaced, Format(missing.Part.Length), missing.Quantity, reason));
        }

        return string.Join(Environment.NewLine, messages);
    }

    /// <summary>
    /// Names rows the plan never saw because their values could not be used. Blank rows are
    /// skipped silently.
    /// </summary>
    private void DescribeRowsLeftOutOfThePlan(List<string> messages)
    {
        // Rows are numbered from 1 in the message, so the first row reads as row 1.
        for (var index = 0; index < Parts.Count; index++)
        {
            var row = Parts[index];

            if (row.IsBlank || row.ToPart(Unit) is not null)
            {
                continue;
            }

            messages.Add(string.Format(
                CultureInfo.CurrentCulture,
                AppStrings.PartRowSkipped,
                index + 1,
                DescribeInvalid(row.LengthText, row.Quantity)));
        }

        for (var index = 0; index < Stocks.Count; index++)
        {
            var row = Stocks[index];
            if (row.IsBlank || row.ToStock(Unit) is not null)
            {
                continue;
            }

            messages.Add(string.Format(
                CultureInfo.CurrentCulture,
                AppStrings.StockRowSkipped,
                index + 1,
                DescribeInvalid(row.LengthText, null)));
        }
    }

    /// <summary>
    /// Says <em>why</em> a row is unusable rather than merely that it is: "abc" is not the same
    /// problem as "0".
    /// </summary>
    private string DescribeInvalid(string lengthText, int? quantity)
    {
        // "abc" gives LengthNotRecognised, a blank text gives LengthNotSet, "0" gives
        // LengthMustBePositive, and "500" with a rejected quantity gives QuantityMustBePositive.
        if (!LengthParser.TryParse(lengthText, Unit, out var parsed))
        {
            return string.IsNullOrWhiteSpace(lengthText)
                ? AppStrings.LengthNotSet
                : string.Format(CultureInfo.CurrentCulture, AppStrings.LengthNotRecognised, lengthText.Trim());
        }

        // A usable length leaves the quantity as the reason the row was rejected.
        if (parsed.IsPositive)
        {
            return string.Format(CultureInfo.CurrentCulture, AppStrings.QuantityMustBePositive, quantity);
        }

        return AppStrings.LengthMustBePositive;
    }

    /// <summary>
    /// The length in the display unit followed by the unit's abbreviation.
    /// </summary>
    private string Format(DomainLength length) => length.ToString(Unit) + " " + UnitNames.Abbreviation(Unit);

    // Removal records keep the row together with the unit it was deleted in, so a row restored
    // after changing the display unit is converted to the unit in use when restoring.
    private abstract record RowRemoval
    {
        /// <summary>
        /// Each subclass puts its row back into the matching table of the given view model.
        /// </summary>
        public abstract void Restore(MainWindowViewModel model);
    }

    private sealed record PartRemoval(PartRow Row, int Index, LengthUnit Unit) : RowRemoval
    {
        public override void Restore(MainWindowViewModel model)
        {
            // Converts from the unit the row was deleted in to the one in use now.
            Row.ConvertLength(Unit, model.Unit);
            // The table may have shrunk since the deletion: a row deleted at index 5 from a table
            // that now has 3 rows goes in at index 3, the end.
            model.Parts.Insert(Math.Min(Index, model.Parts.Count), Row);
            model.SelectedPart = Row;
        }
    }

    private sealed record StockRemoval(StockRow Row, int Index, LengthUnit Unit) : RowRemoval
    {
        public override void Restore(MainWindowViewModel model)
        {
            // Same steps as PartRemoval, for the stock table.
            Row.ConvertLength(Unit, model.Unit);
            model.Stocks.Insert(Math.Min(Index, model.Stocks.Count), Row);
            model.SelectedStock = Row;
        }
    }
}
