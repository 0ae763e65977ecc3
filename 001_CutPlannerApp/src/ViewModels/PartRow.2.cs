using CommunityToolkit.Mvvm.ComponentModel;
using CutPlanner.Domain;
using CutPlanner.Domain.Text;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace CutPlanner.App.ViewModels;

/// <summary>
/// A single row of the parts grid: a length in the display unit, a quantity, an optional label and a material.
/// </summary>
public sealed partial class PartRow : ObservableObject
{
    /// <summary>
    /// Length as typed or shown, in the current display unit.
    /// </summary>
    [ObservableProperty]
    private string lengthText = string.Empty;

    /// <summary>
    /// Number of pieces of this length.
    /// </summary>
    [ObservableProperty]
    private int quantity = 1;

    /// <summary>
    /// Optional label for the part.
    /// </summary>
    [ObservableProperty]
    private string label;

    /// <summary>
    /// Identifier of the material profile the part is cut from.
    /// </summary>
    [ObservableProperty]
    private string materialId = "default";

    /// <summary>
    /// Exact length behind the current converted display text, if any.
    /// </summary>
    private ConvertedLength converted;

    /// <summary>
    /// Builds a row holding the part's length shown in the given unit.
    /// </summary>
    public static PartRow From(Part part, LengthUnit unit) => new()
    {
        LengthText = part.Length.ToString(unit),
        Quantity = part.Quantity,
        Label = part.Label,
        MaterialId = part.MaterialId
    };

    /// <summary>
    /// Returns an independent copy of this row, remembering the length it has so far shown converted
    /// in another unit, so that converting the copy again does not work from already-rounded text.
    /// </summary>
    /// <returns>A copy of this row carrying its converted-length memory, if any.</returns>
    public PartRow Copy() => new()
    {
        LengthText = LengthText,
        Quantity = Quantity,
        Label = Label,
        MaterialId = MaterialId,
        converted = converted
    };

    /// <summary>
    /// Whether the row carries no length and no label.
    /// </summary>
    public bool IsBlank => string.IsNullOrWhiteSpace(LengthText) && string.IsNullOrWhiteSpace(Label);

    /// <summary>
    /// Rewrites this row's length text into <paramref name="to" /> when its length makes sense in
    /// <paramref name="from" />. A row whose text does not parse, or a call where both units are the
    /// same, is left as it is. The exact length behind the rounded display text is remembered, so a
    /// round trip through a coarser display never accumulates the differences it rounds away.
    /// </summary>
    /// <param name="from">The unit the text is currently shown in.</param>
    /// <param name="to">The unit to show it in.</param>
    public void ConvertLength(LengthUnit from, LengthUnit to)
    {
        // This local shadows the field. The previous record goes in so a chain of unit switches
        // keeps reusing the first exact value.
        var converted = ConvertedLength.From(LengthText, from, to, this.converted);
        // Null when both units are the same or the text does not parse. The text and the
        // remembered record then stay as they are.
        if (converted is null) return;

        // Stored before LengthText is set, because the setter raises PropertyChanged and a handler
        // that calls ToPart should already find the record matching the new text. If the order
        // were swapped, it would parse the rounded text instead.
        this.converted = converted;
        LengthText = converted.Text;
    }

    /// <summary>
    /// Converts the row into a domain <see cref="Part" />, interpreting its length in the supplied unit.
    /// Returns <c>null</c> for an invalid row (non-numeric length, or a length or quantity that is not
    /// positive) so the caller can skip it without exceptions. An empty label becomes the unlabelled
    /// case rather than an empty string; an empty material falls back to the default profile.
    /// </summary>
    public Part? ToPart(LengthUnit unit)
    {
        // The memory is used only when both the text and the unit equal the record's. Text typed
        // by hand, or a different unit, is parsed afresh.
        if (!ConvertedLength.TryRead(LengthText, unit, converted, out var length)
            || !length.IsPositive
            || Quantity <= 0)
        {
            return null;
        }

        // A label that is blank or only whitespace becomes null, and a blank material becomes
        // "default".
        return new Part
        {
            Length = length,
            Quantity = Quantity,
            Label = string.IsNullOrWhiteSpace(Label) ? null : Label,
            MaterialId = string.IsNullOrWhiteSpace(MaterialId) ? "default" : MaterialId
        };
    }
}

/// <summary>
/// The exact value behind one piece of displayed length text.
/// </summary>
internal sealed record ConvertedLength
{
    /// <summary>
    /// At least one integer digit and at most six fractional digits, with trailing zeros dropped. A
    /// third is shown as "0.333333" and twelve and a half as "12.5".
    /// </summary>
    private const string DisplayPrecision = "0.######";

    /// <summary>
    /// Records the displayed text beside the exact arithmetic value it represents.
    /// </summary>
    /// <param name="Text">Fixed-precision text shown in <paramref name="Unit"/>.</param>
    /// <param name="Unit">Unit whose drawing precision <paramref name="Text"/> uses.</param>
    /// <param name="Exact">Domain length computed before rounding to <paramref name="Text"/>.</param>
    public ConvertedLength(string Text, LengthUnit Unit, Length Exact)
    {
        this.Text = Text;
        this.Unit = Unit;
        this.Exact = Exact;
    }

    /// <summary>
    /// Display text in <see cref="Unit"/>.
    /// </summary>
    public string Text { get; init; }

    /// <summary>
    /// Unit whose drawing precision produced <see cref="Text"/>.
    /// </summary>
    public LengthUnit Unit { get; init; }

    /// <summary>
    /// Un-rounded domain length corresponding to <see cref="Text"/>.
    /// </summary>
    public Length Exact { get; init; }

    /// <summary>
    /// Splits the record into its text, unit and exact length.
    /// </summary>
    public void Deconstruct(out string Text, out LengthUnit Unit, out Length Exact)
    {
        Text = this.Text;
        Unit = this.Unit;
        Exact = this.Exact;
    }

    /// <summary>
    /// Converts parseable text from one display unit to another while recording its precise value.
    /// </summary>
    /// <param name="text">Text shown in <paramref name="from"/>.</param>
    /// <param name="from">Unit currently shown in the cell.</param>
    /// <param name="to">Target display unit.</param>
    /// <param name="previous">Earlier conversion record for the same cell.</param>
    /// <returns>
    /// New record for <paramref name="to"/>, or <see langword="null"/> when the units match or parsing fails.
    /// </returns>
    public static ConvertedLength? From(
        string text,
        LengthUnit from,
        LengthUnit to,
        ConvertedLength? previous)
    {
        // The record keeps the unrounded source length under the target unit and its exact display
        // text. Converting 1 in to cm shows "2.54", and switching back reads that cell through the
        // stored length instead of parsing "2.54". Any edit to the text breaks the match and drops
        // back to parsing.
        return from != to
            && TryRead(text, from, previous, out var length)
            ? new(length.To(to).ToString(DisplayPrecision, CultureInfo.CurrentCulture), to, length)
            : null;
    }

    /// <summary>
    /// Reads text in its declared unit, reusing the remembered exact value for unchanged target text.
    /// </summary>
    /// <param name="text">Display text in <paramref name="unit"/></param>
    /// <param name="unit">Unit currently shown.</param>
    /// <param name="converted">Optional exact-length memory for the same text and unit.</param>
    /// <param name="length">Exact domain value when the call succeeds.</param>
    public static bool TryRead(
        string text,
        LengthUnit unit,
        ConvertedLength? converted,
        out Length length)
        => converted is not null && converted.Unit == unit && converted.Text == text
            ? (length = converted.Exact, true).Item2
            : LengthParser.TryParse(text, unit, out length);
}
