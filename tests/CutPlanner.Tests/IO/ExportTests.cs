/*
 * Plans the sample task at Fast effort and checks each exporter's output. The Excel workbook is
 * read back with ClosedXML, the CSV cut list is checked both as a string and as a file, and the
 * PDF goes through the external pdftotext and pdfinfo tools. Files are written to a TempFolder
 * that is deleted on dispose. The CSV test switches the current culture and restores it in
 * finally, so later tests keep their culture.
 */
using System.Diagnostics;
using ClosedXML.Excel;
using CutPlanner.Domain;
using CutPlanner.IO.Export;
using CutPlanner.Optimization;
using static CutPlanner.Tests.Optimization.SampleTasks;

namespace CutPlanner.Tests.IO;

public class ExportTests
{
    /// <summary>
    /// Fast effort keeps planning short. The task is returned alongside the plan because every
    /// exporter takes both.
    /// </summary>
    private static (CuttingPlan Plan, CuttingTask Task) PlannedSample()
    {
        var task = Sample(effort: OptimizationEffort.Fast);
        return (new BudgetedOptimizer().Optimize(task), task);
    }

    [Fact]
    public void WorkbookHasItsSixSheetsWithTheirRows()
    {
        using var folder = new TempFolder();
        var (plan, task) = PlannedSample();
        var path = folder.File("раскрой.xlsx");

        ExcelExporter.Save(plan, task, path);

        using var workbook = new XLWorkbook(path);
        // Sheet order is checked exactly. Map and cut-list row counts are the layouts or placed
        // parts plus one header row.
        Assert.Equal(["Задание", "Карты", "Список резов", "Сводка", "Остатки", "Закупка"],
            workbook.Worksheets.Select(sheet => sheet.Name));
        var taskSheet = workbook.Worksheet("Задание");
        Assert.Equal(("Длина", "Количество"), (taskSheet.Cell(1, 1).GetString(), taskSheet.Cell(1, 2).GetString()));
        // The first task row holds the sample's first part, 2400 × 3.
        Assert.Equal((2400, 3), (taskSheet.Cell(2, 1).GetValue<int>(), taskSheet.Cell(2, 2).GetValue<int>()));
        Assert.Equal(plan.Layouts.Count + 1, workbook.Worksheet("Карты").LastRowUsed()!.RowNumber());
        Assert.Equal(plan.Layouts.Sum(layout => layout.Parts.Count) + 1,
            workbook.Worksheet("Список резов").LastRowUsed()!.RowNumber());
        var purchase = workbook.Worksheet("Закупка");
        // Only new bars are bought: remnant layouts are left out, and each layout counts once per
        // repetition. The total is that count times the sample's price of 1250.
        var bought = plan.Layouts.Where(layout => !layout.Stock.IsRemnant).Sum(layout => layout.Repetitions);
        Assert.Equal(bought, purchase.Cell(2, 3).GetValue<int>());
        Assert.Equal(bought * 1250m, purchase.Cell(2, 5).GetValue<decimal>());
    }

