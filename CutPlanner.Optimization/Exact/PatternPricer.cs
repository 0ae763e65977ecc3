namespace CutPlanner.Optimization.Exact;

internal static class PatternPricer
{
    /// <summary>
    /// Maximises the dual value of a single-stock pattern subject to weight ≤ capacity and
    /// per-length repeat limits.
    /// </summary>
    public static (double Value, int[] Counts)? Best(double[] values, int[] weights, int[] limits, int capacity)
    {
        if (capacity <= 0)
        {
            return null;
        }

        var items = Split(values, weights, limits, capacity);
        // The dynamic-programming table has items × (capacity + 1) cells, and the product is
        // computed in long so it cannot overflow.
        if (items.Count == 0 || (long)items.Count * (capacity + 1) > MaxTableCells)
        {
            // No positive item gives the empty pattern; a table too large for the exact DP gives none.
            return items.Count == 0 ? (0, new int[values.Length]) : null;
        }

        var best = new double[capacity + 1];
        var took = new bool[items.Count * (capacity + 1)];
        for (var position = 0; position < items.Count; position++)
        {
            var (piece, repeats, pieceWeight, value) = items[position];
            var offset = position * (capacity + 1);
            // Space is scanned downward so that each 0/1 item is used at most once.
            for (var space = capacity; space >= pieceWeight; space--)
            {
                var candidate = best[space - pieceWeight] + value;
                // The small epsilon keeps floating-point noise from marking a cell as taken.
                if (candidate > best[space] + 1e-12)
                {
                    best[space] = candidate;
                    took[offset + space] = true;
                }
            }
        }

        var counts = new int[values.Length];
        var remaining = capacity;
        // The walk goes backward over the items, reading each item's take flag at the space that
        // remains.
        for (var position = items.Count - 1; position >= 0; position--)
        {
            if (took[position * (capacity + 1) + remaining])
            {
                counts[items[position].Piece] += items[position].Repeats;
                remaining -= items[position].Weight;
            }
        }

        return (best[capacity], counts);
    }

    /// <summary>
    /// Decomposes bounded knapsack entries into 0/1 items using binary splitting: each length
    /// with repeat limit k contributes entries of 1, 2, 4, … repetitions until the limit is
    /// exhausted, so "k copies of length i" becomes O(log k) items. Entries with no positive
    /// value, no weight or a weight above the capacity are skipped.
    /// </summary>
    private static List<(int Piece, int Repeats, int Weight, double Value)> Split(double[] values,
        int[] weights, int[] limits, int capacity)
    {
        var items = new List<(int, int, int, double)>();
        for (var index = 0; index < values.Length; index++)
        {
            if (values[index] <= 1e-12 || weights[index] <= 0 || weights[index] > capacity)
            {
                continue;
            }

            // Repeats are capped by the capacity too. For example, a limit of 10 with room for 6
            // gives items of 1, 2 and 3 copies.
            var remaining = Math.Min(limits[index], capacity / weights[index]);
            var repeats = 1;
            while (remaining > 0)
            {
                var used = Math.Min(repeats, remaining);
                items.Add((index, used, used * weights[index], used * values[index]));
                remaining -= used;
                repeats *= 2;
            }
        }

        return items;
    }

    private const long MaxTableCells = 40_000_000;
}
