// Stand-in for dSPACE's message resource handler (dSPACE.Common.MessageResourceHandler), not the real library.
// Message texts come from *.msgres files, one message a line: MAIN;SUB;ID;text with %1 %2
using System.Globalization;

namespace dSPACE.Common.MessageResourceHandler
{
    public interface ITextResourceContainer
    {
        void AddResource(FileInfo resourceFile);
        string GetMessageText(int mainModuleNumber, int subModuleNumber, int messageId, CultureInfo culture);
    }

    public static class TextResourceContainerFactory
    {
        public static ITextResourceContainer Create() => new TextResourceContainer();
    }

    internal class TextResourceContainer : ITextResourceContainer
    {
        private readonly Dictionary<(int, int, int), string> texts = new();

        public void AddResource(FileInfo resourceFile)
        {
            foreach (string line in File.ReadAllLines(resourceFile.FullName))
            {
                string[] parts = line.Split(';', 4);
                if (parts.Length == 4 && int.TryParse(parts[0], out int main) && int.TryParse(parts[1], out int sub) && int.TryParse(parts[2], out int id))
                {
                    texts[(main, sub, id)] = parts[3];
                }
            }
        }

        public string GetMessageText(int mainModuleNumber, int subModuleNumber, int messageId, CultureInfo culture)
        {
            if (texts.TryGetValue((mainModuleNumber, subModuleNumber, messageId), out string text))
            {
                return text;
            }
            throw new KeyNotFoundException($"No message text {mainModuleNumber};{subModuleNumber};{messageId}.");
        }
    }
}
