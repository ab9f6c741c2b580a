/*
 * Every test builds a ProgramRunner, passes arguments to Program.CallAdapter as if from the
 * command line, and reads back the console text and the files written into a fresh temporary
 * folder. Console.SetOut changes the whole process, so the assembly attribute below turns off
 * parallel test runs.
 */
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SynoBex.Tests
{
    /// <summary>Runs the program from its start with console output captured, in a folder of its own.</summary>
    internal sealed class ProgramRunner : IDisposable
    {
        /// <summary>
        /// Each runner gets a new temporary folder, which Dispose deletes with all its files.
        /// </summary>
        public string Folder { get; } = Directory.CreateTempSubdirectory("synobex").FullName;

        /// <summary>
        /// Output is null until the first Run and is replaced by each later Run.
        /// </summary>
        public string Output { get; private set; }

        public static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

        /// <summary>Writes a variant of a data file, each pair replacing its first text with its second.</summary>
        public string Variant(string dataFile, params (string Old, string New)[] replacements)
        {
            string text = File.ReadAllText(DataFile(dataFile));
            foreach ((string oldText, string newText) in replacements)
            {
                // A pair whose old text is missing fails the test instead of silently leaving the
                // file unchanged. Later pairs see the text after earlier replacements.
                Assert.Contains(oldText, text);
                text = text.Replace(oldText, newText);
            }
            // The name depends only on the data file, so a second variant of the same file in one
            // runner overwrites the first.
            string path = Path.Combine(Folder, "variant_" + dataFile);
            File.WriteAllText(path, text);
            return path;
        }

        public string PathOf(string name) => Path.Combine(Folder, name);

        public string Read(string name) => File.ReadAllText(PathOf(name));

        public int Run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter captured = new StringWriter(new StringBuilder());
            Console.SetOut(captured);
            try
            {
                return new Program().CallAdapter(args);
            }
            finally
            {
                // The finally block restores the console and saves the captured text even when
                // CallAdapter throws.
                Console.SetOut(console);
                Output = captured.ToString();
            }
        }

        public void Dispose() => Directory.Delete(Folder, true);
    }
}
