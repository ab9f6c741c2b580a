using System;
using System.Collections.Generic;
using System.IO;

namespace SynoBex.MStructure
{
    /**
     * Structure class.
     */
    class Structure :
        ComplexElement, 
        IMStructElement
    {
        /// <summary>
        /// Used as this structure's segment in the printed MATLAB path.
        /// </summary>
        private String name;

        /**
         * @param name name of this
         */
        public Structure(String name)
        {
            this.name = name;
        }

        /**
         * Prints this element and all child elements to the given StreamWriter.
         * 
         * @param path path to prefix for the output
         * @param idx this elements idx if it is in a 1..n list (only when called from other Structures)
         * @param newParagraph does the previous element end with '\n'
         * @param writer target writer
         * @return did this element end with '\n'
         * @throws Exception write error
         */
        virtual public bool PrintElement(String path, int idx, bool newParagraph, StreamWriter writer)
        {
            // Starts on a fresh line so the block is separated from the previous element's output.
            if (!newParagraph)
                writer.WriteLine();


            foreach (IList<IMStructElement> list in children.Values)
            {
                int idx2;
                // Several children under one name are printed as a 1-based MATLAB array; a single
                // child gets -1 and no index.
                if (list.Count > 1)
                    idx2 = 1;
                else
                    idx2 = -1;

                foreach (IMStructElement element in list)
                {
                    // idx is this structure's own index from its parent; path "a.", name "b" and
                    // idx 2 give child paths "a.b(2).".
                    if (idx >= 0)
                        newParagraph = element.PrintElement(path + GetName() + "(" + Convert.ToString(idx) + ").", idx2, newParagraph, writer);
                    else
                        newParagraph = element.PrintElement(path + GetName() + ".", idx2, newParagraph, writer);
                    if (idx2 != -1)
                        idx2++;
                }
            }

            if (!newParagraph)
                writer.WriteLine();
            // Always true, because the block is closed with a line break above when needed.
            return true;
        }

        /**
         * Value getter.
         * 
		 * @return name of this
		 */
        public String GetName()
        {
            return name;
        }

        /** 
         * Value setter.
         * 
         * @param name name of this
         */
        public void SetName(String name)
        {
            this.name = name;
        }

        /** 
         * Deep copy of this structure and all child elements.
         */
        public Object Clone()
        {
            // MemberwiseClone shares the children dictionary and the name set with the original;
            // both are replaced so changes to the copy stay local.
            Structure ret = (Structure)MemberwiseClone();
            ret.children = new Dictionary<string, IList<IMStructElement>>();
            ret.listChildNames = new HashSet<String>(listChildNames);
            foreach (String key in children.Keys)
            {
                IList<IMStructElement> list = new List<IMStructElement>();
                foreach (IMStructElement element in children[key])
                {
                    list.Add((IMStructElement)element.Clone());
                }
                ret.children.Add(key, list);
            }
            return ret;
        }
    }
}
