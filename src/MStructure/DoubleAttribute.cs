using System;

namespace SynoBex.MStructure
{
    /**
     * Double attribute class.
     */
    class DoubleAttribute : AbstractAttribute
    {
        private double value;
        bool isNull;

        /**
         * @param name name of the attribute
         * @param value number value
         */
        public DoubleAttribute(string name, double value): base(name)
        {
            this.value = value;
        }

        /**
         * @param name name of the attribute
         */
        public DoubleAttribute(string name) : base(name)
        {
            // The value stays 0 here, and only isNull marks the attribute as empty.
            isNull = true;
        }

        protected override string GetValueString()
        {
            if (isNull)
                return MFile.emptyNumeric;

            // The round-trip "R" format with en-US writes a dot separator whatever the machine
            // locale.
            return value.ToString("R", MFile.cultureInfo);
        }

        public override object Clone() {
            return MemberwiseClone();
        }
    }
}
