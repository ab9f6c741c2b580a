/*
 * Loads one CAN cluster from a bus-description file into a data model and collects the import's
 * messages as severity-tagged entries in a ChannelMetaInfo. The constructor deletes an old log
 * file next to the source file and loads message-resource files. InitializeImport calls
 * StartImport, which lists the clusters with a separate importer, picks the cluster chosen by the
 * 1-based busID, and imports its bus information into the shared dataModel field. Importer events
 * and import failures pass through OnImportMessage, which formats their text with
 * FormatMessageText and records them. GetBusDataFileInformation must run before the three
 * file-info getters, because they read the field it sets.
 */
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using dSPACE.Common.BusData.Importer;
using dSPACE.Common.BusData.Importer.Helper;
using dSPACE.Common.BusData.Importer.Interfaces;
using dSPACE.Common.BusData.Model.Interfaces;
using dSPACE.Common.MessageResourceHandler;

namespace SynoBex
{
    internal class BusDataAdapter
    {
        /// <summary>
        /// Replaced on every CreateEmptyDataModel call, so after InitializeImport it holds the
        /// model filled by the last StartImport.
        /// </summary>
        private IModel dataModel = null;
        /// <summary>
        /// Stays null until GetBusDataFileInformation runs; GetBusFileFormat, GetBusFileVersion and
        /// GetFileSupportInfo dereference it without a check.
        /// </summary>
        private IBusDataFileInformation? busDataFileInformation;
        /// <summary>
        /// Filled with the .msgres resources by the constructor and read by FormatMessageText; if
        /// the source file name is empty, it stays an empty container.
        /// </summary>
        private ITextResourceContainer textResourceContainer;
        private const string ErrorGettingFormattedText = "An error occurred when trying to get the formatted message text: ";
        private const string NotEnoughParameter = "There are not enough parameter items available for message text replacement.";


        /// <summary>
        /// Created lazily by whichever path first has a message to record, so it may still be null
        /// if an import produced no recorded message.
        /// </summary>
        private ChannelMetaInfo? channelMetaInfo = null;

        internal ChannelMetaInfo? ChannelMetaInfo
        {
            get { return channelMetaInfo; }
            set { channelMetaInfo = value; }
        }

        /// <summary>
        /// These three flags are rewritten from environment variables at the start of each
        /// StartImport call; only the exact value "1" sets a flag to true.
        /// </summary>
        public static bool disableInfos = false;
        public static bool disableWarnings = false;
        public static bool disableErrors = false;
        private static string destinationFolder = string.Empty;
        string sourceFileName = string.Empty;
        /// <summary>
        /// Culture that OnImportMessage passes to FormatMessageText when looking up message texts.
        /// </summary>
        protected readonly CultureInfo defaultCultureInfo = new CultureInfo("en-US");
        // Pattern used to replace message parameters
        private static readonly Regex ParamPattern = new Regex("%[1-9][0-9]*", RegexOptions.Compiled);

