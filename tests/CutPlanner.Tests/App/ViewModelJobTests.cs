/*
 * Drives the main window's view model directly, with the test shell answering its dialogs and a
 * session store in a fresh temporary folder. Each test starts from the model as Initialize leaves
 * it: going by the assertions, the sample with three parts and two stock rows. Each test waits for
 * the background plan to settle before reading it.
 */
using Avalonia.Headless.XUnit;
using CutPlanner.App.Services;
using CutPlanner.App.ViewModels;
using CutPlanner.Domain;
using CutPlanner.IO.Projects;
using CutPlanner.Tests.IO;
using AppStrings = CutPlanner.App.Resources.Strings;

namespace CutPlanner.Tests.App;

/// <summary>The jobs of the main window's model, with the dialogs and the clipboard answered by the test.</summary>
public class ViewModelJobTests : IDisposable
{
    private readonly TempFolder folder = new();
    private readonly FakeShell shell = new();
    private readonly MainWindowViewModel model;

    public ViewModelJobTests()
    {
        // xUnit creates a new instance for each test, so no two tests share this model or its
        // folder.
        model = new MainWindowViewModel(shell, new SessionStore(folder.Path));
        model.Initialize();
    }

    public void Dispose() => folder.Dispose();

    private Task Planned() => TestApplication.Planned(model);

    [AvaloniaFact]
    public async Task EditingRowsRecalculatesNamesUnusableRowsAndUndoesDeletes()
    {
        await Planned();
        var stockBefore = model.Plan.Statistics.StockCount;

        // Duplicating row 0 inserts the copy right after it and selects it, and the extra parts
        // need more stock than before.
        model.DuplicatePartRowCommand.Execute(model.Parts[0]);
        Assert.Equal(4, model.Parts.Count);
        Assert.Same(model.Parts[1], model.SelectedPart);
        await Planned();
        Assert.True(model.Plan.Statistics.StockCount > stockBefore);

        var removed = model.Parts[2];
        model.DeletePartRowCommand.Execute(removed);
        Assert.Equal(3, model.Parts.Count);
        Assert.True(model.CanUndoDelete);
        // Undo puts back the same row object at its old index. After one undo there is nothing
        // left to undo.
        model.UndoDelete();
        Assert.Same(removed, model.Parts[2]);
        Assert.False(model.CanUndoDelete);

        model.AddStock();
        model.AddPart();
        // The parts table now has five rows (three sample, one duplicate, one added), so the bad
        // length is reported as row 5. The stock row added above must not produce an issue.
        model.Parts[^1].LengthText = "abc";
        model.Parts[0].Quantity = 0;
        await Planned();
        Assert.Contains("Деталь в строке 5 не участвует в расчёте: длина «abc» не распознана.", model.Issues);
        Assert.Contains("количество 0 должно быть больше нуля", model.Issues);
        Assert.DoesNotContain("Заготовка в строке", model.Issues);
        Assert.True(model.HasUnsavedChanges);
        Assert.False(model.IsSampleProject);
    }

    [AvaloniaFact]
    public async Task PastedTextBecomesPartsAndBadLinesAreCounted()
    {
        // Four lines: three parse and the plain-text line counts as unrecognized. The last line is
        // in metres with a decimal comma, so it becomes 2500. New parts go after the three sample
        // rows, at indexes 3 to 5.
        shell.Clipboard = "1200x4\n300 мм — полка\nпросто текст\n2,5 м x 10";

        await model.PasteCommand.ExecuteAsync(null);

        Assert.Equal(6, model.Parts.Count);
        Assert.Equal(("1200", 4, (string?)null), (model.Parts[3].LengthText, model.Parts[3].Quantity, model.Parts[3].Label));
        Assert.Equal(("300", 1, "полка"), (model.Parts[4].LengthText, model.Parts[4].Quantity, model.Parts[4].Label));
        Assert.Equal("2500", model.Parts[5].LengthText);
        Assert.Equal("Вставлено строк: 3, не распознано: 1", model.Status);

        shell.Clipboard = null;
        // A null clipboard sets the empty-clipboard status.
        await model.PasteCommand.ExecuteAsync(null);
        Assert.Equal(AppStrings.ClipboardEmpty, model.Status);
    }

