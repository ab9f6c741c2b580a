/*
 * Tests drive the program through ProgramRunner. They check that -hash prints the lowercase hex
 * SHA-512 of the input file, whether or not an output path is given. They also check that wrong
 * parameter lists and a missing input file end with the ArtificialException exit code.
 */
using System.Security.Cryptography;
using Xunit;

namespace SynoBex.Tests
{
    public class HashTests
    {
        [Fact]
        public void HashPrintsTheSha512OfTheFile()
        {
            using ProgramRunner runner = new ProgramRunner();
            string file = ProgramRunner.DataFile("can.arxml");

            int exitCode = runner.Run("-hash", file, runner.PathOf("OUT.m"));

            Assert.Equal(0, exitCode);
            // The expected value is computed here: 64 hash bytes become 128 uppercase hex
            // characters, lowered to match the printed form, and Trim drops the line ending from
            // the captured console text.
            Assert.Equal(Convert.ToHexString(SHA512.HashData(File.ReadAllBytes(file))).ToLowerInvariant(), runner.Output.Trim());
            // Output is replaced on every Run, so this second comparison checks the run without an
            // output path only.
            Assert.Equal(0, runner.Run("-hash", file));
            Assert.Equal(Convert.ToHexString(SHA512.HashData(File.ReadAllBytes(file))).ToLowerInvariant(), runner.Output.Trim());
        }

        [Fact]
        public void WrongArgumentsAndMissingFilesExitWithArtificialException()
        {
            using ProgramRunner runner = new ProgramRunner();

            Assert.Equal((int)ExceptionalExitCodes.ArtificialException, runner.Run("-check", ProgramRunner.DataFile("can.arxml")));
            Assert.Contains("Please supply the following parameters:", runner.Output);
            Assert.Equal((int)ExceptionalExitCodes.ArtificialException, runner.Run("-hash", runner.PathOf("missing.arxml"), runner.PathOf("OUT.m")));
            // Every successful -get in these tests passes a fourth argument, "1"; without it the
            // parameter help is printed again.
            Assert.Equal((int)ExceptionalExitCodes.ArtificialException, runner.Run("-get", ProgramRunner.DataFile("can.arxml"), runner.PathOf("OUT.m")));
            Assert.Contains("Please supply the following parameters:", runner.Output);
        }
    }
}
