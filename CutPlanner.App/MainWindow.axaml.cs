using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using CutPlanner.App.Services;
using CutPlanner.App.ViewModels;
using CutPlanner.IO.Import;
using CutPlanner.IO.Projects;
using PkUtils.Platform.Updates;

namespace CutPlanner.App;

public partial class MainWindow : Window, IShellServices
{
	public MainWindow() : this(SessionStore.Default, true) {}

	internal MainWindow(SessionStore session, bool checkForUpdates)
	{
		InitializeComponent();
		AddLanguageMenu(session.Directory);

		var viewModel = new MainWindowViewModel(this, session);
		DataContext = viewModel;

		viewModel.PropertyChanged += (_, args) =>
		{
			// A new blank row asks to be edited; the grid cannot be scrolled or focused until
			// after the list change has propagated, so defer to the dispatcher.
			if (args.PropertyName == nameof(MainWindowViewModel.SelectedPart)
				&& viewModel.SelectedPart is { IsBlank: true } part)
				Avalonia.Threading.Dispatcher.UIThread.Post(
					() => EditNewRow(PartsGrid, part));
			else if (args.PropertyName == nameof(MainWindowViewModel.SelectedStock)
				&& viewModel.SelectedStock is { IsBlank: true } stock)
				Avalonia.Threading.Dispatcher.UIThread.Post(
					() => EditNewRow(StocksGrid, stock));
		};

		// The PropertyChanged handler is attached before this call, so blank-row selections raised
		// during initialization still open for editing.
		viewModel.Initialize();

		if (checkForUpdates)
			Opened += (_, _) => { _ = viewModel.Updates.LookQuietlyAsync(); };
		Closing += (_, _) => viewModel.SaveSession();
	}

	private void OnShowHelp(object? sender, RoutedEventArgs e) => ShowHelp();

	/// <summary>Focuses the first cell of a blank row and opens it for editing.</summary>
	private static void EditNewRow(DataGrid grid, object row)
	{
		// By the time this posted callback runs, the selection may have moved or the row may have
		// been removed. Editing then goes ahead only for the same row while it is still in the
		// list.
		if (!ReferenceEquals(grid.SelectedItem, row)
			|| (grid.ItemsSource?.Cast<object>().Contains(row) ?? false) is false) return;
		grid.ScrollIntoView(row, grid.Columns[0]);
		// BeginEdit opens the current cell, so the current column is set first to make editing
		// start in the first column.
		grid.CurrentColumn = grid.Columns[0];
		grid.Focus();
		grid.BeginEdit();
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		// Ctrl+Z undoes a delete; a text box being edited keeps its own undo.
		if (IsEditingText(e.Source) is false
			&& e.Key is Key.Z && e.KeyModifiers is KeyModifiers.Control
			&& DataContext is MainWindowViewModel { CanUndoDelete: true } viewModel)
		{
			viewModel.UndoDelete();
			e.Handled = true;
			return;
		}

		// Ctrl+V pastes parts; a text box being edited keeps its own paste.
		if (IsEditingText(e.Source) is false
			&& e.Key is Key.V && e.KeyModifiers is KeyModifiers.Control
			&& DataContext is MainWindowViewModel model)
		{
			model.PasteCommand.Execute(null);
			e.Handled = true;
			return;
		}

		if (e.Key is Key.F1)
		{
			ShowHelp();
			e.Handled = true;
			return;
		}
		base.OnKeyDown(e);
	}

	private void ShowHelp() => new HelpWindow().ShowDialog(this);

	/// <summary>True when the key went to a text box or to something inside one.</summary>
	private static bool IsEditingText(object? source) =>
		source is TextBox
		|| source is Visual visual
			&& visual.GetVisualAncestors().OfType<TextBox>().Any();

	/// <summary>
	/// Avalonia's <see cref="DataGrid"/> has no MVVM hook for the current cell, which is what the
	/// clipboard operations need — so the right-click is mirrored onto <c>SelectedItem</c> here.
	/// </summary>
	private void OnRightButtonPressed(object? sender, PointerPressedEventArgs e)
	{
		// PointerPressed also fires for left and middle presses, which must not change the
		// selection here.
		if (e.GetCurrentPoint(this).Properties.IsRightButtonPressed is false) return;
		// The source is often an element inside a cell, so the row is found among its ancestors.
		var row = e.Source as DataGridRow ?? (e.Source as Visual)?.GetVisualAncestors()
			.OfType<DataGridRow>().FirstOrDefault();
		if (sender is DataGrid grid && row?.DataContext is { } item)
			grid.SelectedItem = item;
	}

	// IShellServices ---------------------------------------------------------------

