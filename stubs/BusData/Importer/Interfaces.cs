// Stand-in for dSPACE's bus data importer interfaces (dSPACE.Common.BusData.Importer), not the real library.
using dSPACE.Common.BusData.Model.Interfaces;

namespace dSPACE.Common.BusData.Importer.Interfaces
{
    public enum EBusFileFormat { Undefined, AUTOSAR, FIBEX }
    public enum EFileSupportInfo { Undefined, Supported, NotSupported }
    public enum EMessageSeverity { Information, Warning, Error }
    public enum ESpecialDataGroupEntity { EntityCluster, EntityChannel, EntityAutosarNode }
    public enum ECompareOptions { None, Both }

    public interface IBusDataFileInformation
    {
        EBusFileFormat FileFormat { get; }
        string FileVersion { get; }
        EFileSupportInfo FileSupportInfo { get; }
    }

    public class MessageEventArguments : EventArgs
    {
        public int MainModuleNumber { get; set; }
        public int SubModuleNumber { get; set; }
        public int MessageId { get; set; }
        public string[] MessageParameters { get; set; }
        public EMessageSeverity MessageSeverity { get; set; }
    }

    public class CheckFailureEventArguments : MessageEventArguments
    {
        public ECheck FailedCheck { get; set; }
    }

    public delegate void MessageEventHandler(object sender, MessageEventArguments messageEventArguments);

    public class ImportFailedException : Exception
    {
        public ImportFailedException(MessageEventArguments messageData, string message) : base(message)
        {
            MessageData = messageData;
        }

        public MessageEventArguments MessageData { get; }
    }

    public interface IImportConfiguration
    {
        bool IsValidationEnabled { get; set; }
    }
    public interface IFeatureToggleConfiguration
    {
        void SetFeatureState(string feature, bool enabled);
    }
    public interface IAutosarSpecialDataGroupImportConfiguration
    {
        void ImportForEntity(ESpecialDataGroupEntity entity, ECompareOptions compareOptions, string gid, string value);
    }

    public interface IImportControl
    {
        void ImportClustersAndRelatedChannels(string path);
    }
    public interface IBusDataImporter : IImportControl
    {
        IImportConfiguration Configuration { get; }
        event MessageEventHandler ImportMessage;
        void ImportBusInformationForClusters(string path, string[] clusterIds);
    }
}
