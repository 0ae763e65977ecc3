using System.Collections.Generic;
using System.Linq;

namespace CutPlanner.Domain;

/// <summary>Задача раскроя: общие настройки, материалы, детали и заготовки в наличии.</summary>
public sealed record CuttingTask
{
    /// <summary>
    /// SettingsFor layers material-specific settings over this shared instance.
    /// </summary>
    public CuttingSettings Settings { get; init; } = new();

    public IReadOnlyList<Material> Materials { get; init; } = [];

    public IReadOnlyList<Part> Parts { get; init; } = [];

    public IReadOnlyList<StockItem> Stock { get; init; } = [];

    /// <summary>Настройки материала поверх общих настроек; если материал не найден — общие настройки.</summary>
    public CuttingSettings SettingsFor(string materialId) =>
        Materials.FirstOrDefault(m => m.Id == materialId)?.Settings?.ApplyTo(Settings) ?? Settings;

    /// <summary>
    /// This falls back to the raw id when no material matches or its Name is null. With duplicate
    /// ids, the first one wins.
    /// </summary>
    public string DisplayNameFor(string materialId) =>
        Materials.FirstOrDefault(m => m.Id == materialId)?.Name ?? materialId;
}
