// Stand-in for the maker's PkUtils library (program updates), written from Cut Planner's calls.
using System.IO.Compression;
using System.Net.Http.Json;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;

namespace PkUtils.Platform.Updates;

/// <summary>The maker's update site.</summary>
public static class PkUtilsSite
{
    /// <summary>Where the site is; runs and tests point it at a local stand-in.</summary>
    public const string AddressVariable = "PKUTILS_UPDATE_SITE";

    private const string MakersAddress = "https://updates.example/";

    /// <summary>A client for the site that names the program and its version in its User-Agent.</summary>
    public static HttpClient CreateClient(string name, string version)
    {
        var address = Environment.GetEnvironmentVariable(AddressVariable) is { Length: > 0 } configured
            ? configured
            : MakersAddress;
        var client = new HttpClient
        {
            BaseAddress = new Uri(address.EndsWith('/') ? address : address + "/"),
            Timeout = TimeSpan.FromSeconds(20),
        };
        client.DefaultRequestHeaders.UserAgent.ParseAdd($"{name}/{version}");
        return client;
    }
}

/// <summary>Why an update could not be checked or installed.</summary>
public enum UpdateError
{
    /// <summary>The site could not be reached, answered with an error, or timed out.</summary>
    NoConnection,

    /// <summary>The site's manifest could not be read.</summary>
    UnsupportedFormat,

    /// <summary>The downloaded package failed its check.</summary>
    Refused,

    /// <summary>The package could not be written or unpacked.</summary>
    InstallFailed,
}

public sealed class UpdateException(UpdateError error, string message, Exception? inner = null)
    : Exception(message, inner)
{
    public UpdateError Error { get; } = error;
}

/// <summary>A newer version on the site, with what installing it needs.</summary>
public sealed record AvailableUpdate(string Version, string Package, string Sha256, string Executable);

/// <summary>Checks the site for a newer version of one product and installs it beside the program's settings.</summary>
public sealed class ProgramUpdater
{
    private readonly string product;
    private readonly HttpClient client;
    private readonly string directory;
    private readonly string currentVersion;
    private readonly string? processPath;

    internal ProgramUpdater(string product, HttpClient client, string directory, string currentVersion, string? processPath)
    {
        this.product = product;
        this.client = client;
        this.directory = directory;
        this.currentVersion = currentVersion;
        this.processPath = processPath;
    }

    /// <summary>The updater of the running program, which downloads into <paramref name="directory"/>.</summary>
    public static ProgramUpdater ForThisProgram(string product, HttpClient client, string directory) =>
        new(product, client, directory,
            Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                ?.InformationalVersion.Split('+')[0] ?? "0.0.0",
            Environment.ProcessPath);

    /// <summary>False when this copy was not started from its own executable (no path, or the dotnet host).</summary>
    public bool CanUpdate => processPath is not null
        && !Path.GetFileNameWithoutExtension(processPath).Equals("dotnet", StringComparison.OrdinalIgnoreCase);

    /// <summary>The site's newest version when it is newer than the running one, else null.</summary>
    public async Task<AvailableUpdate?> Check()
    {
        Manifest? manifest;
        try
        {
            manifest = await client.GetFromJsonAsync<Manifest>($"{product}/manifest.json",
                new JsonSerializerOptions(JsonSerializerDefaults.Web));
        }
        catch (Exception failure) when (failure is HttpRequestException or TaskCanceledException)
        {
            throw new UpdateException(UpdateError.NoConnection, failure.Message, failure);
        }
        catch (Exception failure) when (failure is JsonException or NotSupportedException)
        {
            throw new UpdateException(UpdateError.UnsupportedFormat, failure.Message, failure);
        }

        if (manifest is not { Version: { } version, Package: { } package, Sha256: { } sha256, Executable: { } executable }
            || ParseVersion(version) is not { } offered)
        {
            throw new UpdateException(UpdateError.UnsupportedFormat, "The update manifest is incomplete.");
        }

        return offered > (ParseVersion(currentVersion) ?? new Version(0, 0))
            ? new AvailableUpdate(version, package, sha256, executable)
            : null;
    }

    /// <summary>
    /// Downloads the package, reporting 0 to 1, checks its SHA-256 and unpacks it; returns the path
    /// of the new version's executable.
    /// </summary>
    public async Task<string> Install(AvailableUpdate update, IProgress<double> progress)
    {
        var target = Path.Combine(directory, update.Version);
        var package = Path.Combine(directory, Path.GetFileName(update.Package));
        try
        {
            Directory.CreateDirectory(directory);
            await Download($"{product}/{update.Package}", package, progress);
            await using (var stream = File.OpenRead(package))
            {
                var hash = Convert.ToHexString(await SHA256.HashDataAsync(stream));
                if (!hash.Equals(update.Sha256, StringComparison.OrdinalIgnoreCase))
                    throw new UpdateException(UpdateError.Refused, "The package does not match its checksum.");
            }

            if (Directory.Exists(target))
                Directory.Delete(target, recursive: true);
            ZipFile.ExtractToDirectory(package, target);
        }
        catch (Exception failure) when (failure is HttpRequestException or TaskCanceledException)
        {
            throw new UpdateException(UpdateError.NoConnection, failure.Message, failure);
        }
        catch (Exception failure) when (failure is IOException or InvalidDataException or UnauthorizedAccessException)
        {
            throw new UpdateException(UpdateError.InstallFailed, failure.Message, failure);
        }
        finally
        {
            if (File.Exists(package))
                File.Delete(package);
        }

        var executable = Path.Combine(target, update.Executable);
        if (!OperatingSystem.IsWindows() && File.Exists(executable))
            File.SetUnixFileMode(executable, File.GetUnixFileMode(executable) | UnixFileMode.UserExecute);
        return executable;
    }

    /// <summary>Starts the program at <paramref name="executable"/> as a new process.</summary>
    public static void Start(string executable) =>
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(executable) { UseShellExecute = false });

    private async Task Download(string address, string path, IProgress<double> progress)
    {
        using var response = await client.GetAsync(address, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();
        var total = response.Content.Headers.ContentLength;
        await using var source = await response.Content.ReadAsStreamAsync();
        await using var file = File.Create(path);
        var buffer = new byte[81920];
        long done = 0;
        progress.Report(0d);
        int read;
        while ((read = await source.ReadAsync(buffer)) > 0)
        {
            await file.WriteAsync(buffer.AsMemory(0, read));
            done += read;
            if (total > 0)
                progress.Report((double)done / total.Value);
        }

        progress.Report(1d);
    }

    private static Version? ParseVersion(string text) =>
        Version.TryParse(text.Split('-', '+')[0], out var version) ? version : null;

    private sealed record Manifest(string? Version, string? Package, string? Sha256, string? Executable);
}
