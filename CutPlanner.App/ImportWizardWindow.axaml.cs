using Avalonia.Controls;
using Avalonia.Interactivity;
using CutPlanner.App.ViewModels;

namespace CutPlanner.App;

/// <summary>The import wizard: closes with the confirmed choice, or with null when cancelled.</summary>
public partial class ImportWizardWindow : Window
{
    /// <summary>The XAML loader needs a parameterless constructor; the program passes the model.</summary>
    public ImportWizardWindow() => InitializeComponent();

    public ImportWizardWindow(ImportWizardViewModel viewModel) : this() => DataContext = viewModel;

    private ImportWizardViewModel ViewModel => (ImportWizardViewModel)DataContext!;

    private void OnSuggest(object? sender, RoutedEventArgs e) => ViewModel.ApplySuggestion();

    private void OnImport(object? sender, RoutedEventArgs e)
    {
        ViewModel.Confirm();
        Close(ViewModel.Result);
    }

    private void OnCancel(object? sender, RoutedEventArgs e) => Close(null);
}