	public async Task<string?> ReadClipboardTextAsync()
		=> TopLevel.GetTopLevel(this)?.Clipboard is { } clipboard
			? await clipboard.TryGetTextAsync() : null;

	public async Task WriteClipboardTextAsync(string text)
	{
		if (TopLevel.GetTopLevel(this)?.Clipboard is { } clipboard)
			await clipboard.SetTextAsync(text);
	}

	public async Task<string?> PickFileToOpenAsync(string title, IReadOnlyList<FileFilter> filters)
	{
		var results = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
		{
			Title = title,
			AllowMultiple = false,
			FileTypeFilter = filters.Select(ToFileType).ToList(),
		});
		// A cancelled picker returns an empty list. TryGetLocalPath gives null for items that have
		// no local file path.
		return results.Count is 0 ? null : results[0].TryGetLocalPath();
	}

	public async Task<string?> PickFileToSaveAsync(string title, string suggestedName,
		IReadOnlyList<FileFilter> filters)
	{
		var result = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
		{
			Title = title,
			SuggestedFileName = suggestedName,
			DefaultExtension = Path.GetExtension(suggestedName).TrimStart('.'),
			FileTypeChoices = filters.Select(ToFileType).ToList(),
		});
		return result?.TryGetLocalPath();
	}

	public async Task<ImportChoice?> ShowImportWizardAsync(string fileName,
		IReadOnlyList<TableSheet> sheets, CutPlanner.Domain.LengthUnit unit)
		=> await new ImportWizardWindow(new ImportWizardViewModel(fileName, sheets, unit))
			.ShowDialog<ImportChoice?>(this);

	public Task<bool> ConfirmAsync(string title, string message)
		=> AskAsync(title, message, CutPlanner.App.Resources.Strings.Yes,
			CutPlanner.App.Resources.Strings.Cancel);

	public Task ShowMessageAsync(string title, string message)
		=> AskAsync(title, message, "OK", cancel: null);

	public void Restart(string executable)
	{
		// Start the replacement only once this process has gone, so the executable files are
		// free to be overwritten.
		Closed += (_, _) => ProgramUpdater.Start(executable);
		// Closing runs first and saves the session. The replacement process is started from Closed
		// only after that.
		Close();
	}

	/// <summary>Adds the language picker below the help items.</summary>
	private void AddLanguageMenu(string settingsDirectory)
	{
		HelpMenu.Items.Add(new Separator());
		HelpMenu.Items.Add(PkUtils.UI.Controls.LanguageMenu.Create(
			settingsDirectory, OfferLanguageRestartAsync));
	}

	private async Task OfferLanguageRestartAsync()
	{
		// A restart happens only when the user confirms and the executable path is known.
		// Otherwise the new language applies at the next start.
		if (await ConfirmAsync(PkUtils.UI.Resources.Strings.LanguageRestartTitle,
			PkUtils.UI.Resources.Strings.LanguageRestartQuestion)
			&& Environment.ProcessPath is { } executable)
			Restart(executable);
	}

	/// <summary>Shows a modal dialog with one or two buttons and resolves to the answer.</summary>
	private async Task<bool> AskAsync(string title, string message, string accept, string? cancel)
	{
		var answerButton = new Button { Content = accept, MinWidth = 90, IsDefault = true };
		var cancelButton = new Button
		{
			Content = cancel, MinWidth = 90, IsCancel = true, IsVisible = cancel is not null,
		};
		var window = new Window
		{
			Title = title,
			Width = 460,
			SizeToContent = SizeToContent.Height,
			WindowStartupLocation = WindowStartupLocation.CenterOwner,
			CanResize = false,
			Content = new StackPanel
			{
				Margin = new Avalonia.Thickness(20),
				Spacing = 16,
				Children =
				{
					new TextBlock { Text = message, TextWrapping = Avalonia.Media.TextWrapping.Wrap },
					new StackPanel
					{
						Orientation = Avalonia.Layout.Orientation.Horizontal,
						HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
						Spacing = 8,
						Children = { cancelButton, answerButton },
					},
				},
			},
		};

		// The answer stays false when the dialog is closed by Cancel, Escape or the title bar.
		var answer = false;
		answerButton.Click += (_, _) => { answer = true; window.Close(); };
		cancelButton.Click += (_, _) => window.Close();
		await window.ShowDialog(this);
		return answer;
	}

	public void RevealFile(string path)
	{
		// Shell execution opens the path with its associated program. Failures are logged rather
		// than thrown.
		try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path)
			{ UseShellExecute = true }); }
		catch (Exception exception) { AppLog.Warning(exception, "Could not reveal {Path}", path); }
	}

	private static FilePickerFileType ToFileType(FileFilter filter) =>
		new(filter.Name) { Patterns = filter.Patterns.ToArray() };

}
