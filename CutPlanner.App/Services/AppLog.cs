using Serilog;

namespace CutPlanner.App.Services;

/// <summary>The program's own account of itself, written where the user's files live.</summary>
public static class AppLog
{
    /// <summary>Where the log is written; empty until it has been set.</summary>
    public static string Directory { get; private set; } = string.Empty;

    /// <summary>
    /// Level:u3 writes the level as three upper-case letters; lj writes structured values as JSON
    /// without quoting strings.
    /// </summary>
    private const string OutputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Message:lj}{NewLine}{Exception}";

    /// <summary>The place the session store keeps its files, plus a logs folder.</summary>
    public static void Initialize() => Initialize( Path.Combine( IO.Projects.SessionStore.Default.Directory, "logs" ) );

    /// <summary>The directory is a parameter so the writing can be exercised in isolation; production goes through <see cref="Initialize()"/>.</summary>
    public static void Initialize( string directory )
    {
        // Set before the logger is built, so UnexpectedMessage and SystemInfo name the folder even
        // when creating it fails.
        Directory = directory;
        // Closes any earlier logger first, so calling Initialize again does not leave the old file
        // open.
        Log.CloseAndFlush();

        try
        {
            System.IO.Directory.CreateDirectory( directory );
            // Files roll daily and also at 8 MiB (8 × 1024 × 1024 = 8 388 608 bytes); only the
            // newest 7 are kept, and shared lets another process write the same file.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.File( Path.Combine( directory, "cutplanner-.log" ),
                    outputTemplate: OutputTemplate,
                    fileSizeLimitBytes: 8L * 1024 * 1024, shared: true, rollingInterval: RollingInterval.Day,
                    rollOnFileSizeLimit: true, retainedFileCountLimit: 7 )
                .CreateLogger();
            Log.Information( "{App} {Version} started on {Os} / {Runtime}", AppInfo.Name, AppInfo.Version, AppInfo.OperatingSystem, AppInfo.Runtime );
        }
        catch ( Exception exception ) when ( exception is IOException or UnauthorizedAccessException )
        {
            Log.Logger = Serilog.Core.Logger.None; // logging must never prevent starting the program
        }
    }

    /// <summary>The handlers for what nothing else has caught, so the stack trace is not lost.</summary>
    public static void CatchEverything()
    {
        // The process may still be terminating after this, so the log is flushed here rather than
        // relying on Shutdown.
        AppDomain.CurrentDomain.UnhandledException += ( _, args ) =>
        {
            if ( args.ExceptionObject is Exception exception )
                Fatal( exception, "Unhandled exception, terminating: {Terminating}", args.IsTerminating );
            Log.CloseAndFlush();
        };
        TaskScheduler.UnobservedTaskException += ( _, args ) =>
        {
            Error( args.Exception, "Unobserved task exception" );
            // Marking it observed keeps the unobserved exception from being escalated after it has
            // been logged.
            args.SetObserved();
        };
    }

    public static void Information( string template, params object?[] values ) => Write( () => Log.Information( template, values ) );
    public static void Warning( Exception exception, string template, params object?[] values ) => Write( () => Log.Warning( exception, template, values ) );
    public static void Error( Exception exception, string template, params object?[] values ) => Write( () => Log.Error( exception, template, values ) );
    public static void Fatal( Exception exception, string template, params object?[] values ) => Write( () => Log.Fatal( exception, template, values ) );

    /// <summary>Flushes the log at a normal close.</summary>
    public static void Shutdown()
    {
        Write( () => Log.Information( "{App} stopped", AppInfo.Name ) );
        Log.CloseAndFlush();
    }

    /// <summary>Writes; the handlers themselves use it, so a broken log cannot hide the failure it was to record.</summary>
    private static void Write( Action write )
    {
        // Only I/O and disposal failures are swallowed; any other exception from the logger still
        // propagates.
        try
        {
            write();
        }
        catch ( Exception exception ) when ( exception is IOException or ObjectDisposedException )
        {
        }
    }

    /// <summary>The one sentence left on screen for what the program did not expect.</summary>
    public static string UnexpectedMessage( Exception exception ) =>
        $"Непредвиденная ошибка: {exception.Message}. Подробности в журнале: {Directory}";
}
