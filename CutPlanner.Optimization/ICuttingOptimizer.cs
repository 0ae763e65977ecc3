using System.Threading;
using CutPlanner.Domain;

namespace CutPlanner.Optimization;

/// <summary>Converts a cutting task into an optimized cutting plan.</summary>
public interface ICuttingOptimizer
{
    string Name { get; }
    
    /// <summary>
    /// Honors the token so long optimizations can be cancelled.
    /// </summary>
    CuttingPlan Optimize(CuttingTask task, CancellationToken cancellationToken = default);
}
