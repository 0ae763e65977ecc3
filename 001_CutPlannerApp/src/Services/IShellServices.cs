using Avalonia.Controls;

namespace CutPlanner.App.Services;

/// <summary>A file-type entry as the platform sees it plus what the dialog shows.</summary>
public sealed record FileFilter( string Name, IReadOnlyList<string> Patterns );

/// <summary>A sheet and the way its columns were mapped, returned together from the import dialog.</summary>
public sealed record ImportChoice( IO.Import.TableSheet Sheet, IO.Import.ImportMapping Mapping );

/// <summary>Everything the program asks the operating system and its UI for.</summary>
public interface IShellServices
{
    /// <summary>The path the user picked, or null if cancelled.</summary>
    Task<string?> PickOpenFileAsync( string title, IReadOnlyList<FileFilter> filters );

    /// <summary>The path the user picked, or null if cancelled.</summary>
    Task<string?> PickSaveFileAsync( string title, IReadOnlyList<FileFilter> filters, string suggestedName );

    /// <summary>That one sheet is the only change — OK proceeds with it. Null when cancelled.</summary>
    Task<ImportChoice?> ChooseSheetAsync( IO.Import.WorkbookSheets sheets );

    /// <summary>
    /// Resolves once the user has dismissed the message.
    /// </summary>
    Task ShowMessageAsync( string title, string message );

    /// <summary>True when the user confirmed.</summary>
    Task<bool> ConfirmAsync( string title, string message );

    /// <summary>Replaces this running program with the new version and restarts it, with the given arguments.</summary>
    void Restart( string arguments );
}
