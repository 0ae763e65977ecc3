using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using CutPlanner.Domain;
using CutPlanner.IO.Resources;

namespace CutPlanner.IO.Projects;

/// <summary>
/// Reads and writes a cutting task as an editable CutPlanner project file.
/// </summary>
public static class ProjectFile
{
    /// <summary>The file extension used for CutPlanner projects.</summary>
    public const string Extension = ".cutplan";

    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>
    /// Serialises a cutting task as a project file, including its settings and display unit.
    /// </summary>
    /// <param name="task">The task to serialise.</param>
    /// <param name="name">The optional human-readable project name.</param>
    /// <returns>The project file as text.</returns>
    public static string Serialize(CuttingTask task, string? name = null) =>
        JsonSerializer.Serialize(ToDocument(task, name), Options);

    /// <summary>
    /// Reads a cutting task from project-file text.
    /// </summary>
    /// <param name="json">The project file as text.</param>
    /// <returns>The cutting task described by the file.</returns>
    /// <exception cref="ProjectFormatException">The text is damaged or empty.</exception>
    public static CuttingTask Deserialize(string json)
    {
        // Declared outside the try block so that the parsed result can still be used once the
        // catch has been passed.
        ProjectDocument? document;

        try
        {
            // The input text "null" parses without error to a null document, which is handled
            // below rather than here.
            document = JsonSerializer.Deserialize<ProjectDocument>(json, Options);
        }
        catch (JsonException exception)
        {
            // Only JsonException is caught; the parser's message, which can include the JSON path
            // of the problem, is placed into the localized damaged-file text.
            throw new ProjectFormatException(
                string.Format(CultureInfo.CurrentCulture, Strings.ProjectFileDamaged, exception.Message));
        }

        // A null document here means the whole file was the JSON literal null.
        if (document is null)
            throw new ProjectFormatException(Strings.ProjectFileEmpty);

        // A section that is the JSON literal null is damage as well, named by its path.
        var nullSection = document.Settings is null ? "settings" : document.Materials is null ? "materials"
            : document.Parts is null ? "parts" : document.Stock is null ? "stock" : null;
        // The sections are tested in the order settings, materials, parts, stock, and only the
        // first null one is reported. For example, a null parts section gives the detail "$.parts:
        // null".
        if (nullSection is not null)
            throw new ProjectFormatException(string.Format(CultureInfo.CurrentCulture,
                Strings.ProjectFileDamaged, $"$.{nullSection}: null"));

        // Only a newer schema version is refused; any version equal to or lower than the current
        // one is loaded by the same mapping.
        if (document.SchemaVersion > ProjectDocument.CurrentSchemaVersion)
            throw new ProjectFormatException(string.Format(CultureInfo.CurrentCulture,
                Strings.ProjectFileNewer, document.SchemaVersion));

        // ToTask dereferences all four sections without checking them, so the null checks above
        // must run first.
        return ToTask(document);
    }

    /// <summary>
    /// Saves a cutting task to a project file.
    /// </summary>
    public static async Task SaveAsync(CuttingTask task, string path, string? name = null,
        CancellationToken cancellationToken = default) =>
        await File.WriteAllTextAsync(path, Serialize(task, name), cancellationToken);

    /// <summary>
    /// Reads a cutting task from a project file.
    /// </summary>
    public static async Task<CuttingTask> LoadAsync(string path,
        CancellationToken cancellationToken = default) =>
        Deserialize(await File.ReadAllTextAsync(path, cancellationToken));