        /// <summary>
        /// Any exception during log deletion or resource loading is written to the console and
        /// swallowed, so construction never fails and the container may be only partly loaded.
        /// </summary>
        public BusDataAdapter(string sourceFileName)
        {
            textResourceContainer = TextResourceContainerFactory.Create();
            this.sourceFileName = sourceFileName;
            string logPath = string.Empty;
            try
            {
                // With an empty name there is no log to delete and no resources are loaded.
                if (!String.IsNullOrEmpty(this.sourceFileName))
                {
                    // remove old log file
                    logPath = Path.ChangeExtension(this.sourceFileName, ".log");
                    // The log shares the source's base name, for example bus.arxml gives bus.log
                    // in the same folder.
                    if (File.Exists(logPath))
                    {
                        File.Delete(logPath);
                    }
                                        // initialize message resource container here:
                    textResourceContainer = TextResourceContainerFactory.Create();
                    // find message resource files
                    var msgResPaths = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "*.msgres", SearchOption.TopDirectoryOnly);
                    // Each .msgres file in the folder of the calling assembly is added; other
                    // folders and subfolders are not searched.
                    foreach (var resPath in msgResPaths)
                    {
                        textResourceContainer.AddResource(new FileInfo(resPath));
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// Creates a new empty model and also stores it in the field, discarding any earlier model.
        /// </summary>
        internal IModel CreateEmptyDataModel()
        {
            this.dataModel = BusDataImporterFactory.CreateEmptyDataModel();
            return this.dataModel;
        }

        internal EBusFileFormat GetBusFileFormat()
        {
            return this.busDataFileInformation.FileFormat;
        }

        internal string GetBusFileVersion()
        {
            return this.busDataFileInformation.FileVersion;
        }

        internal EFileSupportInfo GetFileSupportInfo()
        {
            return this.busDataFileInformation.FileSupportInfo;
        }

        /// <summary>
        /// Reads the file information again from sourceFileName on each call and caches it for the
        /// three getters above.
        /// </summary>
        internal IBusDataFileInformation GetBusDataFileInformation()
        {
            this.busDataFileInformation = BusDataImporterHelper.GetFileInfo( this.sourceFileName);
            return this.busDataFileInformation;
        }

        // initial import
        internal IModel InitializeImport(int busID)
        {
            // Runs the import once with schema validation. StartImport returns true only for an
            // ImportFailedException with message id 303; a retry without validation then happens
            // only when the schema-check environment variable is set to something other than "0".
            this.dataModel = this.CreateEmptyDataModel();
            var importStatus = this.StartImport(busID, true);
            var schemacheck = Environment.GetEnvironmentVariable("RTIMMSU_EVROLIA_DISABLE_SCHEMA_CHECK");
            // An unset, empty or "0" value clears the status, so the retry block below is skipped
            // and the first result stands.
            if (string.IsNullOrEmpty(schemacheck) || schemacheck == "0")
            {
                importStatus = false;
            }
            if (importStatus)
            {
                // schema validation failed: try again without schema validation
                if (this.ChannelMetaInfo == null)
                {
                    this.ChannelMetaInfo = new ChannelMetaInfo();
                }
                // Lowers the schema-validation entries to warnings and puts the explanatory
                // warning first in the list, before the second import adds its own messages.
                this.channelMetaInfo.ChangeSchemaValidationErrorLevelToWarnings();
                this.channelMetaInfo.AddGlobalErrorAtStart( "Since the schema validation failed, the import was executed without schema validation. The database import or RTICANMM may crash because the data might be inconsistent.", ErrorSeverity.Warning);
                // skipping the return value, since a second error will be added in StartImport otherwise
                StartImport(busID, false);
            }
            // Returns the field, which the second StartImport has replaced when the retry ran.
            return this.dataModel;
        }


        /// <summary>
        /// Returns true only when the import fails with message id 303, and false on success, on an
        /// out-of-range cluster index and on any other exception.
        /// </summary>
        private bool StartImport(int busID, bool schemaValidation )
        {
            try
            {
                var disableWarningsEnv = Environment.GetEnvironmentVariable("RTIMMSU_EVROLIA_DISABLE_WARNINGS");
                disableWarnings = !String.IsNullOrEmpty(disableWarningsEnv) && disableWarningsEnv == "1";
                var disableInfosEnv = Environment.GetEnvironmentVariable("RTIMMSU_EVROLIA_DISABLE_INFOS");
                disableInfos = !String.IsNullOrEmpty(disableInfosEnv) && disableInfosEnv == "1";
                var disableErrorsEnv = Environment.GetEnvironmentVariable("RTIMMSU_EVROLIA_DISABLE_ERRORS");
                disableErrors = !String.IsNullOrEmpty(disableErrorsEnv) && disableErrorsEnv == "1";
                // Each call starts from a fresh model, so a retry does not keep data from the
                // failed attempt.
                this.dataModel = this.CreateEmptyDataModel();

                // This importer writes into dataModel and does the actual bus import; the second
                // importer below only lists clusters.
                IBusDataImporter? importer = BusDataImporterFactory.CreateBusDataImporter(this.dataModel, new dSPACE.Common.BusData.Model.Interfaces.EProtocol[] { dSPACE.Common.BusData.Model.Interfaces.EProtocol.ProtocolCan });
                IFeatureToggleConfiguration? featureToggleConfiguration = importer?.Configuration as IFeatureToggleConfiguration;
                featureToggleConfiguration.SetFeatureState("J1939AutosarImport", false);
                featureToggleConfiguration.SetFeatureState("EcuCounterPart", false);
                IAutosarSpecialDataGroupImportConfiguration? autosarCoreSDGconfig = importer.Configuration as IAutosarSpecialDataGroupImportConfiguration;
                // configure AUTOSAR SDG based import in a way, that application layer SDGs should be ignored
                autosarCoreSDGconfig?.ImportForEntity(ESpecialDataGroupEntity.EntityCluster, ECompareOptions.Both, "*", null);
                // For each of the three entities, a wildcard registration with
                // ECompareOptions.Both is followed by one with ECompareOptions.None and no
                // pattern, in this order.
                autosarCoreSDGconfig?.ImportForEntity(ESpecialDataGroupEntity.EntityChannel, ECompareOptions.Both, "*", null);
                autosarCoreSDGconfig?.ImportForEntity(ESpecialDataGroupEntity.EntityAutosarNode, ECompareOptions.Both, "*", null);
                autosarCoreSDGconfig?.ImportForEntity(ESpecialDataGroupEntity.EntityCluster, ECompareOptions.None, null, null);
                autosarCoreSDGconfig?.ImportForEntity(ESpecialDataGroupEntity.EntityChannel, ECompareOptions.None, null, null);
                autosarCoreSDGconfig?.ImportForEntity(ESpecialDataGroupEntity.EntityAutosarNode, ECompareOptions.None, null, null);
                // Routes every message raised during the main import into OnImportMessage, where
                // it is formatted and recorded.
                importer.ImportMessage += this.OnImportMessage;
                importer.Configuration.IsValidationEnabled = schemaValidation;
                // Separate model used only to find out which clusters the file contains, so the
                // cluster listing does not fill dataModel.
                IModel importModel = BusDataImporterFactory.CreateEmptyDataModel();

                IBusDataImporter? clusterimporter = BusDataImporterFactory.CreateBusDataImporter(importModel, new dSPACE.Common.BusData.Model.Interfaces.EProtocol[] { dSPACE.Common.BusData.Model.Interfaces.EProtocol.ProtocolCan });
                IFeatureToggleConfiguration? cfg = clusterimporter?.Configuration as IFeatureToggleConfiguration;
                cfg.SetFeatureState("J1939AutosarImport", false);
                cfg.SetFeatureState("EcuCounterPart", false);
                clusterimporter.Configuration.IsValidationEnabled = schemaValidation;
                // Reads clusters and their related channels only; bus details are imported later
                // for the single selected cluster.
                clusterimporter.ImportClustersAndRelatedChannels(sourceFileName);

                var channels = importModel.GetClusters().ToList();
                // busID is 1-based: with 3 clusters, busID 1 to 3 passes and busID 4 takes the
                // error branch. busID 0 passes this test but fails on the index below, and the
                // generic catch handles it.
                if(channels != null && channels.Count>=busID)
                {
                    // Every check below uses ExceptionAndRollback, so a failing check throws and
                    // undoes the model change.
                    IModelConfiguration configuration = this.dataModel.Configuration;
                    configuration.EnableCheck( ECheck.CheckClusterConfigsProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckClusterConstProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckClusterMaxBusLoad, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckClusterWUPChirpOffsetProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckClusterWUPChirpTimeProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckClusterWUPRepetitionTimeProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckControllerConfigsProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckControllerConstProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckDataTypeProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckEcuQuantityProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckFrameContainerDLChksumProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckFrameContainerRefProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckFrameContainerTransmModeProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckFrameContainerTxModeRelationProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckFrameContainerTxModeRelevanceProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckFrameDefinitionLevelProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckFrameDLChksumProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckFrameDLConfigProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckFrameDLLenProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckClusterWUPChirpOffsetProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckFrameDLProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckFrameMplxTrnsmVSCyclTimeProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckFrameMultiplexorProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckFrameRefProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckFrameTxModeRelationProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckRxSigValueProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckInteractionLayerProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckIsSignalInMultiplexedPart, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckMuxSigSetRel, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckMuxSigValueProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckSigDLProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckSigGroupDLProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckSigGroupProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckSigGroupUniqueUBitPosProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckSigValueProt, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckSysVarDataSize, ECheckFailureBehavior.ExceptionAndRollback);
                    configuration.EnableCheck( ECheck.CheckTxSigValueProt, ECheckFailureBehavior.ExceptionAndRollback);

                    ((dSPACE.Common.BusData.Model.Interfaces.IModelConsistency) this.dataModel).CheckConsistency();
                    // The consistency check above runs on the still-empty model; busID 2 selects
                    // channels[1], the second cluster.
                    var channel = channels[busID - 1];
                    // Imports bus information only for the selected cluster ID, into dataModel
                    // through the main importer.
                    importer.ImportBusInformationForClusters(sourceFileName, new string[] { channel.ID});
                }
                else
                {
                    // Example: busID 5 with 3 clusters gives "The cluster index 5 exceeds the
                    // number of CAN clusters (3) in the file."
                    string messageText = string.Format("The cluster index {0} exceeds the number of CAN clusters ({1}) in the file.", busID, channels.Count);
                    Console.Error.WriteLine(messageText);
                    if (this.channelMetaInfo == null)
                    {
                        channelMetaInfo = new ChannelMetaInfo();
                    }
                    this.channelMetaInfo.AddGlobalError(messageText, ErrorSeverity.Error);
                }
            }
            catch (ImportFailedException importError)
            {
                // The returned text is discarded; the next line formats and records the message
                // itself.
                this.GetFormattedMessageText(importError.MessageData);
                this.OnImportMessage(this, importError.MessageData);
                // Id 303 is the failure that InitializeImport treats as a schema-validation
                // failure and uses to decide on a retry.
                if (importError.MessageData.MessageId == 303)
                {
                    return true;
                }
            }
            catch (Exception exc)
            {
                // Other failures are only printed, and the method returns false as if the import
                // had succeeded.
                Console.WriteLine(exc.Message);
            }
            return false;
        }

        /// <summary>
        /// Builds its own resource container from the .msgres files on each call instead of using
        /// the field. It returns an empty string when the text lookup fails with anything other
        /// than ArgumentException.
        /// </summary>
        private string GetFormattedMessageText(MessageEventArguments messageEventArguments)
        {
            string messageText = string.Empty;
            ITextResourceContainer textResourceContainer = TextResourceContainerFactory.Create();
            var msgResPaths = Directory.GetFiles(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "*.msgres", SearchOption.TopDirectoryOnly);
            foreach (var resPath in msgResPaths)
            {
                textResourceContainer.AddResource(new FileInfo(resPath));
            }
            try
            {
                string rawText = textResourceContainer.GetMessageText(
                  messageEventArguments.MainModuleNumber,
                  messageEventArguments.SubModuleNumber,
                  messageEventArguments.MessageId,
                  new CultureInfo("en-US"));

                Regex rgx = new Regex(@"%[1-9][0-9]*", RegexOptions.Compiled);
                // Each %n is replaced with the nth parameter: "Frame %1 on %2" with ["A","B"]
                // gives "Frame A on B"; a %3 with two parameters throws, which gives
                // NotEnoughParameter.
                messageText = rgx.Replace(rawText, match =>
                {
                    string? result = null;
                    int paramNumber = Int32.Parse(match.Value.Remove(0, 1));
                    // The pattern's first digit is 1 to 9, so this test always passes; a number
                    // too large for Int32 makes Parse throw OverflowException, which the last
                    // catch swallows.
                    if (paramNumber > 0)
                    {
                        if ((messageEventArguments.MessageParameters != null)
                          && (messageEventArguments.MessageParameters.Length >= paramNumber))
                        {
                            result = messageEventArguments.MessageParameters[paramNumber - 1];
                        }
                        else
                        {
                            throw new ArgumentException();
                        }
                    }
                    return result;
                });
                // Doubles single quotes, so it's becomes it''s.
                messageText = messageText.Replace("'", "''");
            }
            catch (ArgumentException)
            {
                messageText = NotEnoughParameter;
            }
            catch (Exception)
            {
            }
            return messageText;
        }

        // hier die Nachrichtenbehandlung
        private void OnImportMessage(object sender, MessageEventArguments messageEventArguments)
        {
            // Formats with the culture in defaultCultureInfo; the text is written to standard
            // error for every message, whether or not it is recorded below.
            string messageText = this.FormatMessageText(messageEventArguments.MessageId, messageEventArguments.MainModuleNumber, messageEventArguments.SubModuleNumber, this.defaultCultureInfo, messageEventArguments.MessageParameters);
            Console.Error.WriteLine(messageText);

            // Check failures are recorded at all severities, including Info, except those of
            // CheckModelNecessaryIds, which take the else branch.
            if (messageEventArguments is CheckFailureEventArguments checkFailureEventArguments && checkFailureEventArguments.FailedCheck != ECheck.CheckModelNecessaryIds)
            {
                ErrorSeverity errorSeverityCheckFailure = ErrorSeverity.Info;
                // A severity not listed here stays Info and is still recorded in this branch.
                switch (messageEventArguments.MessageSeverity)
                {
                    case EMessageSeverity.Error:
                        errorSeverityCheckFailure = ErrorSeverity.Error;
                        break;
                    case EMessageSeverity.Information:
                        errorSeverityCheckFailure = ErrorSeverity.Info;
                        break;
                    case EMessageSeverity.Warning:
                        errorSeverityCheckFailure = ErrorSeverity.Warning;
                        break;
                    default:
                        break;
                }
                if (this.channelMetaInfo == null)
                {
                    channelMetaInfo = new ChannelMetaInfo();
                }
                // Single quotes are removed but line breaks are kept here, unlike in the else
                // branch.
                this.channelMetaInfo.AddGlobalError(messageText.Replace("'", ""), errorSeverityCheckFailure);

            }
            else
            {
                ErrorSeverity errorSeverity = ErrorSeverity.Info;
                switch (messageEventArguments.MessageSeverity)
                {
                    case EMessageSeverity.Error:
                        errorSeverity = ErrorSeverity.Error;
                        break;
                    case EMessageSeverity.Warning:
                        errorSeverity = ErrorSeverity.Warning;
                        break;
                    default:
                        break;
                }
                // Outside check failures, only errors and warnings are recorded; information and
                // unknown severities are only printed.
                if (errorSeverity != ErrorSeverity.Info)
                {
                    if (this.channelMetaInfo == null)
                    {
                        channelMetaInfo = new ChannelMetaInfo();
                    }
                    messageText = messageText.Replace("'", "");
                    // Newlines become spaces so that each recorded entry stays on one line.
                    messageText = messageText.Replace("\n", " ");
                    this.channelMetaInfo.AddGlobalError(messageText, errorSeverity);
                }
            }

        }

        /// <summary>
        /// Returns null only when no resource container exists. An ArgumentException from too few
        /// parameters gives NotEnoughParameter, and any other failure, such as a missing text or an
        /// overflowing %n number, gives ErrorGettingFormattedText followed by the exception
        /// message.
        /// </summary>
        protected internal string FormatMessageText(int messageId, int mainModuleNumber, int subModuleNumber, CultureInfo language, params string[] parameters)
        {
            string? formattedText = null;

            if (this.textResourceContainer != null)
            {
                try
                {
                    string rawText
                      = this.textResourceContainer.GetMessageText(
                        mainModuleNumber, subModuleNumber, messageId, language);

                    // Uses the shared compiled pattern with the same %n rule as
                    // GetFormattedMessageText, but it does not double quotes: "%1 missing" with
                    // ["X"] gives "X missing".
                    formattedText = BusDataAdapter.ParamPattern.Replace(rawText, match =>
                    {
                        string? result = null;
                        int paramNumber = Int32.Parse(match.Value.Remove(0, 1));
                        if (paramNumber > 0)
                        {
                            // A null params array and a too-short one are both treated as too few
                            // parameters.
                            if ((parameters != null) && (parameters.Length >= paramNumber))
                            {
                                result = parameters[paramNumber - 1];
                            }
                            else
                            {
                                throw new ArgumentException();
                            }
                        }
                        return result;
                    });
                }
                catch (ArgumentException)
                {
                    formattedText = BusDataAdapter.NotEnoughParameter;
                }
                catch (Exception exc)
                {
                    formattedText = BusDataAdapter.ErrorGettingFormattedText + exc.Message;
                }
            }
            return formattedText;
        }
    }
}
