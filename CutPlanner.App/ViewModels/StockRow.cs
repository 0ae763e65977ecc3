/*
 * Holds one editable row of the stock grid and converts it to and from the domain StockItem.
 * Length is kept as text in the current unit, next to a cached ConvertedLength. ConvertLength
 * updates that cache when the unit changes, and ToStock passes it back when parsing, so both calls
 * see the previous conversion state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CutPlanner.Domain;

namespace CutPlanner.App.ViewModels;

public sealed partial class StockRow : ObservableObject
{
    [ObservableProperty] private string lengthText = string.Empty;
    [ObservableProperty] private int? quantity;
    [ObservableProperty] private decimal price;
    [ObservableProperty] private int priority;
    [ObservableProperty] private bool isRemnant;
    [ObservableProperty] private string materialId = "default";

    /// <summary>
    /// Last successful conversion result. It is null until ConvertLength succeeds and stays
    /// unchanged when a conversion returns null.
    /// </summary>
    private ConvertedLength? converted;

    /// <summary>Строит строку из складского хлыста по выбранной единице.</summary>
    public static StockRow From(StockItem stock, LengthUnit unit) => new()
    {
        LengthText = stock.Length.ToString(unit),
        Quantity = stock.Quantity,
        Price = stock.Price,
        Priority = stock.Priority,
        IsRemnant = stock.IsRemnant,
        MaterialId = stock.MaterialId,
    };

    /// <summary>
    /// Also copies the cached conversion, so the copy passes the same state into later
    /// ConvertLength and ToStock calls.
    /// </summary>
    public StockRow Copy() => new()
    {
        LengthText = LengthText,
        Quantity = Quantity,
        Price = Price,
        Priority = Priority,
        IsRemnant = IsRemnant,
        MaterialId = MaterialId,
        converted = converted,
    };

    /// <summary>
    /// Priority, the remnant flag and the material are ignored here, so a row with only those set
    /// still counts as blank.
    /// </summary>
    public bool IsBlank =>
        string.IsNullOrWhiteSpace(LengthText) && Quantity is null && Price == 0m;

    public void ConvertLength(LengthUnit from, LengthUnit to)
    {
        // When conversion yields null, both the text and the cached state stay as they were.
        if (ConvertedLength.From(LengthText, from, to, converted) is { } next)
        {
            converted = next;
            LengthText = next.Text;
        }
    }

    /// <summary>
    /// A negative quantity becomes 0, while null stays null. A blank material falls back to
    /// "default". Text that fails to parse, or a length that is not positive, gives null.
    /// </summary>
    public StockItem? ToStock(LengthUnit unit) =>
        ConvertedLength.TryRead(LengthText, unit, converted, out var length) && length.IsPositive
            ? new StockItem
            {
                Length = length,
                Quantity = Quantity < 0 ? 0 : Quantity,
                Price = Price,
                Priority = Priority,
                IsRemnant = IsRemnant,
                MaterialId = string.IsNullOrWhiteSpace(MaterialId) ? "default" : MaterialId,
            }
            : null;
}