    [AvaloniaFact]
    public async Task ImportedTableGoesThroughTheWizardIntoTheGrids()
    {
        var path = folder.File("остатки.csv");
        // A header, one good row and one row whose length does not parse. The remnants target
        // sends the good row to the stock table as a remnant, making three stock rows.
        await File.WriteAllTextAsync(path, "Длина;Кол-во;Наименование\n1500;2;обрезок\nкусок;1;брак\n");
        shell.OpenPaths.Enqueue(path);
        shell.Wizard = wizard => wizard.SelectedTarget = wizard.Targets.Single(target => target.Value == CutPlanner.IO.Import.ImportTarget.Remnants);

        await model.ImportTableCommand.ExecuteAsync(null);

        var row = model.Stocks[^1];
        Assert.Equal(3, model.Stocks.Count);
        Assert.Equal(("1500", 2, true), (row.LengthText, row.Quantity, row.IsRemnant));
        Assert.Equal("Импортировано строк: 1, не распознано: 1", model.Status);

        // A missing file ends in a read-failure status, not an exception.
        shell.OpenPaths.Enqueue(folder.File("нет такого.xlsx"));
        await model.ImportTableCommand.ExecuteAsync(null);
        Assert.StartsWith("Не удалось прочитать файл:", model.Status);
    }

    [AvaloniaFact]
    public async Task SwitchingUnitsConvertsEveryLengthAndBack()
    {
        // A single pass plans the same task the same way, so the two plans can be compared.
        model.SelectedEffort = model.Efforts.Single(effort => effort.Value == OptimizationEffort.Fast);
        await Planned();
        var waste = model.Plan.Statistics.WasteLength;

        model.SelectedUnit = model.Units.Single(unit => unit.Value == LengthUnit.Inch);

        // 2400 mm in inches is 2400 / 25.4 = 94.48818…, shown with six decimals. The 3 mm kerf
        // becomes the decimal 3 / 25.4.
        Assert.Equal("94.488189", model.Parts[0].LengthText);
        Assert.Equal(3m / 25.4m, model.Kerf);
        Assert.Equal(0.02m, model.KerfStep);
        Assert.Contains("\"", model.SettingsSummary);
        await Planned();
        // The same waste in both units shows that the plan does not depend on the display unit.
        Assert.Equal(waste, model.Plan.Statistics.WasteLength);

        model.SelectedUnit = model.Units.Single(unit => unit.Value == LengthUnit.Millimetre);

        // The round trip must give back every value exactly: 2400, 3, 10 and 6000.
        Assert.Equal("2400", model.Parts[0].LengthText);
        Assert.Equal(3m, model.Kerf);
        Assert.Equal(10m, model.TrimStart);
        Assert.Equal("6000", model.Stocks[0].LengthText);
    }

    [AvaloniaFact]
    public async Task GoalAndEffortChooseTheSearchAndTheHintSaysWhatItFound()
    {
        // With one stock row left, the thorough search proves a minimum of four stocks. The fast
        // effort reports its time instead.
        model.DeleteStockRow(model.Stocks[1]);
        model.SelectedGoal = model.Goals.Single(goal => goal.Value == OptimizationGoal.MinimizeStockCount);
        model.SelectedEffort = model.Efforts.Single(effort => effort.Value == OptimizationEffort.Thorough);

        await Planned();
        Assert.StartsWith("Оптимум доказан", model.CalculationHint);
        Assert.Equal(4, model.Plan.Statistics.StockCount);

        model.SelectedEffort = model.Efforts.Single(effort => effort.Value == OptimizationEffort.Fast);
        await Planned();
        Assert.StartsWith("Расчёт за", model.CalculationHint);
        Assert.Equal(6, model.Goals.Count);
        Assert.Equal(4, model.Efforts.Count);
    }

