using System;
using System.Text;

namespace SynoBex.MStructure
{
    /**
     * String attribute class.
     */
    class StringAttribute : AbstractAttribute
    {
        private String value;

        /**
        * @param name name of the attribute
        * @param value string value
        */
        public StringAttribute(string name, String value): base(name)
        {
            this.value = value;
        }

        /**
        * @param name name of the attribute; a value never set prints as ''
        */
        public StringAttribute(string name) : base(name)
        {
        }

        /// <summary>
        /// Three forms: null prints as '', text without a line feed as a quoted literal, text with
        /// one as sprintf('...').
        /// </summary>
        protected override string GetValueString()
        {
            String value = this.value; // escape a copy, so that the attribute prints the same each time
            if(value!=null)
            { 
                // The DBC file is read in (UTF-8) - so we a actually in UTF-8 encoding. 
                // And so must write as UTF-8
      
                Encoding enc = Encoding.Default; //System encoding
                Encoding enc2 = Encoding.UTF8;
                byte[] bytes = enc2.GetBytes(value);
                // Characters the system encoding cannot represent are replaced by its fallback
                // during this conversion.
                byte[] bytes2 = Encoding.Convert(enc2, enc, bytes);
                String str = enc.GetString(bytes2);
                // Only the full platform newline sequence becomes a space; a lone line feed is
                // left for the sprintf branch.
                value = str.Replace(Environment.NewLine, " ");

                // A quote inside a MATLAB char literal is written doubled; this holds for both
                // output forms.
                value = value.Replace("'", "''");
                if(value.IndexOf("\n")!=-1)
                {
                    // Values with remaining line breaks are written as
                    // value = sprintf(formatSpec);
                    // so that MATLAB prints the escaped string correctly
                    // when the script is called.

                    value = value.Replace("\\", "\\\\");
                    // Backslashes were doubled just before, so these new escapes stay single. For
                    // example, 5% followed by a line feed becomes sprintf('5%%\n').
                    value = value.Replace("\n", "\\n");
                    value = value.Replace("%", "%%");
                    return "sprintf('" + value + "')";
                }
                return "'" + value + "'";
            }
            return "''";
        }

        public override object Clone() {
            return MemberwiseClone();
        }
    }
}
