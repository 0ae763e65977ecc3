using System;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using CutPlanner.Domain.Text;

namespace CutPlanner.App.Converters;

/// <summary>
/// Converter per celle numeriche e di misura delle DataGrid.
///
/// In uscita formatta decimal e double con il formato 0.#### nella cultura corrente.
/// In entrata traduce il testo digitato nel tipo del target tramite il parser
/// condiviso. Un valore null, vuoto o non interpretabile diventa null.
///
/// Gestisce anche target di tipo stringa: in quel caso un decimal o un double
/// viene mostrato con lo stesso formato 0.#### (o con String.Empty se null).
/// </summary>
public sealed class FlexibleNumberConverter : IValueConverter
{
    public static FlexibleNumberConverter Instance { get; } = new();

    /// <summary>Valore verso cella: testo formattato o numero del tipo del target.</summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => Translate(value, targetType, culture);

    /// <summary>Testo digitato verso numero del tipo del target.</summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => Translate(value, targetType, culture);

    private static object? Translate(object? value, Type targetType, CultureInfo culture)
    {
        // A Nullable<T> target is handled as T, so a decimal? cell parses as decimal, and a null
        // result still fits the nullable property.
        var target = Nullable.GetUnderlyingType(targetType) ?? targetType;
        if (target == typeof(string))
            return ToText(value, culture);
        return ToNumber(value, target, culture);
    }

    private static string ToText(object? value, CultureInfo culture) => value switch
    {
        null => string.Empty,
        decimal decimalValue => decimalValue.ToString("0.####", culture),
        double doubleValue => doubleValue.ToString("0.####", culture),
        _ => value.ToString() ?? string.Empty
    };

    private static object? ToNumber(object? value, Type target, CultureInfo culture)
    {
        if (value is null)
            return null;

        // A value already of the target type is returned unchanged, so Convert on a decimal cell
        // bound to decimal does no text round trip.
        if (value.GetType() == target)
            return value;

        string? text = value as string ?? value.ToString();
        if (string.IsNullOrWhiteSpace(text) || !TryParse(text, out var number))
            return null;

        if (target == typeof(decimal))
            return number;
        if (target == typeof(double))
            return (double)number;
        if (target == typeof(int))
            return (int)Math.Round(number, MidpointRounding.AwayFromZero);

        // Any other numeric target goes through ChangeType, which throws on overflow or
        // unsupported types rather than returning null.
        return System.Convert.ChangeType(number, target, culture);
    }

    private static bool TryParse(string text, out decimal number)
    {
        // parsing condiviso col core, dopo aver normalizzato gli spazi non separabili
        return LengthParser.TryParseNumber(text.Replace('\u00A0', ' ').Trim(), out number);
    }
}
