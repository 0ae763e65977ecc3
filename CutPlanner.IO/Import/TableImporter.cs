/*
 * Maps a sheet of text cells onto parts or stock items. Suggest picks a header row and column
 * roles from the sheet's own text; Apply then walks the rows below that header with a mapping. A
 * row whose length or count cannot be read is not imported but reported as an issue with its sheet
 * row number counted from 1, and the remaining rows go on.
 */
using System.Globalization;
using CutPlanner.Domain;
using CutPlanner.Domain.Text;
using CutPlanner.IO.Resources;

namespace CutPlanner.IO.Import;

/// <summary>Turns a sheet into parts or stock by a column mapping, and suggests that mapping.</summary>
public static class TableImporter
{
    /// <summary>How many rows below the header the column detector looks at.</summary>
    private const int SampleRows = 50;

    /// <summary>The header row and column roles the sheet's own text suggests.</summary>
    public static ImportMapping Suggest(TableSheet sheet, LengthUnit unit, ImportTarget target)
    {
        // A negative index means no header was found: header is then null and the sample starts at
        // the first row, since Skip(0) skips nothing.
        var headerRow = ColumnDetector.DetectHeaderRow(sheet.Rows);
        var header = headerRow >= 0 ? sheet.Rows[headerRow] : null;
        var sample = sheet.Rows.Skip(headerRow + 1).Take(SampleRows).ToList();
        return new ImportMapping
        {
            Roles = ColumnDetector.Detect(header, sample, unit),
            HeaderRowIndex = headerRow,
            Unit = unit,
            Target = target,
        };
    }

    /// <summary>
    /// Every non-blank row below the header becomes a part (target Parts) or a stock item (Stock,
    /// and Remnants with IsRemnant set); a row that cannot be read is an issue with the sheet's row
    /// number instead.
    /// </summary>
    public static ImportResult Apply(TableSheet sheet, ImportMapping mapping)
    {
        // With no header (index −1), rows are read from row 0.
        var firstRow = mapping.HeaderRowIndex + 1;
        var lengthColumn = mapping.IndexOf(ColumnRole.Length);
        if (lengthColumn < 0)
        {
            // Without a length column no row can be read, so the result holds one issue and
            // nothing else; its row number is the first data row counted from 1, so a header at
            // index 0 gives row 2.
            return new ImportResult
            {
                Issues = [new ImportIssue(firstRow + 1, Strings.ImportNoLengthColumn, string.Empty)],
            };
        }

        var parts = new List<Part>();
        var stock = new List<StockItem>();
        var issues = new List<ImportIssue>();
        // Math.Max keeps the start at 0 for any header index below −1.
        for (var index = Math.Max(firstRow, 0); index < sheet.Rows.Count; index++)
        {
            var row = sheet.Rows[index];
            // Rows with no cells or only blank cells are skipped without an issue.
            if (row.All(string.IsNullOrWhiteSpace))
                continue;

            // The whole row goes into any issue so the user sees what was read.
            var source = string.Join("; ", row);
            var lengthText = Cell(row, lengthColumn);
            // A zero or negative length is reported like an unreadable one.
            if (!LengthParser.TryParse(lengthText, mapping.Unit, out var length) || !length.IsPositive)
            {
                issues.Add(new ImportIssue(index + 1, Format(Strings.ImportLengthUnreadable, lengthText), source));
                continue;
            }

            // An unmapped quantity column reads as empty text, so quantity stays null.
            var quantityText = Cell(row, mapping.IndexOf(ColumnRole.Quantity));
            int? quantity = null;
            if (quantityText.Length > 0)
            {
                // The count must be a whole, non-negative number: "3" and "0" pass, "2.5" and "-1"
                // become issues.
                if (!LengthParser.TryParseNumber(quantityText, out var number) || number < 0 || number != decimal.Truncate(number))
                {
                    issues.Add(new ImportIssue(index + 1, Format(Strings.ImportQuantityUnreadable, quantityText), source));
                    continue;
                }

                quantity = (int)number;
            }

            var label = Text(row, mapping, ColumnRole.Label);
            // A blank or unmapped material cell falls back to the mapping's material.
            var material = Text(row, mapping, ColumnRole.Material) ?? mapping.MaterialId;
            // An unreadable priority counts as 0; a fraction is truncated toward zero, so 2.7
            // becomes 2.
            var priority = (int)(Number(row, mapping, ColumnRole.Priority) ?? 0m);
            if (mapping.Target == ImportTarget.Parts)
            {
                // A part with no count is made once; missing or unreadable angles become 90.
                parts.Add(new Part
                {
                    Length = length,
                    Quantity = quantity ?? 1,
                    Label = label,
                    MaterialId = material,
                    Priority = priority,
                    AngleLeft = Number(row, mapping, ColumnRole.AngleLeft) ?? 90m,
                    AngleRight = Number(row, mapping, ColumnRole.AngleRight) ?? 90m,
                });
            }
            else
            {
                // A stock row without a count is unlimited; a remnant without one is a single piece.
                var isRemnant = mapping.Target == ImportTarget.Remnants;
                // A missing or unreadable price becomes 0.
                stock.Add(new StockItem
                {
                    Length = length,
                    Quantity = quantity ?? (isRemnant ? 1 : null),
                    Price = Number(row, mapping, ColumnRole.Price) ?? 0m,
                    Priority = priority,
                    IsRemnant = isRemnant,
                    Label = label,
                    MaterialId = material,
                });
            }
        }

        return new ImportResult { Parts = parts, Stock = stock, Issues = issues };
    }

    /// <summary>
    /// An unmapped column (−1) or a row shorter than the column reads as an empty cell; other text
    /// is trimmed.
    /// </summary>
    private static string Cell(IReadOnlyList<string> row, int column) =>
        column >= 0 && column < row.Count ? row[column].Trim() : string.Empty;

    /// <summary>
    /// Empty text becomes null, so callers can supply defaults with ??.
    /// </summary>
    private static string? Text(IReadOnlyList<string> row, ImportMapping mapping, ColumnRole role)
    {
        var text = Cell(row, mapping.IndexOf(role));
        return text.Length > 0 ? text : null;
    }

    /// <summary>
    /// Empty or unparsable text gives null, so each caller's default applies.
    /// </summary>
    private static decimal? Number(IReadOnlyList<string> row, ImportMapping mapping, ColumnRole role) =>
        LengthParser.TryParseNumber(Cell(row, mapping.IndexOf(role)), out var value) ? value : null;

    private static string Format(string format, string value) =>
        string.Format(CultureInfo.CurrentCulture, format, value);
}
