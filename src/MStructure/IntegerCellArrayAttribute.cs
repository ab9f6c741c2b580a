using System;
using System.Text;
using System.Collections.Generic;

namespace SynoBex.MStructure
{
    /// <summary>
    /// A IMStructElement that represents a Int-Attribute holding as array.
    /// </summary>
    internal class IntegerCellArrayAttribute : AbstractAttribute
    {
        /// <summary>
        /// A list of all values of this attribute.
        /// </summary>
        private IList<long> values;


        /// <summary>
        /// Creates a new IntegerCellArrayAttribute
        /// </summary>
        /// <param name="name">Name of the attribute.</param>
        public IntegerCellArrayAttribute(String name)
            : base(name)
        {
            this.values = new List<long>();
        }


        /// <summary>
        /// Adds a value to the list of values.
        /// </summary>
        /// <param name="value">The value to be added.</param>
        public void AddValue(long value)
        {
            this.values.Add(value);
        }

        /// <summary>
        /// Returns a sting with all values in the format "1, 2, 3"
        /// </summary>
        /// <returns>String containing all values.</returns>
        protected override String GetValueString()
        {
            StringBuilder valuesStr = new StringBuilder();
            int cnt = 1;

            // The output is wrapped in braces, so an empty list still yields "{}". Values 1, 2, 3
            // yield "{1, 2, 3}".
            valuesStr.Append("{");
            foreach (long value in this.values)
            {
                valuesStr.Append(value);
                // cnt is the 1-based position of the current value. The separator is added only
                // before another value follows, so there is no trailing ", ".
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
        /// Returns a (deeb) clone of this attribute.
        /// </summary>
        /// <returns>(Deep) clone of this attribute.</returns>
        public override object Clone()
        {
            IntegerCellArrayAttribute clone = (IntegerCellArrayAttribute)this.MemberwiseClone();
            // MemberwiseClone copies the list reference. Replacing it keeps AddValue on the clone
            // from changing the original's values.
            clone.values = new List<long>();
            foreach (long value in this.values)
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
        public bool ContainsValue(long value)
        {
            // This is a linear search. Duplicates can be present, since AddValue never checks for
            // them.
            return this.values.Contains(value);
        }
    }
}
