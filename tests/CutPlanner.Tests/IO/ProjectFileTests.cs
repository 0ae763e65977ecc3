/*
 * Checks the project file format and the session store. A task with settings, material overrides
 * and optional fields set must survive a save and load unchanged. Broken JSON must end in
 * ProjectFormatException with a readable message. A session written to a folder must be restored
 * by a new SessionStore, and a damaged session file must load as null.
 */
using CutPlanner.Domain;
using CutPlanner.IO.Projects;
using static CutPlanner.Tests.Optimization.SampleTasks;

namespace CutPlanner.Tests.IO;

public class ProjectFileTests
{
    /// <summary>
    /// Sets non-default values on the fields the tests compare, including angles, priorities,
    /// prices and a remnant, so a field that is dropped or misread breaks round-trip equality.
    /// </summary>
    private static CuttingTask RichTask() => new()
    {
        Settings = new CuttingSettings
        {
            Kerf = Mm(2.5m), TrimStart = Mm(10m), TrimEnd = Mm(5m), MinUsableRemnant = Mm(400m),
            Goal = OptimizationGoal.MinimizeCost, Effort = OptimizationEffort.Thorough,
            TimeBudget = TimeSpan.FromMilliseconds(1500), DisplayUnit = LengthUnit.Inch, PreferRemnants = false,
        },
        Materials =
        [
            new Material { Id = "wood", Name = "Брус 50×50", Settings = new MaterialSettingsOverride { Kerf = Mm(4m) } },
            new Material { Id = "steel", Name = "Труба 20×20" },
        ],
        Parts =
        [
            new Part { Length = Mm(1200.5m), Quantity = 4, Label = "Стойка", MaterialId = "wood", AngleLeft = 45m },
            new Part { Length = Mm(800m), Quantity = 2, MaterialId = "steel", Priority = 2, AngleRight = 30m },
        ],
        Stock =
        [
            new StockItem { Length = Mm(6000m), Price = 900m, MaterialId = "wood" },
            new StockItem { Length = Mm(3000m), Quantity = 5, Price = 450.5m, Priority = 1, MaterialId = "steel", Label = "склад" },
            new StockItem { Length = Mm(1500m), Quantity = 1, IsRemnant = true, MaterialId = "steel" },
        ],
    };

    [Fact]
    public async Task SavedProjectLoadsBackEqual()
    {
        using var folder = new TempFolder();
        var task = RichTask();
        var path = folder.File("проект" + ProjectFile.Extension);

        await ProjectFile.SaveAsync(task, path, "Навес");
        var loaded = await ProjectFile.LoadAsync(path);

        // Assert.Equal compares each collection element by element in order, so the loaded lists
        // must keep their order.
        Assert.Equal(task.Settings, loaded.Settings);
        Assert.Equal(task.Materials, loaded.Materials);
        Assert.Equal(task.Parts, loaded.Parts);
        Assert.Equal(task.Stock, loaded.Stock);
        Assert.Equal(4m, loaded.SettingsFor("wood").Kerf.Millimetres);
        Assert.Contains("\"name\": \"Навес\"", await File.ReadAllTextAsync(path));
    }

    [Theory]
    [InlineData("", "повреждён")]
    [InlineData("{ \"parts\": [ { \"length\": ", "повреждён")]
    [InlineData("null", "пуст")]
    [InlineData("{ \"schemaVersion\": 2 }", "новой версией")]
    public void UnreadableFilesEndInProjectFormatException(string json, string message)
    {
        var failure = Assert.Throws<ProjectFormatException>(() => ProjectFile.Deserialize(json));
        Assert.Contains(message, failure.Message);
    }

    [Fact]
    public void SessionComesBackInANewStoreAndDamageLoadsAsNone()
    {
        using var folder = new TempFolder();
        var project = folder.File("навес.cutplan");
        File.WriteAllText(project, ProjectFile.Serialize(RichTask()));
        // Each SessionStore is created anew, so the restore can rely only on what the first store
        // wrote into the folder.
        new SessionStore(folder.Path).Save(new SessionState
        {
            Task = RichTask(), ProjectPath = project, HasUnsavedChanges = true,
        });

        var restored = new SessionStore(folder.Path).TryLoad();

        Assert.NotNull(restored);
        Assert.Equal(RichTask().Parts, restored.Task.Parts);
        Assert.Equal(project, restored.ProjectPath);
        Assert.True(restored.HasUnsavedChanges);
        Assert.False(restored.IsSample);

        // session.cutplan is the file the store keeps in its folder. Broken JSON there must make
        // TryLoad return null instead of throwing.
        File.WriteAllText(folder.File("session.cutplan"), "{ damaged");
        Assert.Null(new SessionStore(folder.Path).TryLoad());

        // Clear deletes the session file, after which there is nothing to load.
        new SessionStore(folder.Path).Clear();
        Assert.False(File.Exists(folder.File("session.cutplan")));
        Assert.Null(new SessionStore(folder.Path).TryLoad());
    }
}
