using System;

namespace SynoBex
{
    /// <summary>
    /// This exception is thrown when a source CBD import exception must be canceled because 
    /// there is no possible target frame.
    /// </summary>
    class CancelFrameExportException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CancelFrameExportException"/> class.
        /// </summary>
        public CancelFrameExportException()
        {
        }
    }
}
