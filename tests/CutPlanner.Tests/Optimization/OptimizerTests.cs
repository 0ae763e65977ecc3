/*
 * Exercises BudgetedOptimizer on the sample task and on small hand-built tasks. Run returns the
 * plan along with its attempt count and whether it is proven optimal, while Optimize returns only
 * the plan. The tests check that every goal and effort places all parts, that lengths add up under
 * kerf and trims, that unplaced parts carry a reason and quantity, and that identical bars are
 * grouped into repetitions.
 */
using CutPlanner.Domain;
using CutPlanner.Optimization;
using static CutPlanner.Tests.Optimization.SampleTasks;

namespace CutPlanner.Tests.Optimization;

public class OptimizerTests
{
    [Fact]
    public void EveryGoalAndEffortPlansTheSampleCompletely()
    {
        // Enum.GetValues covers every combination of goal and effort, so a newly added value is
        // tested too.
        foreach (var goal in Enum.GetValues<OptimizationGoal>())
        {
            foreach (var effort in Enum.GetValues<OptimizationEffort>())
            {
                var task = Sample(goal, effort);
                // The longer budgets are capped so the suite stays short; the effort still picks
                // the exact search.
                if (effort > OptimizationEffort.Balanced)
                    task = task with { Settings = task.Settings with { TimeBudget = TimeSpan.FromMilliseconds(300) } };

                var run = new BudgetedOptimizer().Run(task);

                var plan = run.Plan;
                Assert.True(plan.IsComplete, $"{goal}/{effort}");
                // 19 is the sample's 3 + 4 + 12 parts. A layout's parts count once per repetition.
                var placed = plan.Layouts.Sum(layout => layout.Parts.Count * layout.Repetitions);
                Assert.Equal(19, placed);
                var stats = plan.Statistics;
                // Every millimetre of stock must be accounted for as used, waste or usable
                // remnant.
                Assert.Equal(stats.TotalStockLength.Millimetres,
                    stats.UsedLength.Millimetres + stats.WasteLength.Millimetres + stats.UsableRemnantLength.Millimetres);
                Assert.Equal(plan.Layouts.Sum(layout => layout.Repetitions), stats.StockCount);
                // The sample's one 2830 mm remnant has quantity 1, so at most one layout may use
                // it.
                Assert.True(plan.Layouts.Count(layout => layout.Stock.IsRemnant) <= 1);
                Assert.All(plan.Layouts.SelectMany(layout => layout.Parts),
                    placedPart => Assert.True(placedPart.End.Millimetres <= 6000m - 10m));
                // Fast must make exactly one attempt, and every other effort a different number.
                Assert.Equal(effort == OptimizationEffort.Fast, run.Attempts == 1);
            }
        }
    }

    [Fact]
    public void ThoroughSearchProvesTheOptimumOnUnlimitedStock()
    {
        var task = Sample(OptimizationGoal.MinimizeStockCount, OptimizationEffort.Thorough);
        // Only the 6000 mm item, which has no quantity set, is kept, so bars are unlimited.
        task = task with { Stock = [task.Stock[0]] };

        var run = new BudgetedOptimizer().Run(task);

        Assert.True(run.ProvenOptimal);
        Assert.True(run.Plan.IsComplete);
        // 3 × 2400 + 4 × 1200 + 12 × 850 = 22 200 mm cannot fit on fewer than four 5980 mm bars.
        Assert.Equal(4, run.Plan.Statistics.StockCount);
    }

    [Fact]
    public void LimitedStockIsNeverProvenOptimal()
    {
        // Both stock items are kept, so the single remnant keeps stock limited. The new settings
        // drop the sample's kerf and trims and cap the search at 600 ms.
        var run = new BudgetedOptimizer().Run(Sample(OptimizationGoal.MinimizeStockCount, OptimizationEffort.Thorough)
            with { Settings = new CuttingSettings { Goal = OptimizationGoal.MinimizeStockCount, Effort = OptimizationEffort.Thorough, TimeBudget = TimeSpan.FromMilliseconds(600) } });

        Assert.True(run.Plan.IsComplete);
        Assert.False(run.ProvenOptimal);
    }

