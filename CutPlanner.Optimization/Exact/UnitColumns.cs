namespace CutPlanner.Optimization.Exact;

/// <summary>Precomputed simplex columns of identity and negated identity vectors.</summary>
internal sealed class UnitColumns
{
    /// <summary>
    /// Both accessors return these shared arrays, so a caller that writes into a column changes it
    /// for every later caller.
    /// </summary>
    private readonly double[][] positive;
    private readonly double[][] negative;

    /// <summary>Initializes unit columns for a row count.</summary>
    /// <param name="rows">Identity dimension.</param>
    public UnitColumns(int rows)
    {
        positive = new double[rows][];
        negative = new double[rows][];
        for (var row = 0; row < rows; row++)
        {
            // Each row gets its own array of length rows; for rows 3, row 1 yields {0, 1, 0} and
            // {0, -1, 0}. Zero rows leaves both sets empty.
            positive[row] = new double[rows];
            positive[row][row] = 1.0;
            negative[row] = new double[rows];
            negative[row][row] = -1.0;
        }
    }

    /// <summary>Gets a positive identity column.</summary>
    public double[] Positive(int row) => positive[row];

    /// <summary>Gets a negative identity column.</summary>
    public double[] Negative(int row) => negative[row];
}