    [AvaloniaFact]
    public async Task ProjectsAreSavedOpenedAndADamagedFileIsReported()
    {
        var path = folder.File("навес.cutplan");
        shell.SavePaths.Enqueue(path);
        await model.SaveProjectAsCommand.ExecuteAsync(null);
        Assert.True(File.Exists(path));
        Assert.Equal("Cut Planner — навес", model.Title);
        Assert.False(model.HasUnsavedChanges);

        model.Parts[0].Quantity = 7;
        // Save reuses the project path without a dialog; the save queue is empty here, so a dialog
        // would throw.
        await model.SaveProjectCommand.ExecuteAsync(null);
        Assert.Equal(7, (await ProjectFile.LoadAsync(path)).Parts[0].Quantity);

        model.Parts[0].Quantity = 9;
        shell.ConfirmAnswer = false;
        // With unsaved edits, a new project asks first. Answering no keeps the edited rows, which
        // is why quantity 9 is still there after the failed open below.
        await model.NewProjectCommand.ExecuteAsync(null);
        Assert.Equal(AppStrings.UnsavedQuestion, Assert.Single(shell.Questions));
        Assert.Equal(3, model.Parts.Count);

        var damaged = folder.File("damaged.cutplan");
        await File.WriteAllTextAsync(damaged, "{ \"parts\": [");
        shell.ConfirmAnswer = true;
        shell.OpenPaths.Enqueue(damaged);
        // A truncated JSON file fails to load, the status says so, and the current rows stay as
        // they were.
        await model.OpenProjectCommand.ExecuteAsync(null);
        Assert.StartsWith("Не удалось открыть файл: Файл проекта повреждён", model.Status);
        Assert.Equal(9, model.Parts[0].Quantity);

        shell.OpenPaths.Enqueue(path);
        await model.OpenProjectCommand.ExecuteAsync(null);
        Assert.Equal(7, model.Parts[0].Quantity);
        Assert.Equal(path, model.ProjectPath);
        Assert.False(model.HasUnsavedChanges);

        model.Kerf = 4;
        Assert.True(model.HasUnsavedChanges);
    }

    [AvaloniaFact]
    public async Task ExportsWriteThePlanOnScreenAndWaitForAPendingOne()
    {
        await Planned();
        string[] names = ["карты.pdf", "раскрой.xlsx", "резы.csv"];
        foreach (var name in names)
            shell.SavePaths.Enqueue(folder.File(name));

        await model.ExportPdfCommand.ExecuteAsync(null);
        await model.ExportExcelCommand.ExecuteAsync(null);
        await model.ExportCsvCommand.ExecuteAsync(null);

        Assert.All(names, name => Assert.True(new FileInfo(folder.File(name)).Length > 0, name));
        Assert.Equal(names.Select(folder.File), shell.Revealed);
        Assert.Equal("Выгружено: резы.csv", model.Status);

        await model.CopyCutListCommand.ExecuteAsync(null);
        var lines = shell.Clipboard!.Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        // One header line plus one line per placed part, each with nine tab-separated fields.
        Assert.Equal(model.Plan.Layouts.Sum(layout => layout.Parts.Count) + 1, lines.Length);
        Assert.All(lines, line => Assert.Equal(8, line.Count(character => character == '\t')));

        // The kerf change leaves the plan pending, so exports are off. The direct call has no save
        // path queued, so it must stop at the wait message before asking for one.
        model.Kerf = 4;
        Assert.False(model.CanExport);
        await model.ExportPdf();
        Assert.Equal(AppStrings.WaitForPlan, model.Status);
    }

    [AvaloniaFact]
    public async Task FailuresAreWrittenToTheLog()
    {
        var logs = folder.File("logs");
        // The log is global, so the finally block shuts it down even when an assertion fails,
        // before its file is read below.
        AppLog.Initialize(logs);
        try
        {
            await Planned();
            // A folder that does not exist makes the export fail; the failure must reach both the
            // status and the log.
            shell.SavePaths.Enqueue(folder.File(Path.Combine("нет такой папки", "карты.pdf")));

            await model.ExportPdfCommand.ExecuteAsync(null);

            Assert.StartsWith("Не удалось выгрузить:", model.Status);
        }
        finally
        {
            AppLog.Shutdown();
        }

        var log = File.ReadAllText(Assert.Single(Directory.GetFiles(logs)));
        Assert.Contains("[WRN] Could not export", log);
        Assert.Contains("карты.pdf", log);
    }

    [AvaloniaFact]
    public async Task ClearingEmptiesTheTablesAndTheSampleComesBack()
    {
        await model.ClearProjectDataCommand.ExecuteAsync(null);

        Assert.Empty(model.Parts);
        Assert.Empty(model.Stocks);
        await Planned();
        // Empty tables give the no-parts and no-stock issues and leave nothing to export.
        Assert.Contains(AppStrings.NoParts, model.Issues);
        Assert.Contains(AppStrings.NoStock, model.Issues);
        Assert.False(model.CanExport);

        // Loading the sample restores its three parts, marks the project as the sample and as
        // saved, and plans it completely.
        model.LoadSample();
        Assert.Equal(3, model.Parts.Count);
        Assert.True(model.IsSampleProject);
        Assert.False(model.HasUnsavedChanges);
        await Planned();
        Assert.True(model.Plan.IsComplete);
    }
}
