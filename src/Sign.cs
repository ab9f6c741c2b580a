using System;

namespace SynoBex
{
    /**
     * Enum class of all possible signal types.
     */
    enum Sign
    {
        SIGNED = -1,
        UNSIGNED = +1,
        FLOAT_OR_DOUBLE = 2,
        /// <summary>
        /// UNKNOWN is zero, so an unset Sign field reads as UNKNOWN.
        /// </summary>
        UNKNOWN = 0
    }
}
