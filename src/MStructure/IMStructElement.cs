/*
 * Defines the contract shared by printable, cloneable named elements.
 */
using System;
using System.IO;

namespace SynoBex.MStructure
{
    /**
     * Interface for all m-file elements.
     */
    interface IMStructElement : ICloneable
    {
        String GetName();
        void SetName(String name);
        /// <summary>
        /// Returns whether the output ended with a line break, which the caller passes on as
        /// newParagraph.
        /// </summary>
        bool PrintElement(String path, int idx, bool newParagraph, StreamWriter writer);
        int GetChildCount(String childName);
    }
}
