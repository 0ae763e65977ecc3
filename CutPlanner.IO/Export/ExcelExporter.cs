/*
 * Builds a ClosedXML workbook of six worksheets from a cutting task and its generated plan, and
 * can save it straight to a file. Every sheet writer takes the display unit from the task settings
 * and converts each length with To(unit). Material identifiers are turned into display names
 * through the task. All sheets except the summary start with a bold, frozen header row from Header
 * and put their data from row 2 down. The summary sheet instead writes label and value pairs from
 * row 1.
 */
using ClosedXML.Excel;
using CutPlanner.Domain;
using CutPlanner.IO.Resources;

namespace CutPlanner.IO.Export;

/// <summary>
/// Exports task information and generated plans to a multi-sheet XLSX file.
/// </summary>
public static class ExcelExporter
{
    /// <summary>
    /// Saves the supplied task and plan to an XLSX file.
    /// </summary>
    public static void Save(CuttingPlan plan, CuttingTask task, string path)
    {
        // The using declaration disposes the workbook after SaveAs, even when saving throws;
        // callers of Build get an undisposed workbook and must dispose it themselves.
        using var workbook = Build(plan, task);
        workbook.SaveAs(path);
    }

    /// <summary>
    /// Creates a workbook with task, diagram, cut-list, summary and remnant sheets.
    /// </summary>
    public static XLWorkbook Build(CuttingPlan plan, CuttingTask task)
    {
        var workbook = new XLWorkbook();
        // The unit is read once, so every sheet shows lengths in the same unit.
        var unit = task.Settings.DisplayUnit;
        // Worksheets appear in the order they are added: task, diagrams, cut list, summary,
        // remnants, purchasing.
        WriteTaskSheet(workbook.AddWorksheet(Strings.SheetTask), task, unit);
        WriteLayoutsSheet(workbook.AddWorksheet(Strings.SheetDiagrams), plan, task, unit);
        WriteCutListSheet(workbook.AddWorksheet(Strings.SheetCutList), plan, task, unit);
        WriteSummarySheet(workbook.AddWorksheet(Strings.SheetSummary), plan, task, unit);
        WriteRemnantsSheet(workbook.AddWorksheet(Strings.SheetRemnants), plan, task, unit);
        WritePurchaseSheet(workbook.AddWorksheet(Strings.SheetPurchasing), plan, task, unit);
        return workbook;
    }

    private static void WriteTaskSheet(IXLWorksheet sheet, CuttingTask task, LengthUnit unit)
    {
        Header(sheet, Strings.Length, Strings.Quantity, Strings.Label, Strings.Material);
        var row = 2;
        foreach (var part in task.Parts)
        {
            sheet.Cell(row, 1).Value = part.Length.To(unit);
            sheet.Cell(row, 2).Value = part.Quantity;
            sheet.Cell(row, 3).Value = part.Label ?? string.Empty;
            sheet.Cell(row, 4).Value = task.DisplayNameFor(part.MaterialId);
            row++;
        }

        // row already points at the first empty row, so adding 2 leaves two blank rows; with three
        // parts in rows 2 to 4, the Stock title lands in row 7, its headers in row 8 and the stock
        // entries from row 9.
        row += 2;
        sheet.Cell(row, 1).Value = Strings.Stock; sheet.Cell(row, 1).Style.Font.Bold = true; row++;
        sheet.Cell(row, 1).Value = Strings.Length; sheet.Cell(row, 2).Value = Strings.Quantity; sheet.Cell(row, 3).Value = Strings.Price; sheet.Cell(row, 4).Value = Strings.Remnant; sheet.Cell(row, 5).Value = Strings.Material; sheet.Row(row).Style.Font.Bold = true; row++;
        foreach (var stock in task.Stock)
        {
            sheet.Cell(row, 1).Value = stock.Length.To(unit);
            // A missing quantity is shown as unlimited text; the cast gives both branches of the
            // conditional the common type XLCellValue.
            sheet.Cell(row, 2).Value = stock.Quantity.HasValue ? (XLCellValue)stock.Quantity.Value : Strings.Unlimited;
            sheet.Cell(row, 3).Value = stock.Price;
            sheet.Cell(row, 4).Value = stock.IsRemnant ? Strings.Yes : Strings.No;
            sheet.Cell(row, 5).Value = task.DisplayNameFor(stock.MaterialId);
            row++;
        }
        sheet.Columns().AdjustToContents();
    }

