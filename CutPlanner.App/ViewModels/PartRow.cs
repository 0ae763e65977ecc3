using CommunityToolkit.Mvvm.ComponentModel;
using CutPlanner.Domain;
using CutPlanner.Domain.Text;

namespace CutPlanner.App.ViewModels;

/// <summary>
/// A row of the parts grid, in the current unit.
/// Rows are edited as text; a row only becomes a [Part] once it parses.
/// </summary>
public sealed partial class PartRow : ObservableObject
{
    [ObservableProperty] private string lengthText = string.Empty;
    [ObservableProperty] private int quantity = 1;
    [ObservableProperty] private string? label;
    /// <summary>Material the part is cut from: "default" or a material id.</summary>
    [ObservableProperty] private string materialId = "default";

    /// <summary>
    /// The exact equivalent of [LengthText] in its unit (buffered
    /// while the text doesn't change): re-entering the same text must not drift.
    /// </summary>
    private ConvertedLength? converted;

    public static PartRow From(Part part, LengthUnit unit) => new()
    {
        LengthText = part.Length.ToString(unit),
        Quantity = part.Quantity,
        Label = part.Label,
        MaterialId = part.MaterialId,
    };

    /// <summary>
    /// The buffer is only ever replaced, never changed, so the copy can share it and still convert
    /// back exactly.
    /// </summary>
    public PartRow Copy() => new()
    {
        LengthText = LengthText,
        Quantity = Quantity,
        Label = Label,
        MaterialId = MaterialId,
        converted = converted,
    };

    /// <summary>
    /// Quantity and material are ignored here.
    /// </summary>
    public bool IsBlank => string.IsNullOrWhiteSpace(LengthText)
                           && string.IsNullOrWhiteSpace(Label);

    /// <summary>Display-precision conversion; the buffer keeps the value exact (drift lives only on screen).</summary>
    public void ConvertLength(LengthUnit from, LengthUnit to)
    {
        // Passing the buffer makes repeated conversions start from the exact value, not the
        // six-decimal text.
        var next = ConvertedLength.From(LengthText, from, to, converted);
        // Same unit or unreadable text leaves text and buffer unchanged.
        if (next is null) return;
        converted = next;
        LengthText = next.Text;
    }

    public Part? ToPart(LengthUnit unit)
    {
        // Zero or negative lengths and quantities below one yield null, so such rows are left out.
        if (!ConvertedLength.TryRead(LengthText, unit, converted, out var length) || !length.IsPositive || Quantity <= 0)
            return null;
        return new Part
        {
            Length = length,
            Quantity = Quantity,
            Label = string.IsNullOrWhiteSpace(Label) ? null : Label,
            MaterialId = string.IsNullOrWhiteSpace(MaterialId) ? "default" : MaterialId
        };
    }
}

/// <summary>Result of a unit conversion, kept so re-entering the same text is exact (<c>6 → 2m → 6</c> has no drift).</summary>
internal sealed record ConvertedLength(string Text, LengthUnit Unit, Length Exact)
{
    /// <summary>The conversion's display precision.</summary>
    private const string DisplayPrecision = "0.######";

    /// <summary>The equivalent in <paramref name="to"/>, or null when there is nothing to convert (same unit, unreadable text).</summary>
    public static ConvertedLength? From(string text, LengthUnit from, LengthUnit to, ConvertedLength? previous) =>
        from == to || !TryRead(text, from, previous, out var length)
            ? null
            : new ConvertedLength(length.To(to).ToString(DisplayPrecision), to, length);

    /// <summary>The exact value in <paramref name="unit"/>: the buffer when valid, else a fresh read from the text.</summary>
    public static bool TryRead(string text, LengthUnit unit, ConvertedLength? converted, out Length length)
    {
        // The buffer counts only while both unit and text still match; any edit to the text falls
        // back to parsing it.
        if (converted is not null && converted.Unit == unit && converted.Text == text)
        {
            length = converted.Exact;
            return true;
        }
        return LengthParser.TryParse(text, unit, out length);
    }
}
