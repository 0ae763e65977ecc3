using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CutPlanner.App.Services;
using PkUtils.Platform.Updates;

namespace CutPlanner.App.ViewModels;

/// <summary>Where the window asks about the new version, and how it tells the user about it.</summary>
public sealed partial class UpdatesViewModel : ObservableObject
{
    public const string Product = "cut-planner";

    /// <summary>
    /// One static client for every instance, created with the program name and version it
    /// identifies itself by.
    /// </summary>
    private static readonly HttpClient Web = PkUtilsSite.CreateClient( "CutPlanner", AppInfo.Version );

    private readonly IShellServices shell;
    private readonly ProgramUpdater updater;
    /// <summary>
    /// The last check's result; Install is given this, so it must come from the Check just made in
    /// the same command.
    /// </summary>
    private AvailableUpdate? found;

    public UpdatesViewModel( IShellServices shell, ProgramUpdater updater )
    {
        this.shell = shell;
        this.updater = updater;
    }

    /// <summary>What the status line shows right now — a checking error, or a way to update.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor( nameof( HasNotice ) )]
    private string? notice;

    /// <summary>
    /// Bound by the view to show or hide the status line; stays in step with Notice through the
    /// attribute above.
    /// </summary>
    public bool HasNotice => Notice is not null;

    public static UpdatesViewModel ForThisProgram( IShellServices shell, string settingsDirectory ) =>
        new( shell, ProgramUpdater.ForThisProgram( Product, Web, Path.Combine( settingsDirectory, "updates" ) ) );

    /// <summary>
    /// What the window asks the site when it opens. A failure is a log line, not a dialog
    /// on the start screen; a version waiting for you says so where you look instead of
    /// interrupting you before you have opened anything.
    /// </summary>
    public async Task LookQuietlyAsync()
    {
        try
        {
            // Only UpdateException is caught here; anything else thrown by Check escapes to the
            // caller.
            found = await updater.Check();
            // A check that finds nothing also clears a notice left from an earlier check.
            Notice = found is null ? null : $"Вышла версия {found.Version}.";
        }
        catch ( UpdateException exception )
        {
            AppLog.Warning( exception, "Update check failed" );
        }
    }

    [RelayCommand]
    private async Task CheckAsync()
    {
        // Builds that cannot update are told so before any request to the site is made.
        if ( !updater.CanUpdate )
        {
            await shell.ShowMessageAsync( "Обновления", "Эта сборка сделана не из выпуска и сама не обновляется. Новые версии — на vendor.example." );
            return;
        }

        try
        {
            found = await updater.Check();
            if ( found is null )
            {
                Notice = null;
                await shell.ShowMessageAsync( "Обновления", "У вас последняя версия: " + AppInfo.Version + "." );
                return;
            }

            if ( !await shell.ConfirmAsync( "Обновление", $"Вышла версия {found.Version}. Скачать и установить? Программа перезапустится, текущий проект откроется снова." ) )
                return;

            // Copied to a local so the progress callback keeps reporting the version that was
            // chosen, whatever later happens to found.
            var version = found.Version;
            Notice = $"Загрузка версии {version}…";
            // Progress reports a share from 0 to 1; P0 renders 0.42 as a whole percentage.
            var restart = await updater.Install( found, new Progress<double>( share => Notice = $"Загрузка версии {version}: {share:P0}" ) );
            // Only reached when Install returned without throwing; the returned arguments are
            // handed on to the restart.
            shell.Restart( restart );
        }
        catch ( UpdateException exception )
        {
            AppLog.Warning( exception, "Update failed" );
            // The download notice is cleared so a failed install does not leave a stale percentage
            // on screen.
            Notice = null;
            await shell.ShowMessageAsync( "Обновление не установлено", exception.Error switch
            {
                UpdateError.NoConnection => "Не удалось связаться с сайтом. Проверьте подключение к интернету.",
                UpdateError.Refused or UpdateError.UnsupportedFormat => "Обновление не прошло проверку подлинности и не будет установлено.",
                _ => "Не удалось установить обновление: " + exception.Message
            } );
        }
    }
}