    private static void WriteLayoutsSheet(IXLWorksheet sheet, CuttingPlan plan, CuttingTask task, LengthUnit unit)
    {
        Header(sheet, Strings.Pattern, Strings.Repetitions, Strings.Material, Strings.StockPiece, Strings.Parts, Strings.Used, Strings.Remnant, Strings.Waste);
        var row = 2;
        for (var index = 0; index < plan.Layouts.Count; index++)
        {
            var layout = plan.Layouts[index];
            // The pattern letter comes from the same zero-based layout index that CutListRow.Build
            // uses, so letters on this sheet match those on the cut-list sheet.
            sheet.Cell(row, 1).Value = CutListRow.PatternName(index);
            sheet.Cell(row, 2).Value = layout.Repetitions;
            sheet.Cell(row, 3).Value = task.DisplayNameFor(layout.MaterialId);
            sheet.Cell(row, 4).Value = layout.Stock.Length.To(unit);
            // The parts column is text joining each part length with " + ", so it is not a numeric
            // cell.
            sheet.Cell(row, 5).Value = string.Join(" + ", layout.Parts.Select(p => p.Part.Length.To(unit)));
            sheet.Cell(row, 6).Value = layout.UsedLength.To(unit);
            sheet.Cell(row, 7).Value = layout.UsableRemnant.To(unit);
            sheet.Cell(row, 8).Value = layout.Waste.To(unit);
            row++;
        }
        sheet.Columns().AdjustToContents();
    }

    private static void WriteCutListSheet(IXLWorksheet sheet, CuttingPlan plan, CuttingTask task, LengthUnit unit)
    {
        Header(sheet, Strings.Pattern, Strings.Repetitions, Strings.Material, Strings.StockPiece, Strings.NumberSign, Strings.Length, Strings.Label, Strings.Offset, Strings.Stop);
        var row = 2;
        // Each part gets its own row, and its pattern's repetition count is repeated on every row
        // of that pattern.
        foreach (var item in CutListRow.Build(plan))
        {
            sheet.Cell(row, 1).Value = item.Pattern;
            sheet.Cell(row, 2).Value = item.Repetitions;
            sheet.Cell(row, 3).Value = task.DisplayNameFor(item.MaterialId);
            sheet.Cell(row, 4).Value = item.StockLength.To(unit);
            sheet.Cell(row, 5).Value = item.Position;
            sheet.Cell(row, 6).Value = item.PartLength.To(unit);
            sheet.Cell(row, 7).Value = item.Label ?? string.Empty;
            sheet.Cell(row, 8).Value = item.Offset.To(unit);
            sheet.Cell(row, 9).Value = item.StopPosition.To(unit);
            row++;
        }
        sheet.Columns().AdjustToContents();
    }

