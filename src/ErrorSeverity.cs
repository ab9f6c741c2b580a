using System;

namespace SynoBex
{
    /**
     * Enum class of used for error messages.
     */
    enum ErrorSeverity
    {
        /// <summary>
        /// The implicit values 0 to 2 rise with severity in declaration order.
        /// </summary>
        Info, Warning, Error
    }
}
