using System;

namespace SynoBex
{
    /// <summary>
    /// Enum for the conversion state of signals.
    /// </summary>
    public enum EConversionState
    {
        /// <summary>
        /// no conversion necessary as the data type is already physical (float).
        /// </summary>
        NoConversion,
        /// <summary>
        /// the conversion was executed (int -> physical)
        /// </summary>
        ConversionExecuted,
        /// <summary>
        /// conversion wanted but missing layout information
        /// </summary>
        MissingLayoutInformation
    }
}
