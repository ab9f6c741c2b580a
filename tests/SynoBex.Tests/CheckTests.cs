/*
 * Runs the program's -check mode and inspects its exit code, its console output and the MATLAB
 * function it writes, which reports file format, version, support state, cluster names and errors.
 * Inputs are can.arxml, copies edited by runner.Variant from text replacement pairs, or small
 * files written here. Each output is read back by name from the runner's folder.
 */
using Xunit;

namespace SynoBex.Tests
{
    public class CheckTests
    {
        [Fact]
        public void CheckWritesFormatVersionSupportAndClusters()
        {
            using ProgramRunner runner = new ProgramRunner();

            // The arguments are mode, input file and output file. The function header takes its
            // name from the output file, so Info.m yields Info(OPTS).
            int exitCode = runner.Run("-check", ProgramRunner.DataFile("can.arxml"), runner.PathOf("Info.m"), "1");

            Assert.Equal((int)ExceptionalExitCodes.Success, exitCode);
            string info = runner.Read("Info.m");
            Assert.StartsWith("function VersionInformation = Info(OPTS)", info);
            Assert.Contains("VersionInformation.FileFormat = 'AUTOSAR';", info);
            Assert.Contains("VersionInformation.FileVersion = '4.3.0';", info);
            Assert.Contains("VersionInformation.FileSupportInfo = 'Supported';", info);
            // Cluster names form a MATLAB cell array with a space after each entry, the last one
            // included.
            Assert.Contains("VersionInformation.AvailableClusters = {'Body' 'Chassis' };", info);
            Assert.Contains("VersionInformation.Error = {};", info);
        }

        [Fact]
        public void ChannelWithoutControllersGivesSomeEcuAssignmentsAreMissing()
        {
            using ProgramRunner runner = new ProgramRunner();
            // With all three controller references removed, no ECU is attached to the channel, and
            // -check returns this distinct exit code instead of Success.
            string file = runner.Variant("can.arxml",
                ("<COMM-CONTROLLER-REF DEST=\"CAN-COMMUNICATION-CONTROLLER\">/ECUs/Engine/EngineCtrl</COMM-CONTROLLER-REF>", string.Empty),
                ("<COMM-CONTROLLER-REF DEST=\"CAN-COMMUNICATION-CONTROLLER\">/ECUs/Brake/BrakeCtrl</COMM-CONTROLLER-REF>", string.Empty),
                ("<COMM-CONTROLLER-REF DEST=\"CAN-COMMUNICATION-CONTROLLER\">/ECUs/Gateway/GatewayCtrl</COMM-CONTROLLER-REF>", string.Empty));

            Assert.Equal((int)ExceptionalExitCodes.SomeEcuAssignmentsAreMissing, runner.Run("-check", file, runner.PathOf("Info.m"), "1"));
        }

