namespace CutPlanner.Domain;

/// <summary>Цель оптимизации.</summary>
public enum OptimizationGoal
{
    /// <summary>Меньше всего отходов.</summary>
    MinimizeWaste,

    /// <summary>Меньше всего остатков.</summary>
    MinimizeRemnants,

    /// <summary>Меньше заготовок.</summary>
    MinimizeStockCount,

    /// <summary>Меньше резов.</summary>
    MinimizeCuts,

    /// <summary>Самый дешёвый вариант.</summary>
    MinimizeCost,

    /// <summary>Меньше разных раскладок.</summary>
    MinimizePatterns,
}

/// <summary>Насколько тщательно искать лучший раскрой.</summary>
public enum OptimizationEffort
{
    /// <summary>Быстрый поиск.</summary>
    Fast,
    /// <summary>Баланс скорости и качества.</summary>
    Balanced,
    /// <summary>Тщательный поиск — лучше, но медленнее.</summary>
    Thorough,
    /// <summary>Самый тщательный поиск.</summary>
    Maximum,
}

/// <summary>Сторона детали, по которой ведётся измерение.</summary>
public enum MeasuredSide
{
    /// <summary>Большая сторона.</summary>
    Longest,

    /// <summary>Меньшая сторона.</summary>
    Shortest,
}

/// <summary>
/// Each reason separates a different situation: no stock of the part's material at all, stock that
/// is never long enough, and stock that ran out.
/// </summary>
public enum UnplacedReason
{
    /// <summary>Для материала детали нет заготовок.</summary>
    NoStockForMaterial,
    /// <summary>Деталь длиннее любой заготовки в наличии.</summary>
    LongerThanStock,
    /// <summary>Заготовки закончились.</summary>
    OutOfStock,
}
