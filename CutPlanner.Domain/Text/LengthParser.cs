/*
 * Turns typed length text into a Length. TryParse first runs Normalize, then requires the whole
 * string to match ValuePattern. It converts the number part with TryParseNumber and maps the unit
 * part with ParseUnit, falling back to the caller's default unit when none is written. The
 * part-list parser reuses Normalize and TryParse.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace CutPlanner.Domain.Text;

/// <summary>Разбирает длину, введённую пользователем: «750», «750 мм», «30 см», «9 1/2», «9.5 in», «1 3/4 ft».</summary>
public static partial class LengthParser
{
    [GeneratedRegex(
        @"^\s*(?<value>\d+(?:[.,]\d+)?(?:\s+\d+/\d+)?|\d+/\d+)\s*(?<unit>мм|mm|см|cm|м|m|in|""|ft|')?\s*$",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ValuePattern();

    /// <summary>
    /// Joins digit groups split by a single space, so "1 200" becomes "1200"; the lookahead demands
    /// exactly three digits, so the space in "9 1/2" is kept.
    /// </summary>
    [GeneratedRegex(@"(\d) (?=\d{3}(?!\d))", RegexOptions.CultureInvariant)]
    private static partial Regex ThousandsSeparator();

    /// <param name="defaultUnit">Единица, если она не указана в строке.</param>
    public static bool TryParse(string text, LengthUnit defaultUnit, out Length length)
    {
        length = Length.Zero;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        // The pattern is anchored at both ends, so anything after the unit, as in "750 mm shelf",
        // makes the parse fail.
        var match = ValuePattern().Match(Normalize(text));
        if (!match.Success)
        {
            return false;
        }

        if (!TryParseNumber(match.Groups["value"].Value, out var value))
        {
            return false;
        }

        // An absent unit group gives an empty string, which ParseUnit maps to null, so the default
        // unit applies.
        var unit = ParseUnit(match.Groups["unit"].Value) ?? defaultUnit;
        length = Length.FromUnit(value, unit);
        return true;
    }

    /// <summary>Приводит ввод к единому виду: неразрывные пробелы, тире и знак умножения
    /// заменяются обычными, пробелы между разрядами убираются. Русская «х» остаётся: в метках и
    /// материалах это буква, а знаком умножения её читает разбор свободного текста.</summary>
    internal static string Normalize(string text) => ThousandsSeparator().Replace(
        text.Replace('\u00A0', ' ')
            .Replace('—', '-')
            .Replace('–', '-')
            .Replace('×', 'x')
            .Trim(),
        "$1").Trim();

    public static bool TryParseNumber(string text, out decimal value)
    {
        value = 0m;
        text = text.Trim();
        if (text.Length == 0)
        {
            return false;
        }

        // «9 1/2» — целая часть и дробь.
        decimal whole = 0m;
        var fractionText = text;
        var space = text.IndexOf(' ');
        // The space splits a whole part from a fraction only when a slash is present: "9 1/2"
        // gives whole 9 and fraction text "1/2", so the result is 9 + 1/2 = 9.5.
        if (space > 0 && text.Contains('/'))
        {
            if (!TryParseDecimal(text[..space], out whole))
            {
                return false;
            }

            fractionText = text[(space + 1)..];
        }

        var slash = fractionText.IndexOf('/');
        // The check slash > 0 requires a numerator before the slash; a zero denominator returns
        // false instead of throwing on division.
        if (slash > 0)
        {
            if (!TryParseDecimal(fractionText[..slash], out var numerator)
                || !TryParseDecimal(fractionText[(slash + 1)..], out var denominator)
                || denominator == 0m)
            {
                return false;
            }

            value = whole + (numerator / denominator);
            return true;
        }

        return TryParseDecimal(fractionText, out value);
    }

    /// <summary>
    /// A comma becomes a point, so "2,5" reads as 2.5 under the invariant culture.
    /// </summary>
    private static bool TryParseDecimal(string text, out decimal value) =>
        decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out value);

    internal static LengthUnit? ParseUnit(string? text) => text?.Trim().ToLowerInvariant() switch
    {
        "мм" or "mm" => LengthUnit.Millimetre,
        "см" or "cm" => LengthUnit.Centimetre,
        "м" or "m" => LengthUnit.Metre,
        "in" or "дюйм" or "\"" => LengthUnit.Inch,
        "ft" or "'" => LengthUnit.Foot,
        _ => null,
    };
}
