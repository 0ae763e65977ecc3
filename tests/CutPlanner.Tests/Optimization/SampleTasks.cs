/*
 * Builds the sample task used by the optimiser and export tests: 19 parts in three lengths of the
 * default material. Stock is 6000 mm bars priced at 1250 with no quantity set, plus a single 2830
 * mm remnant. Cuts use a 3 mm kerf and 10 mm trims at both ends.
 */
using CutPlanner.Domain;

namespace CutPlanner.Tests.Optimization;

/// <summary>The program's sample project as a task: the shape most jobs start from.</summary>
internal static class SampleTasks
{
    public static Length Mm(decimal value) => Length.FromMillimetres(value);

    /// <summary>
    /// Callers vary only goal and effort. Without arguments the task uses MinimizeWaste at Balanced
    /// effort.
    /// </summary>
    public static CuttingTask Sample(OptimizationGoal goal = OptimizationGoal.MinimizeWaste,
        OptimizationEffort effort = OptimizationEffort.Balanced) => new()
    {
        Settings = new CuttingSettings
        {
            Kerf = Mm(3m), TrimStart = Mm(10m), TrimEnd = Mm(10m), Goal = goal, Effort = effort,
        },
        Parts =
        [
            new Part { Length = Mm(2400m), Quantity = 3, Label = "Балка" },
            new Part { Length = Mm(1200m), Quantity = 4, Label = "Стойка" },
            new Part { Length = Mm(850m), Quantity = 12, Label = "Перемычка" },
        ],
        Stock =
        [
            new StockItem { Length = Mm(6000m), Price = 1250m },
            new StockItem { Length = Mm(2830m), Quantity = 1, IsRemnant = true },
        ],
    };
}
