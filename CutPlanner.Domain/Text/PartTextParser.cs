using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CutPlanner.Domain.Text;

/// <summary>
/// Parse drops Empty lines instead of reporting them; the other errors stay in the result.
/// </summary>
public enum ParseError
{
    None,
    Empty,
    NoLength,
    InvalidLength,
    InvalidQuantity,
}

/// <summary>Одна разобранная строка: деталь либо причина, по которой строка не распознана.</summary>
public sealed record ParsedLine
{
    public required string Source { get; init; }
    public Part? Part { get; init; }
    public ParseError Error { get; init; }

    public bool IsValid => Part is not null;
}

/// <summary>
/// Разбор списка деталей, который пользователь набирает в диалоге.
/// Поддерживает два формата:
///   свободный текст: «1200 x 5», «300 мм — полка», «2,5 м x 10 полосы»;
///   колонки из Excel / Numbers, разделённые табуляцией или «;»: длина ⇥ количество ⇥ текст ⇥ материал.
/// </summary>
public static partial class PartTextParser
{
    /// <summary>
    /// A bare quantity after dashes or spaces counts only before a pieces word or the line end.
    /// That way "300 мм — полка" keeps its words as the label. A unit is taken only where no letter
    /// but the times sign follows, so "1200 монтаж" is 1200 in the default unit. Normalize has
    /// already turned "×" into "x"; Cyrillic "х", a common slip, is a times sign here, and only here.
    /// </summary>
    [GeneratedRegex(
        @"^\s*(?<value>\d+(?:[.,]\d+)?(?:\s+\d+/\d+)?|\d+/\d+)(?:\s*(?<unit>мм|mm|см|cm|м|m|in|""|ft|')(?![\p{L}-[xXхХ]]))?
          (?:\s*[xх*]\s*(?<qtyMul>\d+)|[-\s]+(?<qtyPlain>\d+)(?=\s*(?:шт|pcs|pieces|$)))?\s*
          (?:шт|pcs|pieces)?\s*(?<label>.*)$",
        RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace | RegexOptions.CultureInvariant)]
    private static partial Regex FreeTextPattern();

    public static IReadOnlyList<ParsedLine> Parse(string text, LengthUnit defaultUnit)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return [];
        }

        // Splitting on CR and LF separately leaves an empty piece inside CRLF, which
        // RemoveEmptyEntries discards.
        var lines = text.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
        // Failed lines are kept in input order so each can be reported next to its source text.
        return lines.Select(line => ParseLine(line, defaultUnit))
                    .Where(line => line.Error != ParseError.Empty)
                    .ToList();
    }

    public static ParsedLine ParseLine(string line, LengthUnit defaultUnit)
    {
        var normalized = LengthParser.Normalize(line);
        if (normalized.Length == 0)
        {
            return new ParsedLine { Source = line, Error = ParseError.Empty };
        }

        // Any tab or semicolon switches to column mode. When both appear, tab is the separator.
        if (normalized.Contains('\t') || normalized.Contains(';'))
        {
            // The raw line is kept as Source; the cells come from the normalised text.
            return ParseColumns(line, normalized, defaultUnit);
        }

        return ParseFreeText(line, normalized, defaultUnit);
    }

    private static ParsedLine ParseColumns(string source, string normalized, LengthUnit defaultUnit)
    {
        var cells = normalized.Split(normalized.Contains('\t') ? '\t' : ';')
                              .Select(cell => cell.Trim()).ToArray();

        // The first cell must hold the whole length, with an optional unit.
        if (!LengthParser.TryParse(cells[0], defaultUnit, out var length))
        {
            return new ParsedLine { Source = source, Error = ParseError.InvalidLength };
        }

        var quantity = 1;
        if (cells.Length > 1 && cells[1].Length > 0)
        {
            if (!int.TryParse(cells[1], out quantity))
            {
                return new ParsedLine { Source = source, Error = ParseError.InvalidQuantity };
            }
        }

        return new ParsedLine
        {
            Source = source,
            Part = new Part
            {
                Length = length,
                Quantity = Math.Max(quantity, 1),
                Label = cells.Length > 2 && cells[2].Length > 0 ? cells[2] : null,
                MaterialId = cells.Length > 3 && cells[3].Length > 0 ? cells[3] : "default",
            },
        };
    }

    private static ParsedLine ParseFreeText(string source, string normalized, LengthUnit defaultUnit)
    {
        var match = FreeTextPattern().Match(normalized);
        if (!match.Success)
        {
            return new ParsedLine { Source = source, Error = ParseError.NoLength };
        }

        var valueText = match.Groups["value"].Value;
        var unitText = match.Groups["unit"].Value;
        // Value and unit are joined without a space, which ValuePattern accepts.
        if (!LengthParser.TryParse(valueText + unitText, defaultUnit, out var length))
        {
            return new ParsedLine { Source = source, Error = ParseError.InvalidLength };
        }

        // An "x" quantity wins over a bare one. If neither matched, the text is empty and the
        // quantity stays 1.
        var qtyText = match.Groups["qtyMul"].Success ? match.Groups["qtyMul"].Value : match.Groups["qtyPlain"].Value;
        var quantity = 1;
        if (qtyText.Length > 0 && !int.TryParse(qtyText, out quantity))
        {
            return new ParsedLine { Source = source, Error = ParseError.InvalidQuantity };
        }

        // After Normalize, "300 мм — полка" has a plain dash, which this trim strips to leave
        // "полка".
        var label = match.Groups["label"].Value.Trim(' ', '-', ',');
        return new ParsedLine
        {
            Source = source,
            Part = new Part
            {
                Length = length,
                Quantity = Math.Max(quantity, 1),
                Label = label.Length > 0 ? label : null,
            },
        };
    }
}
