using CutPlanner.Domain;

namespace CutPlanner.Optimization;

/// <summary>Tracks how many times a stock item may still be used.</summary>
internal sealed class StockPool
{
    private int? _remaining;

    public StockPool(StockItem stock)
    {
        Stock = stock;
        _remaining = stock.Quantity;
    }

    public StockItem Stock { get; }

    /// <summary>
    /// A null quantity means unlimited stock.
    /// </summary>
    public bool HasStock => _remaining is null || _remaining > 0;

    /// <summary>
    /// Unlimited stock is never counted down.
    /// </summary>
    public void Take()
    {
        if (_remaining is not null)
        {
            _remaining--;
        }
    }
}
