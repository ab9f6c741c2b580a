using System;
using System.IO;

namespace SynoBex.MStructure
{
    /// <summary>
    /// Abstract representation for a attribute M-structure element. 
    /// </summary>
    /// <remarks>
    /// An attribute M-structure element cannot have any children. (GetChildCount(...) will always return 0)
    /// </remarks>
    internal abstract class AbstractAttribute : IMStructElement, ICloneable
    {
        /// <summary>
        /// Name of the attribue element.
        /// </summary>
        private string name;

        /// <summary>
        /// Returns the value of the element as a string.
        /// </summary>
        /// <returns>Value of element as string.</returns>
        protected abstract string GetValueString();

        /// <summary>
        /// Returns a copy of this element.
        /// </summary>
        /// <returns>(Deep) copy of element.</returns>
        public abstract object Clone();


        /// <summary>
        /// Creates a new instance of the AbstractAttribute
        /// </summary>
        /// <param name="name">Name of the attribute</param>
        public AbstractAttribute(string name)
        {
            // The name is stored as given, with no null check. A null name concatenates as empty
            // text when printed.
            this.name = name;
        }

        #region IMStructElement Members

        /// <summary>
        /// Prints this element in the M-File style into a given StreamWriter
        /// </summary>
        /// <param name="path">The path to which is prepended to write the current element.</param>
        /// <param name="idx">
        /// <b>REMARK: Do not use this element in new code! Use newParagraph instead.</b><br/>
        /// <b>->Used only for compatibility with old tools</b><br/>
        /// Index of the given element. 
        /// A value smaller than zero means: Use name without index!
        /// </param>
        /// <param name="newParagraph">Shall this element start a new paragraph?</param>
        /// <param name="stream">The writer to print the output text to.</param>
        /// <returns>Always false, as an attribute never starts a new paragraph.</returns>
        public bool PrintElement(string path, int idx, bool newParagraph, StreamWriter stream)
        {
            // do not print new paragraph in case of attributes

            if (idx >= 0)
            {
                // An idx of zero or more writes the indexed form. For example, path "a.", name
                // "x", idx 2 and value "5" give "a.x(2) = 5;".
                stream.WriteLine(path + GetName() + "(" + idx + ") = " + GetValueString() + ";");

            }
            else
            {
                // Any negative idx drops the index: "a.x = 5;". The path is prepended verbatim, so
                // it must already end with its separator.
                stream.WriteLine(path + GetName() + " = " + GetValueString() + ";");
            }

            // The caller reads false as "no paragraph started". The newParagraph argument is
            // ignored for attributes.
            return false; // we are still in the same paragraph
        }


        /// <summary>
        /// Name of the element.
        /// </summary>
        /// <remarks>
        /// Name of the element is only a simple description of the kind of element not necessarily a unique identifier.
        /// </remarks>
        public string GetName()
        {
            return this.name;
        }

        /// <summary>
        /// Sets the name of the element.
        /// </summary>
        /// <remarks>
        /// Name of the element is only a simple description of the kind of element not necessarily a unique identifier.
        /// </remarks>
        /// <param name="name">The new name of the element.</param>
        public void SetName(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Returns the number of children containing the given name. This is usually 0 or 1.
        /// </summary>
        /// <param name="childName">The name to search for.</param>
        /// <returns>The number of Children containing the name given.</returns>
        public int GetChildCount(string childName)
        {
            // childName is not examined; the result is 0 for any name.
            return 0; // an attribute element CANNOT have children!
        }

        #endregion
    }
}
