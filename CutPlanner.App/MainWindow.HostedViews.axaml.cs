/*
 * Main window wiring and the shell services it offers. The constructor gives the toolbar this
 * window as its action target, takes the hosted views from their host controls, forwards open
 * requests from the projects list, and makes the Result assembly the only one with search enabled.
 * Open and save dialogs turn the project file filters into Avalonia picker types. Result search
 * readies the result view's layout and then hands off to the view model. The static data templates
 * are built in code, and the row-action buttons reach their commands through the enclosing
 * window's DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using CutPlanner.App.Controls;
using CutPlanner.App.Services;
using CutPlanner.App.ViewModels;
using CutPlanner.App.Views;
using CutPlanner.Domain;
using TalneTra.UI.Controls;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CutPlanner.App;

public partial class MainWindow : Window, IShellServices
{

    private readonly PartsView? _partsView;
    private readonly StocksView? _stocksView;
    private readonly OptimizationView? _optimizationView;
    private readonly ResultAssemblyView? _resultAssemblyView;

    /// <summary>
    /// Esegue il wiring della finestra principale.
    /// </summary>
    public MainWindow()
    {
      InitializeComponent();
      Toolbar.Actions = new ToolbarActions(this);
      // The `as` casts leave a field null when a host holds something else, which is why the
      // fields are nullable and later uses go through `?.`.
      _partsView = PartsHost.Content as PartsView;
      _stocksView = StocksHost.Content as StocksView;
      _optimizationView = OptimizationHost.Content as OptimizationView;
      _resultAssemblyView = ResultHost.Content as ResultAssemblyView;
      ProjectsView.OpenTabRequested += OnOpenTabRequested;

      // This runs once, after the view model is reachable; changes made to the configs later are
      // not checked again here.
      EnforceSingleResultAssembly();
    }

    /// <summary>
    /// Garantisce che il result search sia previsto al massimo una volta tra le assembly configurate per la ricerca.
    /// </summary>
    private void EnforceSingleResultAssembly()
    {
      // The key is the literal property name "Result", so the configs dictionary has to use that
      // same name for the lookup to match.
      var resultKey = nameof(MainWindowViewModel.Result);
      // If there is no Result config or its search is off, every other assembly keeps its own
      // flag. For example, with {Result:on, A:on, B:off}, A is turned off, B stays off and Result
      // stays on.
      if (!ViewModel.MultiAssembly.Configs.TryGetValue(resultKey, out var resultConfig) || !resultConfig.SearchEnabled)
        return;

      foreach (var entry in ViewModel.MultiAssembly.Configs)
      {
        // Result is skipped so it keeps its search enabled while all the others are turned off.
        if (entry.Key == resultKey)
          continue;

        entry.Value.SearchEnabled = false;
      }
    }

    /// <summary>
    /// Only the entry's Path is passed on, and the view model command does the opening.
    /// </summary>
    private void OnOpenTabRequested(object? sender, ProjectEntry entry)
        => ViewModel.OpenTabCommand.Execute(entry.Path);

    /// <summary>
    /// Carica il progetto dal percorso indicato passando per il service dell'applicazione.
    /// </summary>
    /// <param name="path">Percorso del file progetto da caricare.</param>
    public Task<bool> OpenProjectAtAsync(string path)
        => ViewModel.OpenTabFromPathAsync(path);

    /// <summary>
    /// Mostra il dialog di apertura file filtrato su progetti e flussi di cut-plan.
    /// </summary>
    public async Task<string?> ShowOpenProjectDialogAsync()
    {
      var options = new FilePickerOpenOptions
      {
        Title = CutPlanner.App.Resources.Strings.OpenProject,
        AllowMultiple = false,
        FileTypeFilter = FileFilter.Project.Select(ToPlatformFileType).ToList()
      };
      var files = await StorageProvider.OpenFilePickerAsync(options);
      // Only the first picked file is used. Null is returned when the dialog is cancelled (an
      // empty list) or when the file has no local path.
      return files is { Count: > 0 } ? files[0].TryGetLocalPath() : null;
    }

    /// <summary>
    /// Each extension gets a "*" prefix to become a picker pattern, so ".x" becomes "*.x". MIME
    /// types are copied across. Both dialogs use this shared converter.
    /// </summary>
    private static readonly Func<FileFilter, FilePickerFileType> ToPlatformFileType = static f => new(f.Name)
    {
      Patterns = [.. f.Extensions.Select(ext => $"*{ext}")],
      MimeTypes = [.. f.MimeTypes]
    };

    /// <summary>
    /// Mostra il dialog di salvataggio file per il formato progetto scelto.
    /// </summary>
    /// <param name="suggestedName">Nome suggerito per il file di destinazione.</param>
    public async Task<string?> ShowSaveProjectDialogAsync(string suggestedName)
    {
      var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
      {
        Title = CutPlanner.App.Resources.Strings.SaveAsTitle,
        SuggestedFileName = suggestedName,
        FileTypeChoices = FileFilter.Project.Select(ToPlatformFileType).ToList(),
        DefaultExtension = FileFilter.CutPlanExtension
      });
      // Null means the dialog was cancelled or the chosen file has no local path.
      return file?.TryGetLocalPath();
    }

    async Task<ResultSearch.ResultSearchOutcome> IShellServices.OpenResultAsync(ResultDefinition definition, CancellationToken cancellationToken)
    {
      // If the result view is present, its layout is prepared before the search runs. The view
      // model's outcome is then returned unchanged.
      _resultAssemblyView?.EnsureLayout();
      return await ViewModel.ExecuteResultSearchAsync(definition, cancellationToken);
    }

    /// <summary>
    /// This is read from the view model each time it is accessed and is null when there is no
    /// current result.
    /// </summary>
    MultiAssemblyOptimizer.OptimizationResult? IShellServices.CurrentResult => ViewModel.CurrentResult;

    /// <summary>
    /// Template delle azioni di riga (duplica/elimina) per i pezzi.
    /// </summary>
    internal static readonly IDataTemplate PartRowActionsTemplate = new FuncDataTemplate<object>((_, _) =>
      CreateRowActions(
        CutPlanner.App.Resources.Strings.DuplicatePart,
        CutPlanner.App.Resources.Strings.DeletePart,
        "DuplicatePartCommand",
        "DeletePartCommand"));

    /// <summary>
    /// Template delle azioni di riga (duplica/elimina) per le barre.
    /// </summary>
    internal static readonly IDataTemplate StockRowActionsTemplate = new FuncDataTemplate<object>((_, _) =>
      CreateRowActions(
        CutPlanner.App.Resources.Strings.DuplicateStock,
        CutPlanner.App.Resources.Strings.DeleteStock,
        "DuplicateStockCommand",
        "DeleteStockCommand"));

    /// <summary>
    /// Template testuali semplici legati a una proprieta dell'elemento.
    /// </summary>
    internal static readonly IDataTemplate DisplayNameTextTemplate = CreateTextTemplate("DisplayName");
    internal static readonly IDataTemplate NameTextTemplate = CreateTextTemplate("Name");
    internal static readonly IDataTemplate LabelTextTemplate = CreateTextTemplate("Label");

    /// <summary>
    /// Template della scheda di un layout di taglio: titolo, striscia grafica e riepilogo.
    /// </summary>
    internal static readonly IDataTemplate LayoutCardTemplate = new FuncDataTemplate<object>((_, _) =>
    {
      // Each time the template is applied it builds a new control tree whose bindings read Title,
      // Layout, Unit and Summary from the item.
      var border = new Border
      {
        Padding = new Thickness(12, 12, 12, 12),
        Margin = new Thickness(0, 0, 0, 12)
      };
      // The "panel" and "muted" classes let application styles decide how the card looks.
      border.Classes.Add("panel");

      var panel = new StackPanel { Spacing = 8 };
      border.Child = panel;

      var title = new TextBlock();
      title.Bind(TextBlock.TextProperty, new Binding("Title"));
      title.FontWeight = FontWeight.SemiBold;
      panel.Children.Add(title);

      var strip = new LayoutStrip();
      strip.Bind(LayoutStrip.LayoutProperty, new Binding("Layout"));
      strip.Bind(LayoutStrip.UnitProperty, new Binding("Unit"));
      panel.Children.Add(strip);

      var summary = new TextBlock();
      summary.Bind(TextBlock.TextProperty, new Binding("Summary"));
      summary.Classes.Add("muted");
      summary.FontSize = 12;
      summary.TextWrapping = TextWrapping.Wrap;
      panel.Children.Add(summary);

      return border;
    });

    private static RowActions CreateRowActions(string duplicateLabel, string deleteLabel, string duplicateCommand, string deleteCommand)
    {
      var actions = new RowActions();
      // An empty Binding binds Item to the row's own data context, meaning the item itself.
      actions.Bind(RowActions.ItemProperty, new Binding());
      actions.DuplicateLabel = duplicateLabel;
      actions.DeleteLabel = deleteLabel;
      // The commands come from the window's view model and not from the row item, which is why
      // they use the ancestor binding.
      actions.Bind(RowActions.DuplicateCommandProperty, CreateWindowViewModelBinding(duplicateCommand));
      actions.Bind(RowActions.DeleteCommandProperty, CreateWindowViewModelBinding(deleteCommand));
      return actions;
    }

    /// <summary>
    /// This finds the nearest Window ancestor and binds to a property of its DataContext. For
    /// example, "DeletePartCommand" becomes the path "DataContext.DeletePartCommand".
    /// </summary>
    private static Binding CreateWindowViewModelBinding(string propertyName) => new("DataContext." + propertyName)
    {
      RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
    };

    /// <summary>
    /// Each application of the template creates a TextBlock whose Text is bound to the given
    /// property path on the item.
    /// </summary>
    private static IDataTemplate CreateTextTemplate(string path) => new FuncDataTemplate<object>((_, _) =>
    {
      var text = new TextBlock();
      text.Bind(TextBlock.TextProperty, new Binding(path));
      return text;
    });
}
