/*
 * Converts lengths between five units and one millimetre value held as a decimal, and compares and
 * combines those values. MillimetresPerUnit supplies the factor: FromUnit multiplies by it on the
 * way in, and To divides by it on the way out. Every operator and CompareTo works on millimetres
 * alone. The constructor is private, so code elsewhere builds values through FromMillimetres,
 * FromUnit, Zero or the operators.
 */
using System;
using System.Globalization;

namespace CutPlanner.Domain;

public enum LengthUnit
{
    Millimetre,
    Centimetre,
    Metre,
    Inch,
    Foot,
}

public static class LengthUnitExtensions
{
    /// <summary>Число миллиметров в одной единице длины: всё внутри считается в миллиметрах.</summary>
    public static decimal MillimetresPerUnit(this LengthUnit unit) => unit switch
    {
        LengthUnit.Millimetre => 1m,
        LengthUnit.Centimetre => 10m,
        LengthUnit.Metre => 1000m,
        LengthUnit.Inch => 25.4m,
        LengthUnit.Foot => 304.8m,
        _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null),
    };
}

/// <summary>Длина хранится в миллиметрах независимо
/// от того, в каких единицах пользователь вводил детали.</summary>
public readonly record struct Length : IComparable<Length>
{
    private Length(decimal millimetres) => Millimetres = millimetres;

    public decimal Millimetres { get; }

    public bool IsPositive => Millimetres > 0m;

    public static Length FromMillimetres(decimal value) => new(value);

    /// <summary>
    /// For example, 9.5 in becomes 9.5 × 25.4 = 241.3 mm; there is no range check, so zero and
    /// negative inputs pass through.
    /// </summary>
    public static Length FromUnit(decimal value, LengthUnit unit) => new(value * unit.MillimetresPerUnit());

    /// <summary>
    /// Inverse of FromUnit: 1500 mm in Metre is 1500 / 1000 = 1.5.
    /// </summary>
    public decimal To(LengthUnit unit) => Millimetres / unit.MillimetresPerUnit();

    public static Length operator +(Length left, Length right) => new(left.Millimetres + right.Millimetres);
    public static Length operator -(Length left, Length right) => new(left.Millimetres - right.Millimetres);
    public static Length operator *(Length value, int factor) => new(value.Millimetres * factor);
    public static Length operator *(Length value, decimal factor) => new(value.Millimetres * factor);
    public static bool operator <(Length left, Length right) => left.Millimetres < right.Millimetres;
    public static bool operator >(Length left, Length right) => left.Millimetres > right.Millimetres;
    public static bool operator <=(Length left, Length right) => left.Millimetres <= right.Millimetres;
    public static bool operator >=(Length left, Length right) => left.Millimetres >= right.Millimetres;
    /// <summary>
    /// On equal lengths both Max and Min return the left operand.
    /// </summary>
    public static Length Max(Length left, Length right) => left >= right ? left : right;
    public static Length Min(Length left, Length right) => left <= right ? left : right;

    public int CompareTo(Length other) => Millimetres.CompareTo(other.Millimetres);

    /// <summary>
    /// Uses the current culture and up to two decimals, so 241.3 mm in Inch shows as 9.5; the
    /// parameterless overload uses invariant culture and up to four.
    /// </summary>
    public string ToString(LengthUnit unit) => $"{To(unit):0.##}";

    public override string ToString() => Millimetres.ToString("0.####", CultureInfo.InvariantCulture);

    public static readonly Length Zero = new(0m);
}
