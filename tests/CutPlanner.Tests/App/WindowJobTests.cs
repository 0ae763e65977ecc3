/*
 * Opens the real main window on the headless platform, with a session store in a fresh temporary
 * folder, and drives it through keys, menu clicks and its dialogs. The tests cover the first-start
 * sample and session restore, keyboard paste and undo, the help window, the language menu, the
 * import wizard window, and the quiet update check against the local site.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using CutPlanner.App;
using CutPlanner.App.ViewModels;
using CutPlanner.Domain;
using CutPlanner.IO.Import;
using CutPlanner.IO.Projects;
using CutPlanner.Tests.IO;
using AppStrings = CutPlanner.App.Resources.Strings;

namespace CutPlanner.Tests.App;

/// <summary>The jobs that start from the program's own window.</summary>
public class WindowJobTests : IDisposable
{
    private readonly TempFolder folder = new();

    public void Dispose() => folder.Dispose();

    private MainWindow Open()
    {
        // Update checks are off, so opening a window never contacts the update site; the last test
        // runs its check by itself.
        var window = new MainWindow(new SessionStore(folder.Path), checkForUpdates: false);
        window.Show();
        return window;
    }

    private static MainWindowViewModel ModelOf(MainWindow window) => (MainWindowViewModel)window.DataContext!;

    [AvaloniaFact]
    public async Task FirstStartShowsTheSamplePlanAndTheSessionComesBack()
    {
        var window = Open();
        var model = ModelOf(window);

        await TestApplication.Planned(model);
        Assert.Equal(AppStrings.HelpHeading, window.Title);
        Assert.True(model.IsSampleProject);
        Assert.True(model.Plan.IsComplete);
        Assert.Equal(model.Plan.Layouts.Count, model.Layouts.Count);
        window.UpdateLayout();
        var strips = window.GetVisualDescendants().OfType<CutPlanner.App.Controls.LayoutStrip>().ToList();
        Assert.Equal(model.Layouts.Count, strips.Count);
        // One strip per cutting layout, each laid out wider than 100 and exactly 52 tall.
        Assert.All(strips, strip => Assert.True(strip.Bounds.Width > 100 && strip.Bounds.Height == 52));

        // The session is written by itself two seconds after an edit.
        model.Parts[0].Quantity = 5;
        var session = folder.File("session.cutplan");
        // Polls until the autosaved session file holds the edit, within the default 20-second
        // wait.
        await TestApplication.WaitFor(() => File.Exists(session) && ProjectFile.Deserialize(File.ReadAllText(session)).Parts[0].Quantity == 5);
        model.Parts[1].Label = "Стойка длинная";
        // The label is edited after that autosave, so finding it after reopening shows it was
        // saved by the time the window closed.
        window.Close();

        var restarted = ModelOf(Open());
        Assert.Equal(5, restarted.Parts[0].Quantity);
        Assert.Equal("Стойка длинная", restarted.Parts[1].Label);
        // A restored session keeps its unsaved flag and says so in the status.
        Assert.True(restarted.HasUnsavedChanges);
        Assert.Equal(AppStrings.RestoredUnsaved, restarted.Status);
    }

    [AvaloniaFact]
    public async Task CtrlVAndCtrlZActOnTheTablesButACellBeingEditedKeepsItsOwnPaste()
    {
        var window = Open();
        var model = ModelOf(window);
        await window.Clipboard!.SetTextAsync("777x2");
        window.UpdateLayout();
        var grid = window.FindControl<DataGrid>("PartsGrid")!;
        grid.SelectedIndex = 0;
        grid.CurrentColumn = grid.Columns[2];
        grid.Focus();
        Assert.True(grid.BeginEdit());
        window.UpdateLayout();
        var cell = grid.GetVisualDescendants().OfType<TextBox>().First();
        cell.Focus();
        cell.SelectAll();

        // While a cell is being edited, Ctrl+V goes into its text box and the row count stays at
        // three.
        window.KeyPress(Key.V, RawInputModifiers.Control, PhysicalKey.V, "v");
        await TestApplication.WaitFor(() => cell.Text == "777x2");
        Assert.Equal(3, model.Parts.Count);

        grid.CommitEdit();
        grid.Focus();
        // With the grid focused and no edit open, Ctrl+V parses the clipboard into a new part row.
        window.KeyPress(Key.V, RawInputModifiers.Control, PhysicalKey.V, "v");
        await TestApplication.WaitFor(() => model.Parts.Count == 4);
        Assert.Equal(("777", 2), (model.Parts[3].LengthText, model.Parts[3].Quantity));

        model.DeletePartRow(model.Parts[0]);
        // The count is checked right away, so the undo must finish while the key press is handled.
        window.KeyPress(Key.Z, RawInputModifiers.Control, PhysicalKey.Z, "z");
        Assert.Equal(4, model.Parts.Count);
        Assert.Equal(AppStrings.RowRestored, model.Status);
    }

    [AvaloniaFact]
    public void F1OpensTheHelpWithItsShortcuts()
    {
        var window = Open();

        window.KeyPress(Key.F1, RawInputModifiers.None, PhysicalKey.F1, null);

        // F1 opens the help as a window owned by the main one. Its texts must include the title,
        // the license summary and the description of the cut-list copy shortcut.
        var help = Assert.IsType<HelpWindow>(Assert.Single(window.OwnedWindows));
        var model = Assert.IsType<HelpViewModel>(help.DataContext);
        Assert.Contains(model.Shortcuts, shortcut => shortcut.Keys == "Ctrl+Shift+C");
        var texts = help.GetLogicalDescendants().OfType<TextBlock>().Select(text => text.Text).ToList();
        Assert.Contains(model.Title, texts);
        Assert.Contains(model.LicenseSummary, texts);
        Assert.Contains("Копировать список резов в буфер обмена", texts);
    }

    [AvaloniaFact]
    public async Task PickingALanguageWritesItAndOffersARestart()
    {
        var window = Open();
        var help = window.GetLogicalDescendants().OfType<MenuItem>().Single(item => item.Name == "HelpMenu");
        var language = help.Items.OfType<MenuItem>().Single(item => Equals(item.Header, "Язык"));
        var russian = language.Items.OfType<MenuItem>().Single(item => Equals(item.Header, "Русский"));
        // The folder is fresh, so no language is stored and the first entry, the system one with a
        // null name, starts checked.
        Assert.True(language.Items.OfType<MenuItem>().First().IsChecked);

        // Raises the click without opening the menu. Picking a different language writes
        // language.txt and then shows the restart question as an owned window.
        russian.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

        await TestApplication.WaitFor(() => window.OwnedWindows.Count == 1);
        Assert.Equal("ru", File.ReadAllText(folder.File("language.txt")));
        Assert.True(russian.IsChecked);
        var question = window.OwnedWindows[0];
        Assert.Contains(question.GetLogicalDescendants().OfType<TextBlock>(),
            text => text.Text == PkUtils.UI.Resources.Strings.LanguageRestartQuestion);
        question.Close();
    }

    [AvaloniaFact]
    public async Task ImportWizardClosesWithTheMappingItShows()
    {
        var window = Open();
        var path = folder.File("детали.csv");
        // One line comes before the header, so the wizard shows the header as row 2 and the
        // mapping stores index 1: the screen counts from one, the mapping from zero.
        await File.WriteAllTextAsync(path, "Заказ 5\nДлина;Кол-во;Наименование\n2400;3;Балка\n");
        var sheets = TableReader.Read(path);

        var shown = window.ShowImportWizardAsync("детали.csv", sheets, LengthUnit.Millimetre);
        var wizard = Assert.IsType<ImportWizardWindow>(Assert.Single(window.OwnedWindows));
        var model = Assert.IsType<ImportWizardViewModel>(wizard.DataContext);
        Assert.Equal(2, model.HeaderRow);
        Assert.Equal([ColumnRole.Length, ColumnRole.Quantity, ColumnRole.Label], model.Columns.Select(column => column.Role));
        // Each of the three columns shows its guessed role in a combo box.
        Assert.Equal(3, wizard.GetLogicalDescendants().OfType<ComboBox>().Count(box => box.SelectedValue is ColumnRole));
        wizard.GetLogicalDescendants().OfType<Button>().Single(button => Equals(button.Content, AppStrings.ImportAction))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        // The import button closes the wizard and completes the task with the mapping it showed.
        var choice = await shown;
        Assert.NotNull(choice);
        Assert.Equal(1, choice.Mapping.HeaderRowIndex);
        Assert.Equal("Балка", Assert.Single(TableImporter.Apply(choice.Sheet, choice.Mapping).Parts).Label);
    }

    [AvaloniaFact]
    public async Task QuietCheckShowsANewerVersionAndOnlyLogsWhenTheSiteIsDown()
    {
        var package = Encoding.UTF8.GetBytes("package");
        // A manifest for version 99.0.0 with the SHA-256 of the package bytes in hex; the site
        // serves only the manifest.
        var manifest = $$"""{ "version": "99.0.0", "package": "cut-planner-99.0.0.zip", "sha256": "{{Convert.ToHexString(SHA256.HashData(package))}}", "executable": "CutPlanner" }""";
        var updates = UpdatesViewModel.ForThisProgram(new FakeShell(), folder.Path);
        using (new UpdateSite(new() { ["cut-planner/manifest.json"] = Encoding.UTF8.GetBytes(manifest) }))
        {
            // The site lives only for this check; disposing it closes the listener.
            await updates.LookQuietlyAsync();
        }

        Assert.Equal("Вышла версия 99.0.0.", updates.Notice);
        Assert.True(updates.HasNotice);

        var offline = UpdatesViewModel.ForThisProgram(new FakeShell(), folder.Path);
        // With nothing listening, the quiet check completes without throwing and sets no notice.
        await offline.LookQuietlyAsync();
        Assert.Null(offline.Notice);
    }
}