    [Fact]
    public void UnplacedPartsCarryTheirReason()
    {
        // Each part triggers one reason: 7000 mm exceeds the only bar, five 2000 mm parts share
        // one 6000 mm bar, and the steel part has no stock of its material.
        var task = new CuttingTask
        {
            Settings = new CuttingSettings { Effort = OptimizationEffort.Fast },
            Parts =
            [
                new Part { Length = Mm(7000m), Label = "длинная" },
                new Part { Length = Mm(2000m), Quantity = 5 },
                new Part { Length = Mm(500m), MaterialId = "steel" },
            ],
            Stock = [new StockItem { Length = Mm(6000m), Quantity = 1 }],
        };

        var plan = new BudgetedOptimizer().Optimize(task);

        Assert.False(plan.IsComplete);
        var reasons = plan.Unplaced.ToDictionary(unplaced => unplaced.Part.Length.Millimetres);
        Assert.Equal(UnplacedReason.LongerThanStock, reasons[7000m].Reason);
        Assert.Equal(UnplacedReason.OutOfStock, reasons[2000m].Reason);
        // Three parts stay out: with 3 mm kerf, three 2000 mm parts need 2000 × 3 + 3 × 2 = 6006
        // mm, more than the bar.
        Assert.Equal(3, reasons[2000m].Quantity);
        Assert.Equal(UnplacedReason.NoStockForMaterial, reasons[500m].Reason);
        Assert.Single(plan.Layouts);
    }

    [Fact]
    public void KerfAndRemnantAreCountedAsTheSawLeavesThem()
    {
        var task = new CuttingTask
        {
            Settings = new CuttingSettings { Effort = OptimizationEffort.Fast },
            Parts = [new Part { Length = Mm(1000m) }, new Part { Length = Mm(1500m) }],
            Stock = [new StockItem { Length = Mm(3000m), Quantity = 1 }],
        };

        var layout = Assert.Single(new BudgetedOptimizer().Optimize(task).Layouts);

        // 3000 − 1500 − 1000 − 3 between the parts = 497; one more kerf cuts the remnant off.
        Assert.Equal(494m, layout.UsableRemnant.Millimetres);
        // Waste is just the two 3 mm kerfs. The two cuts are the one between the parts and the one
        // freeing the remnant.
        Assert.Equal(6m, layout.Waste.Millimetres);
        Assert.Equal(2, layout.Cuts);
        // Longer parts come first: the 1000 mm part starts after 1500 mm plus one 3 mm kerf.
        Assert.Equal(new[] { 0m, 1503m }, layout.Parts.Select(part => part.Offset.Millimetres));

        // With a 500 mm minimum, the 497 mm tail is too short to keep. No closing cut is counted,
        // so waste is 497 + 3 = 500 mm.
        var shortRemnant = task with { Settings = task.Settings with { MinUsableRemnant = Mm(500m) } };
        var scrap = Assert.Single(new BudgetedOptimizer().Optimize(shortRemnant).Layouts);
        Assert.Equal(Length.Zero, scrap.UsableRemnant);
        Assert.Equal(500m, scrap.Waste.Millimetres);
    }

    [Fact]
    public void IdenticalBarsAreGroupedIntoRepetitions()
    {
        // With zero kerf, two 3000 mm parts fill a 6000 mm bar exactly. Six parts then give three
        // identical bars in one pattern, a cost of 3 × 10 and 100% utilisation.
        var task = new CuttingTask
        {
            Settings = new CuttingSettings { Effort = OptimizationEffort.Fast, Kerf = Length.Zero },
            Parts = [new Part { Length = Mm(3000m), Quantity = 6 }],
            Stock = [new StockItem { Length = Mm(6000m), Price = 10m }],
        };

        var plan = new BudgetedOptimizer().Optimize(task);

        var layout = Assert.Single(plan.Layouts);
        Assert.Equal(3, layout.Repetitions);
        Assert.Equal(3, plan.Statistics.StockCount);
        Assert.Equal(1, plan.Statistics.PatternCount);
        Assert.Equal(30m, plan.Statistics.TotalCost);
        Assert.Equal(100m, plan.Statistics.UtilizationPercent);
    }
}
