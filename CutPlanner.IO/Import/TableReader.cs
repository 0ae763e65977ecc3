using System.Globalization;
using System.Text;
using ClosedXML.Excel;
using CutPlanner.IO.Resources;

namespace CutPlanner.IO.Import;

/// <summary>Reads a table file into sheets of text cells: a workbook, or delimited text.</summary>
public static class TableReader
{
    private static readonly string[] WorkbookExtensions = [".xlsx", ".xlsm"];

    /// <summary>
    /// Every non-empty worksheet of an .xlsx/.xlsm, or the one sheet of a text file. A file that
    /// cannot be read ends in <see cref="IOException"/> or <see cref="InvalidOperationException"/>.
    /// </summary>
    public static IReadOnlyList<TableSheet> Read(string path)
    {
        var isWorkbook = WorkbookExtensions.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase);
        try
        {
            return isWorkbook ? ReadWorkbook(path) : ReadText(File.ReadAllText(path, Encoding.UTF8));
        }
        catch (Exception exception) when (exception is not (IOException or InvalidOperationException))
        {
            // ClosedXML and the package reader throw their own types for a damaged file.
            throw new InvalidOperationException(exception.Message, exception);
        }
    }

    private static List<TableSheet> ReadWorkbook(string path)
    {
        using var workbook = new XLWorkbook(path);
        var sheets = new List<TableSheet>();
        foreach (var worksheet in workbook.Worksheets)
        {
            var used = worksheet.RangeUsed();
            if (used is null)
                continue;

            // Rows and columns count from A1, so a row number shown to the user is the sheet's own.
            var lastColumn = used.LastColumn().ColumnNumber();
            var rows = new List<IReadOnlyList<string>>();
            for (var row = 1; row <= used.LastRow().RowNumber(); row++)
            {
                rows.Add(Enumerable.Range(1, lastColumn)
                    .Select(column => CellText(worksheet.Cell(row, column)))
                    .ToList());
            }

            sheets.Add(new TableSheet(worksheet.Name, rows));
        }

        return sheets;
    }

    /// <summary>Numbers are written invariantly, so a formatted "1 200,00" never reaches the parser.</summary>
    private static string CellText(IXLCell cell) => cell.Value.IsNumber
        ? cell.Value.GetNumber().ToString(CultureInfo.InvariantCulture)
        : cell.GetFormattedString().Trim();

    /// <summary>One sheet split at the delimiter the text uses: tab, then ';', then ','.</summary>
    private static List<TableSheet> ReadText(string text)
    {
        var lines = text.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries)
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .ToList();
        if (lines.Count == 0)
            return [];

        var delimiter = lines.Any(line => line.Contains('\t')) ? '\t'
            : lines.Any(line => line.Contains(';')) ? ';'
            : ',';
        return [new TableSheet(Strings.DefaultSheetName, lines.Select(line => Split(line, delimiter)).ToList())];
    }

    /// <summary>Splits one line; a field in double quotes may hold the delimiter and "" for a quote.</summary>
    private static IReadOnlyList<string> Split(string line, char delimiter)
    {
        var cells = new List<string>();
        var cell = new StringBuilder();
        var quoted = false;
        for (var index = 0; index < line.Length; index++)
        {
            var character = line[index];
            if (character == '"' && quoted && index + 1 < line.Length && line[index + 1] == '"')
            {
                cell.Append('"');
                index++;
            }
            else if (character == '"')
            {
                quoted = !quoted;
            }
            else if (character == delimiter && !quoted)
            {
                cells.Add(cell.ToString().Trim());
                cell.Clear();
            }
            else
            {
                cell.Append(character);
            }
        }

        cells.Add(cell.ToString().Trim());
        return cells;
    }
}
