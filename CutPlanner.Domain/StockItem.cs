namespace CutPlanner.Domain;

/// <summary>Заготовка на складе: хлыст заданной длины или деловой остаток.</summary>
public sealed record StockItem
{
    public required Length Length { get; init; }

    /// <summary>Сколько штук есть; <see langword="null"/> — без ограничения.</summary>
    public int? Quantity { get; init; }

    public decimal Price { get; init; }

    /// <summary>Чем меньше число, тем раньше берётся заготовка.</summary>
    public int Priority { get; init; }

    /// <summary>Обрезок с прошлого заказа.</summary>
    public bool IsRemnant { get; init; }

    public string? Label { get; init; }

    public string MaterialId { get; init; } = "default";

    public bool IsUnlimited => Quantity is null;

    public bool IsInStock => IsUnlimited || Quantity > 0;
}
