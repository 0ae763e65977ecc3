using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CutPlanner.IO.Projects;

/// <summary>
/// Keeps the running session on disk, so that a crash or a power cut loses nothing.
///
/// The state is held as a project file — the same editable format as a 'save as' — plus a
/// small metadata file next to it carrying what a project file does not hold.
/// </summary>
public sealed class SessionStore
{
    /// <summary>
    /// Metadata names are pinned by JsonPropertyName, so the file keeps its keys even if the naming
    /// policy changes.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    private const string ProjectFileName = "session.cutplan";
    private const string MetadataFileName = "session.json";

    /// <summary>The session store in the current user's data.</summary>
    public static SessionStore Default { get; } = new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
        "CutPlanner"));

    /// <param name="directory">The folder the session is kept in.</param>
    public SessionStore(string directory) => Directory = directory;

    /// <summary>The folder the session is kept in.</summary>
    public string Directory { get; }

    /// <summary>
    /// Replaces the kept session with <paramref name="state"/>.
    /// </summary>
    public void Save(SessionState state)
    {
        ArgumentNullException.ThrowIfNull(state);

        System.IO.Directory.CreateDirectory(Directory);

        // The project file is written before the metadata. If writing stops between the two, the
        // next load pairs the new task with the previous metadata, or with the defaults if there
        // was none.
        WriteReplacing(Path.Combine(Directory, ProjectFileName), ProjectFile.Serialize(state.Task));
        WriteReplacing(
            Path.Combine(Directory, MetadataFileName),
            JsonSerializer.Serialize(new Metadata(state.ProjectPath, state.IsSample,
                state.HasUnsavedChanges), Options));
    }

    /// <summary>
    /// The kept session, or <see langword="null"/> if there is none — or it is unusable: a
    /// session damaged by a crash must not keep the program from starting.
    /// </summary>
    public SessionState? TryLoad()
    {
        var projectPath = Path.Combine(Directory, ProjectFileName);
        // The project file alone decides whether a session exists. Leftover metadata without it is
        // ignored.
        if (!File.Exists(projectPath))
            return null;

        try
        {
            var task = ProjectFile.Deserialize(File.ReadAllText(projectPath));
            var metadata = ReadMetadata();

            // A project path that no longer exists on disk, or none at all, leaves the session
            // unconnected rather than pointing at a missing file.
            return new SessionState
            {
                Task = task,
                ProjectPath = File.Exists(metadata.ProjectPath) ? metadata.ProjectPath : null,
                IsSample = metadata.IsSample,
                HasUnsavedChanges = metadata.HasUnsavedChanges,
            };
        }
        catch (Exception exception) when (exception
            is ProjectFormatException or IOException or JsonException)
        {
            // Only damage and I/O failures are swallowed; other exceptions still propagate.
            return null;
        }
    }

    /// <summary>
    /// Forgets the kept session, so that the next start begins with a blank planner.
    /// </summary>
    public void Clear()
    {
        // Missing files are skipped, so Clear can be called repeatedly, or before anything was
        // saved.
        foreach (var name in new[] { ProjectFileName, MetadataFileName })
        {
            var path = Path.Combine(Directory, name);
            if (File.Exists(path))
                File.Delete(path);
        }
    }

    /// <summary>
    /// Writes a temporary file to disk and only then moves it over <paramref name="path"/>, so a
    /// crash or a power cut mid-write leaves the previous file whole.
    /// </summary>
    private static void WriteReplacing(string path, string contents)
    {
        var temporary = path + ".tmp";
        using (var stream = new FileStream(temporary, FileMode.Create, FileAccess.Write))
        {
            stream.Write(Encoding.UTF8.GetBytes(contents));
            stream.Flush(flushToDisk: true);
        }

        File.Move(temporary, path, overwrite: true);
    }

    private Metadata ReadMetadata()
    {
        var path = Path.Combine(Directory, MetadataFileName);
        // Missing metadata, or metadata that is JSON null, gives no project path, not a sample and
        // no unsaved changes.
        return File.Exists(path)
            ? JsonSerializer.Deserialize<Metadata>(File.ReadAllText(path), Options) ?? new Metadata(null, false, false)
            : new Metadata(null, false, false);
    }

    private sealed record Metadata(
        [property: JsonPropertyName("projectPath")] string? ProjectPath,
        [property: JsonPropertyName("isSample")] bool IsSample,
        [property: JsonPropertyName("hasUnsavedChanges")] bool HasUnsavedChanges);
}
