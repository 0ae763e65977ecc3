/*
 * Checks how a task resolves the settings for each material, and how the optimiser's time budget
 * follows from the effort level. Defaults are pinned down as well as overrides.
 */
using CutPlanner.Domain;

namespace CutPlanner.Tests.Domain;

public class SettingsTests
{
    [Fact]
    public void MaterialOverrideReplacesOnlyTheValuesItSets()
    {
        var task = new CuttingTask
        {
            Settings = new CuttingSettings { TrimStart = Length.FromMillimetres(10m) },
            Materials =
            [
                new Material
                {
                    Id = "wood",
                    Name = "Брус",
                    Settings = new MaterialSettingsOverride { Kerf = Length.FromMillimetres(4.5m) },
                },
            ],
        };

        // The wood material's own Kerf wins, the task's TrimStart shows through, and the
        // MinUsableRemnant nobody set stays at its 300 mm default.
        var wood = task.SettingsFor("wood");

        Assert.Equal(4.5m, wood.Kerf.Millimetres);
        Assert.Equal(10m, wood.TrimStart.Millimetres);
        Assert.Equal(300m, wood.MinUsableRemnant.Millimetres);
        // An unknown material id gets back the very same task settings instance, and its display
        // name falls back to the id.
        Assert.Same(task.Settings, task.SettingsFor("steel"));
        Assert.Equal("Брус", task.DisplayNameFor("wood"));
        Assert.Equal("steel", task.DisplayNameFor("steel"));
    }

    [Fact]
    public void EffectiveBudgetFollowsTheEffortUnlessATimeIsSet()
    {
        Assert.Equal(TimeSpan.FromMilliseconds(500), new CuttingSettings().EffectiveBudget);
        // Fast means no search time, and default settings give 500 ms. An explicit TimeBudget
        // beats even Maximum effort.
        Assert.Equal(TimeSpan.Zero, new CuttingSettings { Effort = OptimizationEffort.Fast }.EffectiveBudget);
        var fixedTime = new CuttingSettings { Effort = OptimizationEffort.Maximum, TimeBudget = TimeSpan.FromSeconds(1) };
        Assert.Equal(TimeSpan.FromSeconds(1), fixedTime.EffectiveBudget);
    }
}
