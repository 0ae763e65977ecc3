/*
 * Holds the column roles plus header row, unit, target and material id chosen for an import.
 */
using CutPlanner.Domain;

namespace CutPlanner.IO.Import;

/// <summary>
/// A user's (or inference's) answer to "which column is which".
/// </summary>
public sealed record ImportMapping
{
    public required IReadOnlyList<ColumnRole> Roles { get; init; }
    public int HeaderRowIndex { get; init; } = -1;
    public LengthUnit Unit { get; init; }
    public ImportTarget Target { get; init; }
    public string MaterialId { get; init; } = "default";

    /// <summary>
    /// Indexes outside Roles read as Ignore instead of throwing.
    /// </summary>
    public ColumnRole RoleAt(int column) => column >= 0 && column < Roles.Count ? Roles[column] : ColumnRole.Ignore;

    /// <summary>
    /// Returns the leftmost column with the role, or -1.
    /// </summary>
    public int IndexOf(ColumnRole role)
    {
        for (var index = 0; index < Roles.Count; index++)
        {
            if (Roles[index] == role)
            {
                return index;
            }
        }

        return -1;
    }
}
