using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CutPlanner.IO.Import;

namespace CutPlanner.App.ViewModels;

/// <summary>Роль столбца, которую можно назначить вручную.</summary>
public sealed record RoleOption(ColumnRole Value, string Title);

/// <summary>Куда вносить строки из импорта.</summary>
public sealed record TargetOption(ImportTarget Value, string Title);

/// <summary>Один столбец импортируемой таблицы с выбранной ролью.</summary>
public sealed partial class ColumnMappingRow : ObservableObject
{
    /// <summary>
    /// Role raises change notifications when it is reassigned. Detected and Marker are init-only,
    /// so they keep the automatic verdict after a manual change.
    /// </summary>
    [ObservableProperty] private ColumnRole role;

    /// <summary>
    /// This is the column's position in the imported table, fixed for the row's lifetime.
    /// </summary>
    public required int Index { get; init; }

    public required string Title { get; init; }

    public required string Sample { get; init; }

    /// <summary>Роль определена автоматически с достаточной уверенностью.</summary>
    public bool Detected { get; init; }

    /// <summary>✓ — столбец распознан сам; ? — нужно указать вручную.</summary>
    public string Marker => Detected ? "✓" : "?";
}
