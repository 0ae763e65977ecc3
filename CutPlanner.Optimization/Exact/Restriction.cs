namespace CutPlanner.Optimization.Exact;

/// <summary>
/// A linked stack of branching restrictions: a pair of rows that must appear in a pattern
/// together, or must not appear in one pattern at all.
/// </summary>
internal sealed record Restriction(int Left, int Right, bool Together, Restriction? Parent)
{
    /// <summary>True when the pattern satisfies every restriction on the way to the root.</summary>
    public bool Allows(Pattern pattern)
    {
        for (var node = this; node is not null; node = node.Parent)
        {
            var withLeft = pattern.Counts[node.Left] > 0;
            var withRight = pattern.Counts[node.Right] > 0;
            // A together restriction fails when exactly one of the two rows is present; an apart
            // restriction fails when both are present.
            if (node.Together ? withLeft != withRight : withLeft && withRight)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>True when some restriction on the way to the root already holds these rows together (or apart).</summary>
    public bool Holds(int left, int right, bool together)
    {
        for (var node = this; node is not null; node = node.Parent)
        {
            // The pair matches in either order.
            if (node.Together == together
                && (node.Left == left && node.Right == right || node.Left == right && node.Right == left))
            {
                return true;
            }
        }

        return false;
    }
}

/// <summary>Disjoint-set over the rows of one node, merging those restricted together.</summary>
internal sealed class MergedLengths
{
    private readonly int[] parent;

    public MergedLengths(int count, Restriction? restrictions)
    {
        parent = new int[count];
        for (var index = 0; index < count; index++)
        {
            parent[index] = index;
        }

        for (var node = restrictions; node is not null; node = node.Parent)
        {
            if (node.Together)
            {
                Union(node.Left, node.Right);
            }
        }
    }

    public int Find(int row)
    {
        while (parent[row] != row)
        {
            // Path halving points each node at its grandparent as the search walks up, which keeps
            // the trees shallow.
            parent[row] = parent[parent[row]];
            row = parent[row];
        }

        return row;
    }

    private void Union(int left, int right)
    {
        var a = Find(left);
        var b = Find(right);
        if (a != b)
        {
            // The smaller index always becomes the root, so the root chosen for a group does not
            // depend on the order of merging.
            parent[Math.Max(a, b)] = Math.Min(a, b);
        }
    }
}
