using System;
using System.IO;

namespace SynoBex.MStructure
{
    /**
     * An element which stores only a text.
     */
    public class TextElement : IMStructElement
    {
        private String text;

        /**
         * @param text a text
         */
        public TextElement(String text)
        {
            this.text = text;
        }

        /**
         * Prints this element to the given StreamWriter.
         * 
         * @param path not used here.
         * @param idx not used here.
         * @param newParagraph not used here.
         * @param writer target writer
         * @return false
         * @throws Exception write error
         */
        public bool PrintElement(String path, int idx, bool newParagraph, StreamWriter writer)
        {
            // NewLine before the text plus the line end from WriteLine puts a blank line before
            // the text when earlier output ended with a newline.
            writer.WriteLine(writer.NewLine + text);
            // Always false; path, idx and newParagraph are ignored.
            return false;
        }

        /**
         * @return the text
         */
        public String GetName()
        {
            // The text doubles as the name, so SetName replaces the printed text.
            return text;
        }

        /**
         * sets the text
         */
        public void SetName(String name)
        {
            this.text = name;
        }

        /**
         * not used in this implementation
         */
        public int GetChildCount(String childName)
        {
            return 0;
        }

        /** 
         * Shallow copy of this element.
         */
        public Object Clone()
        {
            // A shallow copy is enough because the only field is an immutable string.
            return MemberwiseClone();
        }
    }
}
