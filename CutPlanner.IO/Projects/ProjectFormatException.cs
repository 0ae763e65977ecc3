namespace CutPlanner.IO.Projects;

/// <summary>
/// A project file that cannot be read as a project: damaged, empty or from a newer version. The
/// message is meant for the user.
/// </summary>
public sealed class ProjectFormatException(string message) : Exception(message);
