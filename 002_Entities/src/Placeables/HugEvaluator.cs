using UnityEngine;

namespace Placeables
{
    /// <summary>
    /// Defines a common interface for all
    /// possible evaluator algorithms.
    /// </summary>
    public interface HugEvaluator
    {
        /// <summary>
        /// Returns true when the position passes the placement test.
        /// </summary>
        bool Evaluate(Vector2 position);
    }
}
