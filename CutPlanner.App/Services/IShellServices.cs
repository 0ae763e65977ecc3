using Avalonia.Controls;

namespace CutPlanner.App.Services;

/// <summary>A file-type entry as the platform sees it plus what the dialog shows.</summary>
public sealed record FileFilter( string Name, params IReadOnlyList<string> Patterns );

/// <summary>A sheet and the way its columns were mapped, returned together from the import dialog.</summary>
public sealed record ImportChoice( IO.Import.TableSheet Sheet, IO.Import.ImportMapping Mapping );

/// <summary>Everything the program asks the operating system and its UI for.</summary>
public interface IShellServices
{
    /// <summary>The clipboard's text, or null when it holds none.</summary>
    Task<string?> ReadClipboardTextAsync();

    Task WriteClipboardTextAsync( string text );

    /// <summary>The path the user picked, or null if cancelled.</summary>
    Task<string?> PickFileToOpenAsync( string title, IReadOnlyList<FileFilter> filters );

    /// <summary>The path the user picked, or null if cancelled.</summary>
    Task<string?> PickFileToSaveAsync( string title, string suggestedName, IReadOnlyList<FileFilter> filters );

    /// <summary>The sheet and column mapping the user confirmed in the import wizard. Null when cancelled.</summary>
    Task<ImportChoice?> ShowImportWizardAsync( string fileName, IReadOnlyList<IO.Import.TableSheet> sheets, Domain.LengthUnit unit );

    /// <summary>
    /// Resolves once the user has dismissed the message.
    /// </summary>
    Task ShowMessageAsync( string title, string message );

    /// <summary>True when the user confirmed.</summary>
    Task<bool> ConfirmAsync( string title, string message );

    /// <summary>Replaces this running program with the given executable, which is started once this one has closed.</summary>
    void Restart( string executable );

    /// <summary>Opens a file the program has just written with the program the system associates with it.</summary>
    void RevealFile( string path );
}
