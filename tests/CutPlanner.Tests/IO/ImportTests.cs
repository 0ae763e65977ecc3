/*
 * Covers table import. TableReader turns an xlsx or csv file into sheets. TableImporter.Suggest
 * guesses the header row and a role for each column. TableImporter.Apply uses that mapping to make
 * parts or stock, collecting unreadable rows as issues with their row numbers. A damaged file must
 * fail with an IOException or InvalidOperationException.
 */
using ClosedXML.Excel;
using CutPlanner.Domain;
using CutPlanner.IO.Import;

namespace CutPlanner.Tests.IO;

public class ImportTests
{
    [Fact]
    public void WorkbookWithATitleLineImportsItsParts()
    {
        using var folder = new TempFolder();
        var path = folder.File("заказ.xlsx");
        // The workbook is saved and disposed before reading, so the file is complete and closed.
        using (var workbook = new XLWorkbook())
        {
            var sheet = workbook.AddWorksheet("Заказ");
            sheet.Cell(1, 1).Value = "Заказ № 17 от 3 марта";
            string[] header = ["№", "Наименование", "Длина, мм", "Кол-во, шт"];
            for (var column = 0; column < header.Length; column++)
                sheet.Cell(2, column + 1).Value = header[column];
            sheet.Cell(3, 1).Value = 1; sheet.Cell(3, 2).Value = "Стойка"; sheet.Cell(3, 3).Value = 1200.5; sheet.Cell(3, 4).Value = 4;
            sheet.Cell(4, 1).Value = 2; sheet.Cell(4, 2).Value = "Ригель"; sheet.Cell(4, 3).Value = "брак"; sheet.Cell(4, 4).Value = 2;
            sheet.Cell(5, 1).Value = 3; sheet.Cell(5, 2).Value = "Раскос"; sheet.Cell(5, 3).Value = 850; sheet.Cell(5, 4).Value = 6;
            // The empty sheet is there to show that sheets without data are left out of what
            // TableReader returns.
            workbook.AddWorksheet("Пустой");
            workbook.SaveAs(path);
        }

        var sheets = TableReader.Read(path);

        var read = Assert.Single(sheets);
        Assert.Equal("Заказ", read.Name);
        var mapping = TableImporter.Suggest(read, LengthUnit.Millimetre, ImportTarget.Parts);
        // Indexes are zero-based, so header row 1 is the sheet's second row, below the title line.
        // Length, quantity and name are columns 3, 4 and 2 of the sheet.
        Assert.Equal(1, mapping.HeaderRowIndex);
        Assert.Equal(2, mapping.IndexOf(ColumnRole.Length));
        Assert.Equal(3, mapping.IndexOf(ColumnRole.Quantity));
        Assert.Equal(1, mapping.IndexOf(ColumnRole.Label));

        var result = TableImporter.Apply(read, mapping);

        // RowCount counts only rows that became parts. The issue reports row 4 as numbered on the
        // sheet, the row with the unreadable length.
        Assert.Equal(2, result.RowCount);
        Assert.Equal(new[] { (1200.5m, 4, "Стойка"), (850m, 6, "Раскос") },
            result.Parts.Select(part => (part.Length.Millimetres, part.Quantity, part.Label!)));
        var issue = Assert.Single(result.Issues);
        Assert.Equal(4, issue.RowNumber);
        Assert.Contains("брак", issue.Text);
    }

    [Fact]
    public void SemicolonTextWithRussianHeadersImportsAsPartsOrRemnants()
    {
        using var folder = new TempFolder();
        var path = folder.File("остатки.csv");
        // The quoted label keeps its semicolon, "1 200" has a space as group separator, an empty
        // quantity reads as one, the blank line is skipped, and "x" is no quantity.
        File.WriteAllText(path, "Длина;Кол-во, шт;Наименование\n2400;3;\"Балка; длинная\"\n1 200;;Стойка\n\n900;x;Ригель\n");

        var sheet = Assert.Single(TableReader.Read(path));
        var mapping = TableImporter.Suggest(sheet, LengthUnit.Millimetre, ImportTarget.Parts);
        Assert.Equal([ColumnRole.Length, ColumnRole.Quantity, ColumnRole.Label], mapping.Roles);

        var parts = TableImporter.Apply(sheet, mapping);
        Assert.Equal(new[] { (2400m, 3, "Балка; длинная"), (1200m, 1, "Стойка") },
            parts.Parts.Select(part => (part.Length.Millimetres, part.Quantity, part.Label!)));
        var issue = Assert.Single(parts.Issues);
        // Row 4 is the 900;x line: the header is row 1, and the blank line is not counted.
        Assert.Equal(4, issue.RowNumber);

        // The same mapping with another target gives remnants flagged IsRemnant, with the empty
        // quantity read as 1. Plain stock keeps that quantity null instead.
        var remnants = TableImporter.Apply(sheet, mapping with { Target = ImportTarget.Remnants, MaterialId = "steel" });
        Assert.Empty(remnants.Parts);
        Assert.All(remnants.Stock, item => Assert.True(item.IsRemnant));
        Assert.Equal(new int?[] { 3, 1 }, remnants.Stock.Select(item => item.Quantity));
        Assert.All(remnants.Stock, item => Assert.Equal("steel", item.MaterialId));

        var stock = TableImporter.Apply(sheet, mapping with { Target = ImportTarget.Stock });
        Assert.Null(stock.Stock[1].Quantity);
        Assert.False(stock.Stock[1].IsRemnant);

        // Without a Length column no row can be read, so nothing is counted and a single issue is
        // reported.
        var noLength = TableImporter.Apply(sheet, mapping with { Roles = [ColumnRole.Ignore, ColumnRole.Quantity] });
        Assert.Equal(0, noLength.RowCount);
        Assert.Single(noLength.Issues);
    }

    [Fact]
    public void UnreadableTableEndsInAnExceptionTheAppCatches()
    {
        using var folder = new TempFolder();
        var path = folder.File("damaged.xlsx");
        File.WriteAllText(path, "not a workbook");

        // Record.Exception captures the failure instead of failing the test, so its type can be
        // checked.
        var failure = Record.Exception(() => TableReader.Read(path));

        Assert.True(failure is IOException or InvalidOperationException, failure?.GetType().Name);
        // A text file holding only blank lines reads as no sheets at all.
        Assert.Empty(TableReader.Read(WriteText(folder, "empty.txt", "\n \n")));
    }

    private static string WriteText(TempFolder folder, string name, string text)
    {
        var path = folder.File(name);
        File.WriteAllText(path, text);
        return path;
    }
}
