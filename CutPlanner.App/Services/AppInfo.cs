using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace CutPlanner.App.Services;

/// <summary>Where the program came from and what it is running on — for the About box and the log.</summary>
public static class AppInfo
{
    public static string Name => "Cut Planner";

    /// <summary>The release's version, stamped onto the assembly when the program was built.</summary>
    public static string Version =>
        typeof( AppInfo ).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split( '+' )[ 0 ] ?? "0.0.0";

    public static string Runtime => RuntimeInformation.FrameworkDescription;

    /// <summary>The sidecar the installer puts next to the executable; absent in a development build.</summary>
    public static string LicensePath => Path.Combine( AppContext.BaseDirectory, "LICENSE.md" );

    public static bool HasLicenseFile => File.Exists( LicensePath );

    public static string OperatingSystem => RuntimeInformation.OSDescription;

    private const string FeedbackFileName = "feedback.json";
    private const string GroupInvite = "https://max.ru/join/GROUP_INVITE_PLACEHOLDER";

    /// <summary>
    /// Where the "Отзыв" dialog opens: the feedback sidecar next to the session files
    /// if there is one, otherwise the MAX community group.
    /// </summary>
    public static string FeedbackUrl => FeedbackUrlFrom( IO.Projects.SessionStore.Default.Directory ) ?? GroupInvite;

    /// <summary>Reads the sidecar a producer places in <paramref name="directory"/>; null when there is none or it names no URL.</summary>
    public static string? FeedbackUrlFrom( string directory )
    {
        var path = Path.Combine( directory, FeedbackFileName );
        // No sidecar means null, so FeedbackUrl falls back to the group invite.
        if ( !File.Exists( path ) ) return null;

        try
        {
            using var document = JsonDocument.Parse( File.ReadAllText( path ) );
            // A url property that is not a JSON string makes GetString throw
            // InvalidOperationException, which the filter below does not catch.
            var link = document.RootElement.TryGetProperty( "url", out var value ) ? value.GetString() : null;
            // A blank or whitespace url counts as absent.
            return string.IsNullOrWhiteSpace( link ) ? null : link;
        }
        catch ( Exception exception ) when ( exception is IOException or JsonException )
        {
            return null;
        }
    }

    /// <summary>The facts worth reading out to support, newline-joined for the clipboard.</summary>
    public static string SystemInfo
    {
        get
        {
            // Date uses the current culture's short date and time, so the same moment reads
            // differently on different machines.
            return string.Join( Environment.NewLine,
                $"{Name} {Version}",
                OperatingSystem,
                Runtime,
                $"Культура: {CultureInfo.CurrentCulture.Name}",
                $"Дата: {DateTime.Now.ToString( "g", CultureInfo.CurrentCulture )}",
                $"Журнал: {AppLog.Directory}" );
        }
    }
}
