/*
 * Optimization choices: none, time or cost.
 */
using System;

namespace Valdero.Entity
{
    [Serializable]
    public enum OptimizationStrategy
    {
        [Text("NONE", "no optimization")]
        NONE,
        [Text("TIME", "optimize for time")]
        TIME_OPTIMIZATION,
        [Text("COST", "optimize for cost")]
        COST_OPTIMIZATION,
        /// <summary>
        /// Aliases share the values of the entries above, so OptimizeTime equals TIME_OPTIMIZATION,
        /// which is 1.
        /// </summary>
        OptimizeTime = TIME_OPTIMIZATION,
        OptimizeCost = COST_OPTIMIZATION
    }
}
