namespace CutPlanner.Optimization.Exact;

/// <summary>
/// A small revised-simplex solver for the master problems of the exact engines: <c>min c·x</c> subject to
/// <c>A·x = b</c>, <c>x ≥ 0</c>. An artificial unit column at big-M cost and a zero-cost negative unit column
/// are added for every row before any other column.
/// </summary>
internal sealed class LinearProgram
{
    private const double Tolerance = 1e-9;

    private const int AntiCyclingThreshold = 500;

    private readonly List<double[]> columns = [];

    private readonly List<double> costs = [];

    private readonly int rows;

    private readonly double[] demand;

    private readonly int[] basis;

    /// <summary>The inverse of the basis matrix, one array per row.</summary>
    private readonly double[][] inverse;

    private readonly double bigM;

    /// <summary>
    /// A program with a big-M artificial unit column and a zero-cost negative unit column per row; the
    /// artificials form the starting basis.
    /// </summary>
    public LinearProgram(double[] demand, double costScale, UnitColumns? units = null)
    {
        ArgumentNullException.ThrowIfNull(demand);
        rows = demand.Length;
        this.demand = demand;
        basis = new int[rows];
        inverse = new double[rows][];
        // Big-M grows with the cost scale so an artificial column always costs more than any real
        // pattern and leaves the basis whenever the demand can be met.
        bigM = 1_000_000 * Math.Max(1, costScale);

        units ??= new UnitColumns(rows);
        for (var row = 0; row < rows; row++)
        {
            columns.Add(units.Positive(row));
            costs.Add(bigM);
            basis[row] = row;
            inverse[row] = new double[rows];
            inverse[row][row] = 1;
        }

        // The negative unit columns let a row be over-covered at no cost, so cutting more parts
        // than ordered stays feasible.
        for (var slack = 0; slack < rows; slack++)
        {
            columns.Add(units.Negative(slack));
            costs.Add(0);
        }
    }

    /// <summary>The number of columns, artificials and slacks included.</summary>
    public int ColumnCount => columns.Count;

    /// <summary>Appends a column; the caller recomputes the duals and may continue to pivot.</summary>
    public int AddColumn(double cost, double[] coefficients)
    {
        columns.Add(coefficients);
        costs.Add(cost);
        return columns.Count - 1;
    }

    /// <summary>The simplex multipliers of the current basis.</summary>
    public double[] Duals()
    {
        // Duals are c_B times B inverse; zero-cost basic columns add nothing and are skipped.
        var duals = new double[rows];
        for (var position = 0; position < rows; position++)
        {
            var cost = costs[basis[position]];
            if (cost == 0)
            {
                continue;
            }

            for (var row = 0; row < rows; row++)
            {
                duals[row] += cost * inverse[position][row];
            }
        }

        return duals;
    }

    /// <summary>The objective of the current basic solution.</summary>
    public double Objective()
    {
        var values = BasicValues();
        var total = 0d;
        for (var position = 0; position < rows; position++)
        {
            total += costs[basis[position]] * values[position];
        }

        return total;
    }

    /// <summary>Whether no artificial column is basic at a positive value.</summary>
    public bool IsFeasible()
    {
        var values = BasicValues();
        for (var position = 0; position < rows; position++)
        {
            // The first rows column indices are the artificials, so a basic index below rows that
            // is still positive means the demand is not yet met.
            if (basis[position] < rows && values[position] > Tolerance)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>The basic columns and their values, for rounding the fractional optimum into cutting plans.</summary>
    public (int[] Basis, double[] Values) BasicSolution() => ((int[])basis.Clone(), BasicValues());

    /// <summary>
    /// Pivots to the optimum of the current columns. Returns <c>false</c> when the iteration limit is reached
    /// first; a cancelled token throws.
    /// </summary>
    public bool Solve(int maxIterations, CancellationToken cancellationToken)
    {
        for (var iteration = 0; iteration < maxIterations; iteration++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Past the threshold the entering rule switches to Bland's rule, so a run that is
            // cycling on degenerate pivots still terminates.
            var column = ChooseEntering(iteration >= AntiCyclingThreshold);
            if (column < 0)
            {
                return true;
            }

            // An unbounded entering column stops the solve and reports success; with nonnegative
            // costs and patterns this should not happen.
            if (!Pivot(column))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>Reduced cost of a candidate column against the duals, for the column-generation callers.</summary>
    public double ReducedCost(double cost, double[] coefficients, double[] duals)
    {
        var reduced = cost;
        for (var row = 0; row < rows; row++)
        {
            reduced -= duals[row] * coefficients[row];
        }

        return reduced;
    }

    private int ChooseEntering(bool bland)
    {
        var duals = Duals();
        var chosen = -1;
        // Starting just below zero means only columns that improve the objective by more than the
        // tolerance can enter.
        var bestReduced = -Tolerance;
        for (var column = 0; column < columns.Count; column++)
        {
            var reduced = ReducedCost(costs[column], columns[column], duals);
            if (reduced >= -Tolerance)
            {
                continue;
            }

            // Bland's rule takes the first improving column, which terminates on degenerate problems;
            // otherwise the most improving column is taken.
            if (bland)
            {
                return column;
            }

            if (reduced < bestReduced)
            {
                bestReduced = reduced;
                chosen = column;
            }
        }

        return chosen;
    }

    private bool Pivot(int entering)
    {
        var direction = Multiply(columns[entering]);
        var values = BasicValues();

        var leaving = -1;
        var bestRatio = double.PositiveInfinity;
        for (var row = 0; row < rows; row++)
        {
            // Only rows where the entering direction is positive limit the step; others would stay
            // nonnegative however far it goes.
            if (direction[row] <= Tolerance)
            {
                continue;
            }

            var ratio = values[row] / direction[row];
            if (ratio < bestRatio - Tolerance
                || (ratio < bestRatio + Tolerance && leaving >= 0 && basis[row] < basis[leaving]))
            {
                bestRatio = ratio;
                leaving = row;
            }
        }

        // No row bounds the entering column.
        if (leaving < 0)
        {
            return false;
        }

        var pivot = direction[leaving];
        // The leaving row of the inverse is divided by the pivot first, because the other rows are
        // then reduced using that updated row.
        for (var row = 0; row < rows; row++)
        {
            inverse[leaving][row] /= pivot;
        }

        for (var row = 0; row < rows; row++)
        {
            // Rows with a zero direction entry are unchanged by the elimination.
            if (row == leaving || direction[row] == 0)
            {
                continue;
            }

            var factor = direction[row];
            for (var position = 0; position < rows; position++)
            {
                inverse[row][position] -= factor * inverse[leaving][position];
            }
        }

        basis[leaving] = entering;
        return true;
    }

    /// <summary>
    /// The basic values are recomputed from B inverse times the demand each time, so they are never
    /// stored and cannot drift from the basis.
    /// </summary>
    private double[] BasicValues() => Multiply(demand);

    private double[] Multiply(double[] vector)
    {
        var result = new double[rows];
        for (var row = 0; row < rows; row++)
        {
            var value = 0d;
            var inverseRow = inverse[row];
            for (var position = 0; position < rows; position++)
            {
                value += inverseRow[position] * vector[position];
            }

            result[row] = value;
        }

        return result;
    }
}
