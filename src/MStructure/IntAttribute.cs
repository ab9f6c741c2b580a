using System;
using System.Globalization;

namespace SynoBex.MStructure
{
    /**
     * Int attribute class
     */
    class IntAttribute : AbstractAttribute
    {
        private long value;
        /// <summary>
        /// Set only by the name-only constructor; value then stays 0 and is never printed.
        /// </summary>
        bool isNull;

        /**
         * @param name name of the attribute
         * @param value number value
         */
        public IntAttribute(string name, long value): base(name)
        {
            this.value = value;
        }

        /**
         * @param name name of the attribute
         */
        public IntAttribute(string name) : base(name)
        {
            isNull = true;
        }

        protected override string GetValueString()
        {
            if (isNull)
                return MFile.emptyNumeric;

            // Invariant culture keeps the M file output independent of the machine's locale.
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public override object Clone() {
            return MemberwiseClone();
        }

        /**
         * @return the whole number value as integer
         * -1 if null
         */
        public long GetIntValue()
        {
            // A stored -1 and a null attribute both return -1.
            if (isNull)
                return -1;

            return value;
        }
    }
}
