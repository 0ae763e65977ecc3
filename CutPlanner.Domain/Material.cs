namespace CutPlanner.Domain;

/// <summary>Материал, из которого режут детали, с собственными настройками или без них.</summary>
public sealed record Material
{
    public required string Id { get; init; }

    public string? Name { get; init; }

    /// <summary><see langword="null"/> — действуют общие настройки задачи.</summary>
    public MaterialSettingsOverride? Settings { get; init; }
}

/// <summary>Настройки материала, заменяющие общие; незаданное значение берётся из общих.</summary>
public sealed record MaterialSettingsOverride
{
    public Length? Kerf { get; init; }

    public Length? TrimStart { get; init; }

    public Length? TrimEnd { get; init; }

    public Length? MinUsableRemnant { get; init; }

    public CuttingSettings ApplyTo(CuttingSettings settings) => settings with
    {
        Kerf = Kerf ?? settings.Kerf,
        TrimStart = TrimStart ?? settings.TrimStart,
        TrimEnd = TrimEnd ?? settings.TrimEnd,
        MinUsableRemnant = MinUsableRemnant ?? settings.MinUsableRemnant,
    };
}