    [Fact]
    public void CutListHasALinePerPlacedPartWithItsStop()
    {
        var (plan, task) = PlannedSample();

        var lines = CsvExporter.BuildCutList(plan, task, new CsvOptions()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);

        // By default the delimiter is a semicolon. The first layout is pattern A, and the last
        // column, the stop, holds the part's end.
        Assert.Equal("Схема;Повторов;Материал;Заготовка;№;Длина;Метка;Смещение;Упор", lines[0]);
        Assert.Equal(plan.Layouts.Sum(layout => layout.Parts.Count), lines.Length - 1);
        var first = plan.Layouts[0].Parts[0];
        Assert.StartsWith($"A;{plan.Layouts[0].Repetitions};default;", lines[1]);
        Assert.EndsWith($";1;{first.Part.Length};{first.Part.Label};{first.Offset};{first.End}", lines[1]);

        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // A Russian culture writes decimals with a comma, which clashes with a ',' delimiter.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
        try
        {
            var inches = CsvExporter.BuildCutList(plan, task, new CsvOptions { Delimiter = ',', Unit = LengthUnit.Inch });
            // 2400 mm is 94,49 inches: the culture's decimal comma is quoted where ',' delimits.
            Assert.Contains("\"94,49\"", inches);
            // Once quoted commas are respected, every row must still split into nine cells, the
            // header's column count.
            Assert.All(inches.Split("\r\n", StringSplitOptions.RemoveEmptyEntries),
                line => Assert.Equal(9, SplitQuoted(line).Count));
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public async Task CsvFileIsWrittenWithAByteOrderMark()
    {
        using var folder = new TempFolder();
        var (plan, task) = PlannedSample();
        var path = folder.File("резы.csv");

        // The file must begin with the UTF-8 byte order mark before the header text.
        await CsvExporter.SaveCutListAsync(plan, task, path, new CsvOptions());

        var bytes = await File.ReadAllBytesAsync(path);
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes[..3]);
        Assert.StartsWith("Схема;", await File.ReadAllTextAsync(path));
    }

    [Fact]
    public void PdfHoldsEveryLayoutWithItsStopsAndTheSettings()
    {
        using var folder = new TempFolder();
        // The 7000 mm part is longer than the 6000 mm bar, so it must appear under the unplaced
        // heading. The 40 extra strips add layouts for the multi-page check at the end.
        var task = Sample(effort: OptimizationEffort.Fast) with
        {
            Parts = [.. Sample().Parts, new Part { Length = Mm(7000m), Label = "Слишком длинная" },
                new Part { Length = Mm(500m), Quantity = 40, Label = "Планка" }],
        };
        var plan = new BudgetedOptimizer().Optimize(task);
        var path = folder.File("карты.pdf");

        PdfExporter.Save(plan, task, path, "Навес");

        var text = PdfText(path);
        Assert.Contains("Карты раскроя — Навес", text);
        Assert.Contains("Параметры расчёта", text);
        Assert.Contains("Не размещено", text);
        Assert.Contains("Слишком длинная", text);
        Assert.Contains(", остаток", text);
        // Each layout is titled with the pattern name for its index. Each placed part's stop, its
        // end, must appear somewhere in the text.
        for (var index = 0; index < plan.Layouts.Count; index++)
            Assert.Contains($"Схема {CutListRow.PatternName(index)}", text);
        Assert.All(plan.Layouts.SelectMany(layout => layout.Parts), part => Assert.Contains(part.End.ToString(), text));
        Assert.True(PdfPages(path) > 1);
    }

    /// <summary>
    /// -layout keeps the page's column arrangement, and the trailing "-" sends the text to standard
    /// output.
    /// </summary>
    private static string PdfText(string path) => Run("pdftotext", $"-layout \"{path}\" -");

    /// <summary>
    /// Takes the number after pdfinfo's six-character "Pages:" prefix.
    /// </summary>
    private static int PdfPages(string path) =>
        int.Parse(Run("pdfinfo", $"\"{path}\"").Split('\n').First(line => line.StartsWith("Pages:"))[6..].Trim());

    /// <summary>
    /// Reads all output before WaitForExit so a full output pipe cannot stall the tool. A nonzero
    /// exit code fails the test.
    /// </summary>
    private static string Run(string program, string arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true })!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    /// <summary>
    /// A quote toggles the quoted state and is dropped, and a comma splits only outside quotes. For
    /// "94,49",x it returns 94,49 and x.
    /// </summary>
    private static List<string> SplitQuoted(string line)
    {
        var cells = new List<string> { string.Empty };
        var quoted = false;
        foreach (var character in line)
        {
            if (character == '"') quoted = !quoted;
            else if (character == ',' && !quoted) cells.Add(string.Empty);
            else cells[^1] += character;
        }

        return cells;
    }
}
