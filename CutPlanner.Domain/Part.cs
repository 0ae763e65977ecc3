namespace CutPlanner.Domain;

/// <summary>Деталь заказа: длина, количество, метка, материал, приоритет и углы запила.</summary>
public sealed record Part
{
    public required Length Length { get; init; }

    public int Quantity { get; init; } = 1;

    public string? Label { get; init; }

    public string MaterialId { get; init; } = "default";

    /// <summary>Чем меньше число, тем раньше деталь раскладывается среди деталей той же длины.</summary>
    public int Priority { get; init; }

    /// <summary>Угол запила слева в градусах; 90 — прямой рез.</summary>
    public decimal AngleLeft { get; init; } = 90m;

    /// <summary>Угол запила справа в градусах; 90 — прямой рез.</summary>
    public decimal AngleRight { get; init; } = 90m;
}
