using System;
using JetBrains.Annotations;

namespace GS
{
    /// <summary>
    /// Type of indicator.
    /// </summary>
    [UsedImplicitly]
    public enum GSIndicatorType
    {
        /// <summary>
        /// Members are stored by position.
        /// </summary>
        Move1,
        Move2
    }
}
