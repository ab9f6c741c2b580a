using System;

namespace SynoBex
{
    /**
     * Enum class of all possible signal raw data types.
     */
    enum DataTypes
    {
        /// <summary>
        /// Values start at 1, so zero, the default of the enum, matches no member.
        /// </summary>
        FLOAT = 1,
        INT = 2,
        STRING = 3,
        HEX = 4,
        ENUM = 5  
    }
}
