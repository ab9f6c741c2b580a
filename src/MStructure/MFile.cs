using System;
using System.Collections.Generic;
using System.IO;

namespace SynoBex.MStructure
{
    /**
     * Matlab m-file class.
     */
    class MFile :
        ComplexElement
    {
        /// <summary>
        /// A fixed en-US culture keeps the decimal point a dot on every machine.
        /// </summary>
        public static System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.GetCultureInfo("en-US");
        public static String emptyNumeric = "[]";

        /**
         * Constructor of a m-file structure.
         */
        public MFile()
        {
        }

        /**
         * writes this to the given StreamWriter.
         * 
         * @param writer the target
         * @throws IOException write error
         */
        public void Write(StreamWriter writer)
        {
            foreach (IList<IMStructElement> list in children.Values)
            {
                int idx;
                // Only groups of more than one element are numbered. Three elements get 1, 2 and
                // 3, while a single element gets -1, meaning no index.
                if(list.Count>1)
                    idx = 1;
                else
                    idx = -1;

                foreach (IMStructElement element in list)
                {
                    element.PrintElement("", idx, true, writer);
                    if (idx != -1)
                        idx++;
                }
            }
        }
    }
}
