using System;
using System.Text;
using System.Collections.Generic;

namespace SynoBex.MStructure
{
    /// <summary>
    /// A IMStructElement that represents a String-Attribute holding as array.
    /// </summary>
    internal class StringCellArrayAttribute : AbstractAttribute
    {
        /// <summary>
        /// A list of all values of this attribute.
        /// </summary>
        private IList<String> values;


        /// <summary>
        /// Creates a new StringCellArrayAttribute
        /// </summary>
        /// <param name="name">Name of the attribute.</param>
        public StringCellArrayAttribute(String name)
            : base(name)
        {
            this.values = new List<String>();
        }


        /// <summary>
        /// Adds a value to the list of values.
        /// </summary>
        /// <param name="value">The value to be added.</param>
        public void AddValue(String value)
        {
            this.values.Add(value);
        }

        /// <summary>
        /// Returns a string with all values in the format "'string cell 1', 'string cell 2'"
        /// </summary>
        /// <returns>String with all values.</returns>
        protected override String GetValueString()
        {
            StringBuilder valuesStr = new StringBuilder();
            int cnt = 1;

            valuesStr.Append("{");
            foreach (string value in this.values)
            {
                // Each value is quoted as is, so "a" and "b" give "{'a', 'b'}". A null value
                // appends nothing and prints as ''.
                valuesStr.Append("'");
                valuesStr.Append(value);
                valuesStr.Append("'");
                // The separator is skipped after the last value, so there is no trailing ", ".
                if (cnt < this.values.Count)
                {
                    valuesStr.Append(", ");
                }
                cnt++;
            }
            valuesStr.Append("}");
            return valuesStr.ToString();
        }

        /// <summary>
        /// Clones this element.
        /// </summary>
        /// <returns>A (deep) clone of this element.</returns>
        public override object Clone()
        {
            StringCellArrayAttribute clone = (StringCellArrayAttribute)this.MemberwiseClone();
            // A fresh list is needed because MemberwiseClone would share it. The string items
            // themselves are shared, which is harmless because strings are immutable.
            clone.values = new List<String>();
            foreach (String value in this.values)
            {
                clone.values.Add(value);
            }
            return clone;
        }

        /// <summary>
        /// The number of elements.
        /// </summary>
        public int ValueCount
        {
            get
            {
                return this.values.Count;
            }
        }

        /// <summary>
        /// Returns true if the given Value is held.
        /// </summary>
        public bool ContainsValue(String value)
        {
            // This uses default string equality, which is case-sensitive and ordinal. Duplicates
            // may be held.
            return this.values.Contains(value);
        }
    }
}
