namespace CutPlanner.Domain;

/// <summary>Параметры расчёта: пропил, торцовка, деловой остаток, цель и время на поиск.</summary>
public sealed record CuttingSettings
{
    public Length Kerf { get; init; } = Length.FromMillimetres(3m);

    public Length TrimStart { get; init; } = Length.Zero;

    public Length TrimEnd { get; init; } = Length.Zero;

    /// <summary>С какой длины хвост считается деловым остатком, а не отходом.</summary>
    public Length MinUsableRemnant { get; init; } = Length.FromMillimetres(300m);

    public OptimizationGoal Goal { get; init; }

    public OptimizationEffort Effort { get; init; } = OptimizationEffort.Balanced;

    /// <summary>Явно заданное время на поиск; <see langword="null"/> — по уровню <see cref="Effort"/>.</summary>
    public TimeSpan? TimeBudget { get; init; }

    public LengthUnit DisplayUnit { get; init; }

    public bool PreferRemnants { get; init; } = true;

    public TimeSpan EffectiveBudget => TimeBudget ?? Effort.DefaultBudget();
}
