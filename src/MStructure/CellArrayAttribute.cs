using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SynoBex.MStructure
{
    /// <summary>
    /// A cell array attribute is an Attribute that consists of a list of strings.
    /// </summary>
    internal class CellArrayAttribute : AbstractAttribute
    {
        /// <summary>
        /// The collected values of the cell array.
        /// </summary>
        private IList<string> values;

        /// <summary>
        /// Initializes a new instance of the <see cref="CellArrayAttribute"/> class.
        /// </summary>
        /// <param name="name">The attribute name.</param>
        public CellArrayAttribute(string name)
            :base(name)
        {
            this.values = new List<string>();
        }

        /// <summary>
        /// Adds a value to the cell array.
        /// </summary>
        /// <param name="value">The new value.</param>
        public void AddValue(string value)
        {
            this.values.Add(value);
        }

        /// <summary>
        /// Returns the MATLAB compatible string representation of the value.
        /// </summary>
        /// <returns>Printable value.</returns>
        protected override string GetValueString()
        {
            StringBuilder builder = new StringBuilder();
            int index = 1;
            builder.Append("{");
            foreach (string value in this.values)
            {
                builder.Append("'");
                // MATLAB escapes a single quote inside a quoted string by doubling it.
                builder.Append(value.Replace("'", "''"));
                builder.Append("'");
                if (index < this.values.Count)
                {
                    builder.Append(", ");
                }
                index++;
            }
            builder.Append("}");
            return builder.ToString();
        }

        /// <summary>
        /// Clones the instance.
        /// </summary>
        /// <returns>Deep copy of this instance.</returns>
        public override object Clone()
        {
            // MemberwiseClone would share the list, so a new list is built; the strings themselves
            // are immutable and can be shared.
            CellArrayAttribute attr = (CellArrayAttribute)this.MemberwiseClone();
            attr.values = new List<string>();
            foreach (string val in this.values)
            {
                attr.values.Add(val);
            }
            return attr;
        }

        /// <summary>
        /// Gets the current value count.
        /// </summary>
        /// <value>The current value count.</value>
        public int ValueCount
        {
            get { return this.values.Count; }
        }
    }
}
