/*
 * Drives the export of a bus data model into an M file. For each CAN cluster it builds one "can"
 * structure from the cluster's first channel, holding bus settings, nodes, messages, signals and
 * attribute definitions. It nests these under an "EVROLIAData" root and writes that tree to an
 * _AUX file next to the requested file, while the requested file gets only a header and footer.
 * Per-bus export lists are replaced at the start of each bus. The error log in ChannelMetaInfoList
 * and the MMDataStructure instance are kept across buses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dSPACE.Common.BusData.Importer;
using dSPACE.Common.BusData.Importer.Interfaces;
using dSPACE.Common.BusData.Model.Interfaces;
using SynoBex.MStructure;
using SynoBex.Properties;

namespace SynoBex
{
    internal partial class MMDataGenerator
    {
        /// <summary>
        /// Longest signal name emitted; longer generated names, such as mode signal names, are
        /// shortened to this length.
        /// </summary>
        private const int MAX_NAME_LENGTH = 56;
        /// <summary>
        /// Suffixes and prefixes appended to derived signal names, e.g. AddModeSignals turns an
        /// IPDU named "Gear" into the signal "Gear_Mode".
        /// </summary>
        private const string UPDATE_BIT_SUFFIX = "_UB";
        private const string MODE_SIGNAL_SUFFIX = "_Mode";
        private const string SECURED_HEADER_SUFFIX = "_Header";
        private const string FRESHNESS_SUFFIX = "_Freshness";
        private const string AUTHENTICATOR_SUFFIX = "_Auth";
        private const string MESSAGELINKER_SUFFIX = "_MessageLinker";
        private const string GEN_SIGNAL_PREFIX = "Signal_";
        private const string GEN_SIGNAL_SUFFIX = "";
        private const string GEN_CNTR_SIGNAL_PREFIX = "Cntr_";
        private const string GEN_CNTR_SIGNAL_SUFFIX = "sgn";
        private const int SHA512_HASH_LENGTH = 8;

        private IModel dataModel;
        private StructureFactory factory;
        /// <summary>
        /// Filled while one bus is built and read afterwards to emit signal and attribute
        /// structures; InitializeExportLists replaces them at the start of every bus so entries do
        /// not carry over between clusters.
        /// </summary>
        private IList<FrameToFrameTriggeringMapping> exportedMessages;
        private IList<SignalDataStruct> exportedSignals;
        private IList<Tuple<long, int>> exported_CANFD_BRS_Attributes;
        private IList<IMStructElement> exported_ContainerIPdu_Attributes;
        /// <summary>
        /// Every attribute registered by the message, signal, BRS and container steps of one bus;
        /// duplicates are removed only when the definitions are emitted.
        /// </summary>
        private IList<DefinedAttributeStruct> createdAttributes;
        private IList<ChannelMetaInfo> channelMetaInfoList;
        private int statusBarCount;
        private string sourceFileName = string.Empty;
        /// <summary>
        /// Set by CreateMFile before each bus is built and passed to Initialize_mmData to select
        /// the frame triggerings of that channel.
        /// </summary>
        private IChannel currentChannelReference;
        /// <summary>
        /// Cluster-wide bit numbering settings used by GetDataSegmentDimensions; they are
        /// overwritten only when a cluster sets them, so an unset value keeps the previous
        /// cluster's setting or the initial default.
        /// </summary>
        private EBitCountingPolicy clusterBitCountingPolicy;
        private bool clusterIsHighLowBitOrder = true;

        /// <summary>
        /// One instance shared by all buses; Initialize_mmData calls SetChannel on it for each bus
        /// before adding that bus's frames.
        /// </summary>
        private MMDataStructure _mmData = new MMDataStructure();

        internal IList<ChannelMetaInfo> ChannelMetaInfoList
        {
            get { return channelMetaInfoList; }
            set { channelMetaInfoList = value; }
        }

        protected readonly System.Globalization.CultureInfo defaultCultureInfo = new("en-US");

        /// <summary>
        /// The export lists are not created here; CreateCanBusStruct creates them at the start of
        /// each bus before they are used.
        /// </summary>
        public MMDataGenerator(IModel dataModel, string sourceFileName)
        {
            this.dataModel = dataModel;
            this.sourceFileName = sourceFileName;
            channelMetaInfoList = new List<ChannelMetaInfo>();
            factory = new StructureFactory();
        }

        private void InitializeExportLists()
        {
            exportedMessages = new List<FrameToFrameTriggeringMapping>();
            exportedSignals = new List<SignalDataStruct>();
            createdAttributes = new List<DefinedAttributeStruct>();
            exported_CANFD_BRS_Attributes = new List<Tuple<long, int>>();
            exported_ContainerIPdu_Attributes = new List<IMStructElement>();
        }

        public void CreateMFile(FileInfo mFile)
        {
            string innerFileName = Path.GetFileNameWithoutExtension(mFile.FullName);
            string innerDirectoryName = Path.GetDirectoryName(mFile.FullName);
            string innerExtension = Path.GetExtension(mFile.FullName);
            // The auxiliary path inserts "_AUX" before the extension in the same folder, e.g.
            // C:\out\bus.m becomes C:\out\bus_AUX.m.
            string auxFileName = $"{innerDirectoryName}{Path.DirectorySeparatorChar}{innerFileName}_AUX{innerExtension}";
            FileInfo auxFile = new FileInfo(auxFileName);

            MFile file = new MFile();

            Structure mm = new Structure("EVROLIAData");
            file.AddElement(mm);

            MStructure.IMStructElement info = CreateFileInfo();
            mm.AddElement(info);

            // Each CAN cluster becomes one list element of the root; only its first channel is
            // exported, and CreateCanBusStruct logs an error when the cluster has more than one.
            foreach (ICANCluster cluster in dataModel.GetCANClusters())
            {
                IList<IChannel> channels = cluster.Channels;
                IChannel channel = channels.FirstOrDefault();
                bool multipleChannels = false;
                if (channels.Count > 1)
                {
                    multipleChannels = true;
                }
                // Assigned before CreateCanBusStruct, which passes it to Initialize_mmData to pick
                // this channel's triggerings.
                currentChannelReference = channel;
                MStructure.IMStructElement canNode = CreateCanBusStruct(channel, multipleChannels);
                mm.AddListElement(canNode);
            }
            //add errorlog as last element
            ResetStatusBarCount();

            using StreamWriter sWaux = new StreamWriter((new StreamWriter(auxFile.ToString())).BaseStream, System.Text.Encoding.Default);
            using StreamWriter sW = new StreamWriter((new StreamWriter(mFile.ToString())).BaseStream, System.Text.Encoding.Default);
            // The inner StreamWriters only open the files; the outer writers use their streams
            // with Encoding.Default. The structure tree goes to the auxiliary file, followed by
            // the error data of the last log in ChannelMetaInfoList; with no clusters and no log
            // supplied from outside, that list is empty and Last throws.
            file.Write(sWaux);
            sWaux.Write(ChannelMetaInfoList.Last().GenerateErrorData());
            sWaux.Flush();
            sWaux.Close();
            // The main file receives only the header, which is given both the file path and the
            // auxiliary path, and the footer.
            WriteHeader(sW, innerFileName, mFile.FullName, auxFileName);
            WriteFooter(sW);
            sW.Flush();
            sW.Close();
        }

        /// <summary>
        /// Builds the "can" structure for one channel: bus settings, a cluster overview, nodes,
        /// messages, signals, message and signal attributes, CAN FD BRS and container attributes,
        /// then one definition and default per distinct attribute. The attribute steps read the
        /// export lists only after messages and signals have been created.
        /// </summary>
        private MStructure.IMStructElement CreateCanBusStruct(IChannel channel, bool multipleChannels)
        {
            InitializeExportLists();

            // Only the last entry is ever taken, so every later bus logs into the same
            // ChannelMetaInfo created here.
            if (channelMetaInfoList.Count == 0)
            {
                // Create empty log handler, so that errors during initialization can be reported
                ChannelMetaInfo channelMetaInfoTemp = new ChannelMetaInfo();
                channelMetaInfoList.Add(channelMetaInfoTemp);
            }

            ChannelMetaInfo channelMetaInfo = channelMetaInfoList.Last();

            if (multipleChannels)
            {
                // Placeholder used in the error text when the channel has no short name.
                string channelShortName = "the first";
                if (channel.ShortName_isSet)
                {
                    channelShortName = channel.ShortName;
                };
                channelMetaInfo.AddGlobalError(string.Format(ErrorMessages.MultipleChannelsPerClusterNotSupported, channelShortName), ErrorSeverity.Error);
            }

            IList<IFrame> frames = new List<IFrame>();
            Structure structure = new Structure("can");

            string busName = string.Empty;
            if (channel.Cluster.ShortName_isSet)
            {
                busName = channel.Cluster.ShortName;
                structure.AddElement(new StringAttribute("BusName", busName));
            }
            if (channel.ShortName_isSet)
            {
                string busChannelName = channel.ShortName;
                structure.AddElement(new StringAttribute("BusChannelName", busChannelName));
            }
            if (channel.Cluster.BitCountingPolicy_isSet)
            {
                clusterBitCountingPolicy = channel.Cluster.BitCountingPolicy;
            }

            if (channel.Cluster.IsHighLowBitOrder_isSet)
            {
                clusterIsHighLowBitOrder = channel.Cluster.IsHighLowBitOrder;
            }

            try
            {
                if (channel.Cluster.Speed_isSet)
                {
                    // Convert.ToInt32 throws when the speed does not fit an int, and the catch
                    // below then writes 0 and the same warning as for a missing speed.
                    int busSpeed = Convert.ToInt32(channel.Cluster.Speed);
                    structure.AddElement(new IntAttribute("BusSpeed", busSpeed));
                }
                else
                {
                    structure.AddElement(new IntAttribute("BusSpeed", 0));

                    if (!string.IsNullOrEmpty(busName))
                    {
                        channelMetaInfo.AddGlobalError(string.Format(ErrorMessages.BusSpeedNoEcu, busName), ErrorSeverity.Warning);
                    }
                    else
                    {
                        channelMetaInfo.AddGlobalError(ErrorMessages.BusSpeed, ErrorSeverity.Warning);
                    }
                }
            }
            catch (Exception) // Maybe value is outside the range of an int for speed
            {
                structure.AddElement(new IntAttribute("BusSpeed", 0));

                if (!string.IsNullOrEmpty(busName))
                {
                    channelMetaInfo.AddGlobalError(string.Format(ErrorMessages.BusSpeedNoEcu, busName), ErrorSeverity.Warning);
                }
                else
                {
                    channelMetaInfo.AddGlobalError(ErrorMessages.BusSpeed, ErrorSeverity.Warning);
                }
            }

            // CanFdBaudrate falls back to 0 when the cluster does not set it, without any warning,
            // unlike BusSpeed.
            if (((ICANCluster)channel.Cluster).CanFdBaudrate_isSet)
            {
                structure.AddElement(new IntAttribute("CanFdBaudrate", ((ICANCluster)channel.Cluster).CanFdBaudrate));
            }
            else
            {
                structure.AddElement(new IntAttribute("CanFdBaudrate", 0));
            }

            IList<IECU> currentChannelEcus = new List<IECU>();
            Structure nodeStruct = null;
            structure.AddListElement(nodeStruct);

            // A channel without ECU connectors still gets a node: a placeholder "Vector__XXX" node
            // with the comment "DEFAULT ECU" is added.
            if (channel.EcuConnectors.Count == 0)
            {
                //if there exists no ECUConnector for the current channel - Vector_XXX have to be created manually 
                channelMetaInfo.AddGlobalError(string.Format(ErrorMessages.ChannelDoesNotContainAnyEcuConnector, channel.ShortName), ErrorSeverity.Warning);
                string nodeName = "Vector__XXX";
                nodeStruct = factory.CreateStructure(StructureTypes.Node);
                channelMetaInfo.NodeAdded(nodeName);
                nodeStruct.AddElement(new StringAttribute("NodeName", nodeName));
                nodeStruct.AddElement(new StringAttribute("comment", "DEFAULT ECU"));
                structure.AddListElement(nodeStruct);
            }

            // The source file is imported again into a separate empty model so that all its CAN
            // clusters can be counted and listed by short name in a Clusters structure; the main
            // data model is not used for this list.
            IModel model = BusDataImporterFactory.CreateEmptyDataModel();
            IImportControl importer = BusDataImporterFactory.CreateBusDataImporter(model, EProtocol.can);
            if (Environment.GetEnvironmentVariable("RTIMMSU_EVROLIA_DISABLE_SCHEMA_CHECK") == "1")
            {
                // the schema check is deactivated: list the clusters without validation, as the import did
                ((IBusDataImporter)importer).Configuration.IsValidationEnabled = false;
            }
            importer.ImportClustersAndRelatedChannels(sourceFileName);

            ICollection<ICANCluster> modelCanClusters = model.GetCANClusters();

            if ((modelCanClusters is not null) && modelCanClusters.Count > 0)
            {
                Structure clusterCountStructure = null;
                structure.AddListElement(clusterCountStructure);
                clusterCountStructure = factory.CreateStructure(StructureTypes.Clusters);

                clusterCountStructure.AddElement(new IntAttribute("Count", modelCanClusters.Count));
                StringCellArrayAttribute stringCellArrayAttribute = new StringCellArrayAttribute("ClusterList");

                foreach (ICluster modelCluster in modelCanClusters)
                {
                    stringCellArrayAttribute.AddValue(modelCluster.ShortName);
                }

                clusterCountStructure.AddElement(stringCellArrayAttribute);

                structure.AddListElement(clusterCountStructure);
            }

            //go through all ECUConnectors
            foreach (IECUConnector ecuConn in channel.EcuConnectors)
            {
                // Each ECU is emitted once per channel even if several connectors lead to it;
                // connectors without a controller or ECU are skipped.
                if (ecuConn.CommunicationController != null && ecuConn.CommunicationController.ECU != null && !currentChannelEcus.Contains(ecuConn.CommunicationController.ECU))
                {
                    currentChannelEcus.Add(ecuConn.CommunicationController.ECU);
                    nodeStruct = factory.CreateStructure(StructureTypes.Node);
                    IECU ecu = ecuConn.CommunicationController.ECU;
                    if (ecu.ShortName_isSet)
                    {
                        bool commentFound = false;
                        string commentString = string.Empty;
                        channelMetaInfo.NodeAdded(ecu.ShortName);
                        nodeStruct.AddElement(new StringAttribute("NodeName", ecu.ShortName));

                        if (ecu.Description_isSet)
                        {
                            DescriptionStruct[] descriptions = ecu.Description;

                            if (descriptions.Length != 0)
                            {
                                // An English description is preferred; the loop does not stop at a
                                // match, so the last description whose language starts with "EN"
                                // wins, and without any match the first description is used.
                                for (int i = 0; i < descriptions.Length; i++)
                                {
                                    if (descriptions[i].Language_isSet && descriptions[i].Language.ToUpper().StartsWith("EN"))
                                    {
                                        commentString = descriptions[i].Description;
                                        commentFound = true;
                                    }
                                }

                                if (!commentFound)
                                {
                                    commentString = descriptions[0].Description;
                                }
                            }
                        }
                        nodeStruct.AddElement(new StringAttribute("comment", commentString));
                        if (nodeStruct != null)
                        {
                            structure.AddListElement(nodeStruct);
                        }
                    }
                    else
                    {
                        // An ECU without a short name produces a warning and no node.
                        channelMetaInfo.AddGlobalError(string.Format(ErrorMessages.NodeNameMissing), ErrorSeverity.Warning);
                    }
                }
            }
            // Frames are collected from CAN frame triggerings only, each frame once, in triggering
            // order.
            foreach (IFrameTriggering frameTriggering in channel.FrameTriggerings)
            {
                if (frameTriggering is ICANFrameTriggering)
                {
                    IFrame frame = frameTriggering.Frame;
                    if (!frames.Contains(frame))
                    {
                        frames.Add(frame);
                    }
                }
            }

            // The shared data structure is filled for all frames of this channel before any
            // message structure is created.
            Initialize_mmData(frames, currentChannelReference, channelMetaInfo, _mmData);

            foreach (IFrame frame in frames)
            {
                if (frame != null)
                {
                    // One frame may yield several structure elements; a null result adds nothing
                    // for that frame.
                    List<MStructure.IMStructElement> msgStructs = CreateMessageStruct(frame, channelMetaInfo);
                    if (msgStructs != null)
                    {
                        foreach (MStructure.IMStructElement structElement in msgStructs)
                        {
                            structure.AddListElement(structElement);
                        }
                    }
                }
            }

            // Signal data structures follow all message structures; entries for which
            // CreateSignalDataStruct returns null are left out.
            foreach (SignalDataStruct sigDataStruct in exportedSignals)
            {
                MStructure.IMStructElement structElement = CreateSignalDataStruct(sigDataStruct, channelMetaInfo);
                if (structElement != null)
                {
                    structure.AddListElement(structElement);
                }
            }

            // Create Message Attributes
            ResetStatusBarCount();
            // Message attributes come after every message and signal structure, in the order the
            // messages appear in exportedMessages.
            int messageIndex = 0;
            foreach (var message in exportedMessages)
            {
                structure.AddListElements(CreateMessageAttributes(message, channelMetaInfo, messageIndex));
                messageIndex++;
            }

            // Create Signal Attributes
            foreach (SignalDataStruct sigDataStruct in exportedSignals)
            {
                structure.AddListElements(CreateSignalAttributes(sigDataStruct, channelMetaInfo));
            }
            // Each pair is a message identifier and its BRS value, written as an INT attribute of
            // that message.
            foreach (Tuple<long, int> brsAttribute in exported_CANFD_BRS_Attributes)
            {
                Structure attModStruct = factory.CreateStructure(StructureTypes.Attributes);
                string attModName = Attributes.CANFD_BRS.ToString();
                channelMetaInfo.AttributeAdded(attModName);
                attModStruct.AddElement(new IntAttribute("DefaultValInt", brsAttribute.Item2));
                attModStruct.AddElement(new IntAttribute("MsgId", brsAttribute.Item1));
                attModStruct.AddElement(new StringAttribute("Name", attModName));
                attModStruct.AddElement(new IntAttribute("Type", (long)StructureTypes.Message));
                attModStruct.AddElement(new IntAttribute("VarType", (long)DataTypes.INT));
                createdAttributes.Add(new DefinedAttributeStruct(attModName, Attributes.CANFD_BRS));
                structure.AddListElement(attModStruct);
            }

            // create standard container IPDU defined attributes
            if (CheckForExistingContainerIPdus())
            {
                // These definitions are registered once per bus whenever any container IPDU
                // exists; the container attribute values are taken from
                // exported_ContainerIPdu_Attributes below.
                createdAttributes.Add(new DefinedAttributeStruct(Attributes.ContainerTimeout));
                createdAttributes.Add(new DefinedAttributeStruct(Attributes.ContainerIPduTrigger));
                createdAttributes.Add(new DefinedAttributeStruct(Attributes.ContainerIPduHeaderType));
                createdAttributes.Add(new DefinedAttributeStruct(Attributes.ContainerIPduThresholdSize));
                createdAttributes.Add(new DefinedAttributeStruct(Attributes.ContainedIPduCollectionSemantics));
                createdAttributes.Add(new DefinedAttributeStruct(Attributes.ContainedIPduTimeout));
                createdAttributes.Add(new DefinedAttributeStruct(Attributes.PduCollectionTrigger));
                createdAttributes.Add(new DefinedAttributeStruct(Attributes.dSPACEIsContainedIPdu));
                createdAttributes.Add(new DefinedAttributeStruct(Attributes.dSPACEIsContainerIPdu));
                createdAttributes.Add(new DefinedAttributeStruct(Attributes.IPduContainerFrameMapping));
                createdAttributes.Add(new DefinedAttributeStruct(Attributes.ContainerIPduHeaderByteOrder));
            }

            foreach (IMStructElement structElement in exported_ContainerIPdu_Attributes)
            {
                structure.AddListElement(structElement);
            }

            // get all defined attributes
            Dictionary<DefinedAttributeStruct, int> duplicationCheckAttributes = new Dictionary<DefinedAttributeStruct, int>();
            List<DefinedAttributeStruct> checkedAttributes = new List<DefinedAttributeStruct>();

            // Keeps the first occurrence of each attribute in registration order, judged by the
            // key equality of DefinedAttributeStruct, so each definition and default is emitted
            // once per bus.
            foreach (var attribute in createdAttributes)
            {
                if (!duplicationCheckAttributes.ContainsKey(attribute))
                {
                    duplicationCheckAttributes.Add(attribute, 0);
                    checkedAttributes.Add(attribute);
                }
            }

            //create all attribute definitions and defaults
            foreach (DefinedAttributeStruct attribute in checkedAttributes)
            {
                //AttributeDefinition
                structure.AddListElement(CreateAttributeDefinition(attribute));
                // Definition and default are added as adjacent pairs, in the order the attributes
                // were first registered.
                structure.AddListElement(CreateAttributeDefault(attribute));
            }

            return structure;
        }

        /// <summary>
        /// Registers this channel's frames and their container contents in mmData. Container
        /// handling applies only to frames with an extended identifier. For those, the IPDU
        /// instance is the one whose IPDU ID matches the first IPDU triggering, falling back to the
        /// frame's first instance.
        /// </summary>
        public void Initialize_mmData(
            IList<IFrame> frames,
            IChannel currentChannelReference,
            ChannelMetaInfo channelMetaInfo,
            MMDataStructure mmData)
        {
            mmData.SetChannel(currentChannelReference);
            foreach (IFrame frame in frames)
            {
                if (frame != null)
                {
                    // Only triggerings on the current channel count; a frame with two such
                    // triggerings is added and examined twice, and the casts below treat each
                    // triggering as a CAN frame triggering.
                    IEnumerable<IFrameTriggering> triggeringsReferencesChannel = frame.FrameTriggerings.Where(f => f.Channel == currentChannelReference);
                    foreach (var frameTriggering in triggeringsReferencesChannel)
                    {
                        mmData.AddFrame(frame);

                        bool identifierIsExtended = false;
                        // This overload also receives the frame short name; its out flag decides
                        // whether the container processing below runs at all.
                        long messageIdentifier = GetCanMessageIdentifier(frame, (ICANFrameTriggering)frameTriggering, frame.ShortName, out identifierIsExtended, channelMetaInfo);

                        string frameShortName = frame.ShortName;
                        if (identifierIsExtended)
                        {
                            IIPDUInstance iPDUInstance = null;
                            if (frame.IPDUInstances.Count != 0)
                            {
                                if (frameTriggering.IPDUTriggerings.Count != 0)
                                {
                                    if (frameTriggering.IPDUTriggerings.FirstOrDefault().IPDU != null)
                                    {
                                        string ipduId = frameTriggering.IPDUTriggerings.FirstOrDefault().IPDU.ID;
                                        var matchingInstances = frame.IPDUInstances.Where(instance => instance.IPDU.ID == ipduId);
                                        if (matchingInstances.Count() > 0)
                                        {
                                            iPDUInstance = matchingInstances.FirstOrDefault();
                                        }
                                        else
                                        {
                                            iPDUInstance = frame.IPDUInstances.FirstOrDefault();
                                        }
                                    }
                                    else
                                    {
                                        iPDUInstance = frame.IPDUInstances.FirstOrDefault();
                                    }
                                }
                                else
                                {
                                    iPDUInstance = frame.IPDUInstances.FirstOrDefault();
                                }
                            }
                            if (iPDUInstance != null)
                            {
                                // A container IPDU is registered itself, and each contained
                                // triggering is added along with the frame, triggering, instance,
                                // short name and identifier.
                                if (iPDUInstance.IPDU is IContainerIPDU)
                                {
                                    IContainerIPDU containerIPDU = (IContainerIPDU)iPDUInstance.IPDU;
                                    mmData.AddContainer(containerIPDU);

                                    foreach (IIPDUTriggering iPDUTriggering in containerIPDU.ContainedPDUTriggerings)
                                    {
                                        mmData.AddContained(frames, frame, (ICANFrameTriggering)frameTriggering, iPDUInstance, frameShortName, messageIdentifier, containerIPDU, iPDUTriggering);
                                    }
                                }
                                else
                                {
                                    if (iPDUInstance.IPDU is ISecuredIPDU)
                                    {
                                        ISecuredIPDU securedIPDU = (ISecuredIPDU)iPDUInstance.IPDU;
                                        // A secured IPDU is unwrapped only when it is not used as
                                        // a cryptographic IPDU; a container payload then
                                        // contributes its contained triggerings, but the inner
                                        // container itself is not passed to AddContainer.
                                        if (!(securedIPDU.UseAsCryptographicIPdu_isSet && securedIPDU.UseAsCryptographicIPdu))
                                        {
                                            if (securedIPDU.Payload != null)
                                            {
                                                IIPDU payload = securedIPDU.Payload.IPDU;
                                                if (payload is IContainerIPDU)
                                                {
                                                    IContainerIPDU innerContainerIPDU = (IContainerIPDU)payload;
                                                    foreach (IIPDUTriggering innerIPDUTriggering in innerContainerIPDU.ContainedPDUTriggerings)
                                                    {
                                                        mmData.AddContained(frames, frame, (ICANFrameTriggering)frameTriggering, iPDUInstance, frameShortName, messageIdentifier, innerContainerIPDU, innerIPDUTriggering);
                                                    };
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }

                }
            }
        }
    }
}
