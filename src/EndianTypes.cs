using System;

namespace SynoBex
{
    /**
     * Enum class of all supported byte order types.
     */
    enum EndianTypes
    {
        /// <summary>
        /// BIG_ENDIAN is zero, so an unset field reads as big endian.
        /// </summary>
        BIG_ENDIAN = 0,
        LITTLE_ENDIAN = 1,
        OPAQUE = 2
    }
}