    private static void WriteSummarySheet(IXLWorksheet sheet, CuttingPlan plan, CuttingTask task, LengthUnit unit)
    {
        var stats = plan.Statistics;
        var settings = task.Settings;
        // Each pair is written to the row matching its array position plus one; the empty pair at
        // position 7 becomes a blank row 8.
        var values = new (string Label, XLCellValue Value)[]
        {
            (Strings.UtilizationPercent, stats.UtilizationPercent),
            (Strings.Waste, stats.WasteLength.To(unit)),
            (Strings.WastePercent, stats.WastePercent),
            (Strings.UsableRemnant, stats.UsableRemnantLength.To(unit)),
            (Strings.StockCount, stats.StockCount),
            (Strings.UniquePatterns, stats.PatternCount),
            (Strings.Cost, stats.TotalCost),
            (string.Empty, string.Empty),
            (Strings.CalculationSettings, string.Empty),
            (Strings.Kerf, settings.Kerf.To(unit)),
            (Strings.TrimLeft, settings.TrimStart.To(unit)),
            (Strings.TrimRight, settings.TrimEnd.To(unit)),
            (Strings.MinimumUsableRemnant, settings.MinUsableRemnant.To(unit)),
            (Strings.Strategy, settings.Goal.ToString()),
            (Strings.Units, unit.ToString()),
            (Strings.CalculationDate, DateTime.Now)
        };
        var row = 1;
        foreach (var (label, value) in values)
        {
            sheet.Cell(row, 1).Value = label;
            sheet.Cell(row, 2).Value = value;
            row++;
        }
        // Row 9 holds the calculation-settings heading because it is the ninth pair; inserting
        // pairs before it would move the heading away from this hard-coded bold cell.
        sheet.Cell(9, 1).Style.Font.Bold = true;
        sheet.Columns().AdjustToContents();
    }

    private static void WriteRemnantsSheet(IXLWorksheet sheet, CuttingPlan plan, CuttingTask task, LengthUnit unit)
    {
        Header(sheet, Strings.Material, Strings.RemnantLength, Strings.Quantity, Strings.FromStock);
        var row = 2;
        // Only layouts that leave a positive usable remnant are listed. They are grouped by
        // material, remnant length and stock length, each compared as a Millimetres value, so
        // equal remnants from different stock lengths stay on separate rows.
        var groups = plan.Layouts
            .Where(layout => layout.UsableRemnant.IsPositive)
            .GroupBy(layout => (layout.MaterialId, layout.UsableRemnant.Millimetres, layout.Stock.Length.Millimetres));
        foreach (var group in groups)
        {
            var layout = group.First();
            sheet.Cell(row, 1).Value = task.DisplayNameFor(layout.MaterialId);
            sheet.Cell(row, 2).Value = layout.UsableRemnant.To(unit);
            // Each layout stands for Repetitions stock pieces, so the remnant count is the sum of
            // the group's repetitions, not the number of layouts.
            sheet.Cell(row, 3).Value = group.Sum(layout => layout.Repetitions);
            sheet.Cell(row, 4).Value = layout.Stock.Length.To(unit);
            row++;
        }
        sheet.Columns().AdjustToContents();
    }

    private static void WritePurchaseSheet(IXLWorksheet sheet, CuttingPlan plan, CuttingTask task, LengthUnit unit)
    {
        Header(sheet, Strings.Material, Strings.StockPiece, Strings.Quantity, Strings.Price, Strings.Amount);
        var row = 2;
        // Remnant stock is left out because it is not bought. Grouping on price as well as length
        // gives stock of the same length at two prices two rows.
        foreach (var group in plan.Layouts.Where(layout => !layout.Stock.IsRemnant)
                     .GroupBy(layout => (layout.MaterialId, layout.Stock.Length.Millimetres, layout.Stock.Price)))
        {
            var layout = group.First();
            var quantity = group.Sum(layout => layout.Repetitions);
            sheet.Cell(row, 1).Value = task.DisplayNameFor(layout.MaterialId);
            sheet.Cell(row, 2).Value = layout.Stock.Length.To(unit);
            sheet.Cell(row, 3).Value = quantity;
            sheet.Cell(row, 4).Value = layout.Stock.Price;
            // Amount is unit price times the summed repetitions; for example, a price of 12.5 with
            // layouts of 3 and 2 repetitions gives a quantity of 5 and an amount of 62.5.
            sheet.Cell(row, 5).Value = layout.Stock.Price * quantity;
            row++;
        }
        sheet.Columns().AdjustToContents();
    }

    private static void Header(IXLWorksheet sheet, params string[] titles)
    {
        for (var index = 0; index < titles.Length; index++)
            sheet.Cell(1, index + 1).Value = titles[index];
        sheet.Row(1).Style.Font.Bold = true;
        // Freezing the first row keeps the titles in view while scrolling; the titles fill columns
        // from 1 in the order given.
        sheet.SheetView.FreezeRows(1);
    }
}
