using CutPlanner.Domain;

namespace CutPlanner.IO.Projects;

/// <summary>
/// Everything the program remembers between sessions: the planner's contents and what it
/// was working on.
///
/// The planned cut list is not part of it; it can be computed again from the task.
/// </summary>
public sealed record SessionState
{
    /// <summary>The problem the planner holds.</summary>
    public required CuttingTask Task { get; init; }

    /// <summary>The project file the session is connected to, or <see langword="null"/>.</summary>
    public string? ProjectPath { get; init; }

    /// <summary>
    /// Whether <see cref="Task"/> is still the unmodified sample — so that a deliberately
    /// empty planner is not filled with the sample again on the next start.
    /// </summary>
    public bool IsSample { get; init; }

    /// <summary>Whether the session holds changes that are not in a project file.</summary>
    public bool HasUnsavedChanges { get; init; }
}