    /// <summary>
    /// Only a budget that is set is converted, and the int cast drops any fraction of a
    /// millisecond: 1500.7 ms is stored as 1500. A material without an override writes null for all
    /// four of its lengths.
    /// </summary>
    private static ProjectDocument ToDocument(CuttingTask task, string? name) => new()
    {
        Name = name,
        Settings = new SettingsDocument
        {
            Kerf = task.Settings.Kerf.Millimetres,
            TrimStart = task.Settings.TrimStart.Millimetres,
            TrimEnd = task.Settings.TrimEnd.Millimetres,
            MinUsableRemnant = task.Settings.MinUsableRemnant.Millimetres,
            Goal = task.Settings.Goal,
            Effort = task.Settings.Effort,
            TimeBudgetMilliseconds = task.Settings.TimeBudget is { } budget
                ? (int)budget.TotalMilliseconds
                : null,
            DisplayUnit = task.Settings.DisplayUnit,
            PreferRemnants = task.Settings.PreferRemnants,
        },
        Materials = [.. task.Materials.Select(material => new MaterialDocument
        {
            Id = material.Id,
            Name = material.Name,
            Kerf = material.Settings?.Kerf?.Millimetres,
            TrimStart = material.Settings?.TrimStart?.Millimetres,
            TrimEnd = material.Settings?.TrimEnd?.Millimetres,
            MinUsableRemnant = material.Settings?.MinUsableRemnant?.Millimetres,
        })],
        Parts = [.. task.Parts.Select(part => new PartDocument
        {
            Length = part.Length.Millimetres,
            Quantity = part.Quantity,
            Label = part.Label,
            MaterialId = part.MaterialId,
            Priority = part.Priority,
            AngleLeft = part.AngleLeft,
            AngleRight = part.AngleRight,
        })],
        Stock = [.. task.Stock.Select(stock => new StockDocument
        {
            Length = stock.Length.Millimetres,
            Quantity = stock.Quantity,
            Price = stock.Price,
            Priority = stock.Priority,
            IsRemnant = stock.IsRemnant,
            Label = stock.Label,
            MaterialId = stock.MaterialId,
        })],
    };

    /// <summary>
    /// Lengths are read back from millimetres, and a missing time budget stays null, which keeps it
    /// distinct from a zero budget.
    /// </summary>
    private static CuttingTask ToTask(ProjectDocument document) => new()
    {
        Settings = new CuttingSettings
        {
            Kerf = Length.FromMillimetres(document.Settings.Kerf),
            TrimStart = Length.FromMillimetres(document.Settings.TrimStart),
            TrimEnd = Length.FromMillimetres(document.Settings.TrimEnd),
            MinUsableRemnant = Length.FromMillimetres(document.Settings.MinUsableRemnant),
            Goal = document.Settings.Goal,
            Effort = document.Settings.Effort,
            TimeBudget = document.Settings.TimeBudgetMilliseconds is { } milliseconds
                ? TimeSpan.FromMilliseconds(milliseconds)
                : null,
            DisplayUnit = document.Settings.DisplayUnit,
            PreferRemnants = document.Settings.PreferRemnants,
        },
        Materials =
        [
            .. document.Materials.Select(material => new Material
            {
                Id = material.Id,
                Name = material.Name,
                Settings = ToOverride(material),
            })
        ],
        Parts =
        [
            .. document.Parts.Select(part => new Part
            {
                Length = Length.FromMillimetres(part.Length),
                Quantity = part.Quantity,
                Label = part.Label,
                MaterialId = part.MaterialId,
                Priority = part.Priority,
                AngleLeft = part.AngleLeft,
                AngleRight = part.AngleRight,
            })
        ],
        Stock =
        [
            .. document.Stock.Select(stock => new StockItem
            {
                Length = Length.FromMillimetres(stock.Length),
                Quantity = stock.Quantity,
                Price = stock.Price,
                Priority = stock.Priority,
                IsRemnant = stock.IsRemnant,
                Label = stock.Label,
                MaterialId = stock.MaterialId,
            })
        ],
    };

    /// <summary>
    /// The material's override — or <see langword="null"/>, meaning the task's settings apply.
    /// </summary>
    private static MaterialSettingsOverride? ToOverride(MaterialDocument material) =>
        material is { Kerf: null, TrimStart: null, TrimEnd: null, MinUsableRemnant: null }
            ? null
            : new MaterialSettingsOverride
            {
                Kerf = ToLength(material.Kerf),
                TrimStart = ToLength(material.TrimStart),
                TrimEnd = ToLength(material.TrimEnd),
                MinUsableRemnant = ToLength(material.MinUsableRemnant),
            };

    /// <summary>
    /// A null value stays null, which in a material override means that field falls back to the
    /// task's setting.
    /// </summary>
    private static Length? ToLength(decimal? value) =>
        value is null ? null : Length.FromMillimetres(value.Value);
}