        [Fact]
        public void ForeignNamespaceFailsValidationUnlessTheSchemaCheckIsDisabled()
        {
            using ProgramRunner runner = new ProgramRunner();
            // The inserted element keeps the XML well-formed but puts an element from a foreign
            // namespace where the schema does not allow it.
            string file = runner.Variant("can.arxml", ("<AR-PACKAGES>", "<AR-PACKAGES><x:EXTRA xmlns:x=\"urn:other\"/>"));

            Assert.Equal((int)ExceptionalExitCodes.SomethingWentWrong, runner.Run("-check", file, runner.PathOf("Failed.m"), "1"));
            string failed = runner.Read("Failed.m");
            // A failed check still writes the function, with an empty cluster list and the
            // validation message as error description.
            Assert.Contains("VersionInformation.AvailableClusters = {};", failed);
            Assert.Contains("Desc = 'Schema validation failed: the element EXTRA is in the namespace urn:other", failed);
            Assert.Equal((int)ExceptionalExitCodes.SomethingWentWrong, runner.Run("-get", file, runner.PathOf("Failed.m"), "1"));

            // The variable is process-wide. The finally block clears it even when an assertion
            // fails, so later runs validate again.
            Environment.SetEnvironmentVariable("RTIMMSU_EVROLIA_DISABLE_SCHEMA_CHECK", "1");
            try
            {
                Assert.Equal((int)ExceptionalExitCodes.Success, runner.Run("-check", file, runner.PathOf("Retried.m"), "1"));
                Assert.Equal((int)ExceptionalExitCodes.Success, runner.Run("-get", file, runner.PathOf("Bus.m"), "1"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("RTIMMSU_EVROLIA_DISABLE_SCHEMA_CHECK", null);
            }
            Assert.Contains("VersionInformation.AvailableClusters = {'Body' 'Chassis' };", runner.Read("Retried.m"));
            // -get writes its data into Bus_AUX.m next to Bus.m.
            Assert.Contains("EVROLIAData.can.Clusters.ClusterList = {'Body', 'Chassis'};", runner.Read("Bus_AUX.m"));
        }

        [Fact]
        public void OtherFilesAreDetectedByTheirRootElement()
        {
            using ProgramRunner runner = new ProgramRunner();
            File.WriteAllText(runner.PathOf("bus.xml"), "<?xml version=\"1.0\"?><FIBEX xmlns=\"http://www.asam.net/xml/fbx\" VERSION=\"3.1.0\"/>");
            File.WriteAllText(runner.PathOf("other.xml"), "<?xml version=\"1.0\"?><root/>");
            File.WriteAllText(runner.PathOf("broken.arxml"), "<AUTOSAR xmlns=\"http://autosar.org/schema/r4.0\"><AR-PACKAGES></AUTOSAR>");

            // Format and version come from the FIBEX root element and its VERSION attribute, and
            // this format is reported as not supported.
            runner.Run("-check", runner.PathOf("bus.xml"), runner.PathOf("Fibex.m"));
            string fibex = runner.Read("Fibex.m");
            Assert.Contains("VersionInformation.FileFormat = 'FIBEX';", fibex);
            Assert.Contains("VersionInformation.FileVersion = '3.1.0';", fibex);
            Assert.Contains("VersionInformation.FileSupportInfo = 'NotSupported';", fibex);

            // The version is taken from the schema file name, so a numbered schema yields '00049'
            // rather than a dotted version.
            runner.Run("-check", runner.Variant("can.arxml", ("AUTOSAR_4-3-0.xsd", "AUTOSAR_00049.xsd")), runner.PathOf("Numbered.m"));
            Assert.Contains("VersionInformation.FileVersion = '00049';", runner.Read("Numbered.m"));

            // A root element the program does not know ends the run before any output: usage text
            // is printed and no file is written.
            Assert.Equal((int)ExceptionalExitCodes.SomethingWentWrong, runner.Run("-check", runner.PathOf("other.xml"), runner.PathOf("Other.m")));
            Assert.Contains("Please supply the following parameters:", runner.Output);
            Assert.False(File.Exists(runner.PathOf("Other.m")));

            Assert.Equal((int)ExceptionalExitCodes.SomethingWentWrong, runner.Run("-check", runner.PathOf("broken.arxml"), runner.PathOf("Broken.m")));
            Assert.Contains("is not well-formed XML", runner.Output);
            // Here the parser's quotes around the tag name are doubled inside the MATLAB string.
            // The -get error text below carries the tag name without them.
            Assert.Contains("XML: The ''AR-PACKAGES'' start tag", runner.Read("Broken.m"));
            Assert.Equal((int)ExceptionalExitCodes.SomethingWentWrong, runner.Run("-get", runner.PathOf("broken.arxml"), runner.PathOf("BrokenBus.m"), "1"));
            Assert.Contains("ErrorData.Error(1).ErrorType = 'error';", runner.Read("BrokenBus_AUX.m"));
            Assert.Contains("is not well-formed XML: The AR-PACKAGES start tag", runner.Read("BrokenBus_AUX.m"));
        }
    }
}
