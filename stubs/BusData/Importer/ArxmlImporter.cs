// Stand-in for dSPACE's bus data importer (dSPACE.Common.BusData.Importer), not the real library:
// imports the CAN part of an AUTOSAR 4 system description (.arxml) into the stand-in model.
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using dSPACE.Common.BusData.Importer.Interfaces;
using dSPACE.Common.BusData.Model;
using dSPACE.Common.BusData.Model.Interfaces;

namespace dSPACE.Common.BusData.Importer
{
    internal class ImportConfiguration : IImportConfiguration, IFeatureToggleConfiguration, IAutosarSpecialDataGroupImportConfiguration
    {
        public bool IsValidationEnabled { get; set; } = true;
        public Dictionary<string, bool> FeatureStates { get; } = new();
        public List<(ESpecialDataGroupEntity, ECompareOptions, string, string)> SpecialDataGroupImports { get; } = new();

        public void SetFeatureState(string feature, bool enabled) => FeatureStates[feature] = enabled;

        public void ImportForEntity(ESpecialDataGroupEntity entity, ECompareOptions compareOptions, string gid, string value) => SpecialDataGroupImports.Add((entity, compareOptions, gid, value));
    }

    /// <summary>Message ids of the stand-in (main module 1, sub module 1); their texts are in BusData.msgres.</summary>
    internal static class MessageIds
    {
        public const int NotWellFormed = 301;
        public const int SchemaValidation = 303;
        public const int UnresolvedReference = 304;
        public const int ClusterNotFound = 305;
        public const int PduExceedsFrame = 306;
        public const int SignalExceedsPdu = 307;
    }

    internal class ArxmlImporter : IBusDataImporter
    {
        internal static readonly XNamespace Ar = "http://autosar.org/schema/r4.0";

        private readonly Model.Model model;
        private readonly ImportConfiguration configuration = new();
        private Dictionary<string, XElement> index;
        private Dictionary<XElement, object> objects;
        private List<XElement> globalTimeDomains;
        private List<XElement> endToEndProtectedPdus;

        public ArxmlImporter(Model.Model model)
        {
            this.model = model;
        }

        public IImportConfiguration Configuration => configuration;

        public event MessageEventHandler ImportMessage;

        public void ImportClustersAndRelatedChannels(string path)
        {
            foreach (XElement cluster in Load(path).Descendants(Ar + "CAN-CLUSTER"))
            {
                model.Clusters.Add(GetCluster(cluster, false));
            }
        }

        public void ImportBusInformationForClusters(string path, string[] clusterIds)
        {
            XDocument document = Load(path);
            foreach (string clusterId in clusterIds)
            {
                if (index.TryGetValue(clusterId, out XElement cluster) && cluster.Name == Ar + "CAN-CLUSTER")
                {
                    model.Clusters.Add(GetCluster(cluster, true));
                }
                else
                {
                    Report(EMessageSeverity.Warning, MessageIds.ClusterNotFound, clusterId);
                }
            }
            foreach (XElement system in document.Descendants(Ar + "SYSTEM"))
            {
                SystemElement element = Named<SystemElement>(system);
                if (Text(system, "CONTAINER-I-PDU-HEADER-BYTE-ORDER") is string byteOrder)
                {
                    element.ContainerIPDUHeaderByteOrder = ByteOrder(byteOrder);
                }
                model.Systems.Add(element);
            }
            model.CheckFailed += OnCheckFailed;
            model.CheckConsistency();
            model.CheckFailed -= OnCheckFailed;
        }

        #region Loading and references

        private XDocument Load(string path)
        {
            XDocument document;
            try
            {
                document = XDocument.Load(path);
            }
            catch (XmlException exception)
            {
                throw Failure(MessageIds.NotWellFormed, path, exception.Message);
            }
            if (configuration.IsValidationEnabled && document.Root.Name == Ar + "AUTOSAR")
            {
                XElement foreign = document.Descendants().FirstOrDefault(e => e.Name.Namespace != Ar);
                if (foreign != null)
                {
                    throw Failure(MessageIds.SchemaValidation, foreign.Name.LocalName, foreign.Name.NamespaceName);
                }
            }
            index = new Dictionary<string, XElement>();
            objects = new Dictionary<XElement, object>();
            if (document.Root.Name == Ar + "AUTOSAR")
            {
                IndexElements(document.Root, string.Empty);
            }
            globalTimeDomains = document.Descendants().Where(d => d.Name == Ar + "GLOBAL-TIME-DOMAIN" || d.Name == Ar + "CAN-TSYN-GLOBAL-TIME-DOMAIN").ToList();
            endToEndProtectedPdus = document.Descendants(Ar + "END-TO-END-PROTECTION-I-SIGNAL-I-PDU").ToList();
            return document;
        }

        private void IndexElements(XElement parent, string parentPath)
        {
            foreach (XElement child in parent.Elements())
            {
                string path = parentPath;
                if (child.Element(Ar + "SHORT-NAME") is XElement shortName)
                {
                    path = parentPath + "/" + shortName.Value.Trim();
                    index[path] = child;
                }
                IndexElements(child, path);
            }
        }

        private ImportFailedException Failure(int messageId, params string[] parameters)
        {
            MessageEventArguments arguments = Message(EMessageSeverity.Error, messageId, parameters);
            ImportMessage?.Invoke(this, arguments);
            return new ImportFailedException(arguments, $"Import failed (message {messageId}): {string.Join(", ", parameters)}");
        }

        private static MessageEventArguments Message(EMessageSeverity severity, int messageId, string[] parameters) => new MessageEventArguments
        {
            MainModuleNumber = 1,
            SubModuleNumber = 1,
            MessageId = messageId,
            MessageParameters = parameters,
            MessageSeverity = severity,
        };

        private void Report(EMessageSeverity severity, int messageId, params string[] parameters) => ImportMessage?.Invoke(this, Message(severity, messageId, parameters));

        private void OnCheckFailed(ECheck check, string[] parameters)
        {
            CheckFailureEventArguments arguments = new CheckFailureEventArguments
            {
                MainModuleNumber = 1,
                SubModuleNumber = 1,
                MessageId = check == ECheck.CheckFrameDLProt ? MessageIds.PduExceedsFrame : MessageIds.SignalExceedsPdu,
                MessageParameters = parameters,
                MessageSeverity = EMessageSeverity.Warning,
                FailedCheck = check,
            };
            ImportMessage?.Invoke(this, arguments);
        }

        /// <summary>The element a reference element points at; a reference that resolves to nothing is reported and skipped.</summary>
        private XElement Resolve(XElement reference)
        {
            if (reference == null)
            {
                return null;
            }
            if (index.TryGetValue(reference.Value.Trim(), out XElement target))
            {
                return target;
            }
            Report(EMessageSeverity.Warning, MessageIds.UnresolvedReference, reference.Value.Trim(), reference.Name.LocalName);
            return null;
        }

        private XElement Ref(XElement parent, string name) => Resolve(parent.Descendants(Ar + name).FirstOrDefault());

        private IEnumerable<XElement> Refs(XElement parent, string name) => parent.Descendants(Ar + name).Select(Resolve).Where(e => e != null);

        private static string PathOf(XElement element)
        {
            return string.Concat(element.AncestorsAndSelf().Reverse().Select(e => e.Element(Ar + "SHORT-NAME")).Where(n => n != null).Select(n => "/" + n.Value.Trim()));
        }

        private T Named<T>(XElement element, Action<T> fill = null) where T : NamedElement, new()
        {
            if (objects.TryGetValue(element, out object existing))
            {
                return (T)existing;
            }
            T created = new T { ID = PathOf(element), ShortName = Text(element, "SHORT-NAME", false), Description = Descriptions(element) };
            objects[element] = created;
            fill?.Invoke(created);
            return created;
        }

        #endregion

        #region Values

        private static string Text(XElement parent, string name, bool deep = true)
        {
            XElement element = deep ? parent.Descendants(Ar + name).FirstOrDefault() : parent.Element(Ar + name);
            return element?.Value.Trim();
        }

        private static double? Double(XElement parent, string name) => Text(parent, name) is string text ? double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture) : null;

        private static long? Long(XElement parent, string name)
        {
            string text = Text(parent, name);
            if (text == null)
            {
                return null;
            }
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToInt64(text.Substring(2), 16) : (long)double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static bool? Bool(XElement parent, string name) => Text(parent, name) is string text ? text == "true" || text == "1" : null;

        private static DescriptionStruct[] Descriptions(XElement element)
        {
            XElement desc = element.Element(Ar + "DESC");
            if (desc == null)
            {
                return null;
            }
            return desc.Elements(Ar + "L-2").Select(l => new DescriptionStruct { Description = l.Value.Trim(), Language = (string)l.Attribute("L") }).ToArray();
        }

        private static EEndianness ByteOrder(string text) => text switch
        {
            "MOST-SIGNIFICANT-BYTE-FIRST" => EEndianness.BigEndian,
            "MOST-SIGNIFICANT-BYTE-LAST" => EEndianness.LittleEndian,
            _ => EEndianness.OPAQUE,
        };

        /// <summary>Layout from a START-POSITION (or another position element) and its byte order element.</summary>
        private static LayoutStruct? Layout(XElement parent, string positionName, string byteOrderName)
        {
            long? position = Long(parent, positionName);
            string byteOrder = Text(parent, byteOrderName);
            if (position == null && byteOrder == null)
            {
                return null;
            }
            LayoutStruct layout = new LayoutStruct { IsStartBitLsb = byteOrder != "MOST-SIGNIFICANT-BYTE-FIRST" };
            if (position != null)
            {
                layout.StartBitPosition = (int)position;
            }
            if (byteOrder != null)
            {
                layout.Endianness = ByteOrder(byteOrder);
            }
            return layout;
        }

        #endregion

        #region Topology

        private CanCluster GetCluster(XElement element, bool full) => Named<CanCluster>(element, cluster =>
        {
            SetLong(element, "BAUDRATE", v => cluster.Speed = v);
            SetLong(element, "CAN-FD-BAUDRATE", v => cluster.CanFdBaudrate = v);
            foreach (XElement channelElement in element.Descendants(Ar + "CAN-PHYSICAL-CHANNEL"))
            {
                Channel channel = Named<Channel>(channelElement);
                channel.Cluster = cluster;
                cluster.Channels.Add(channel);
                if (full)
                {
                    FillChannel(channel, channelElement);
                }
            }
        });

        private void FillChannel(Channel channel, XElement element)
        {
            foreach (XElement connector in Refs(element, "COMMUNICATION-CONNECTOR-REF"))
            {
                channel.EcuConnectors.Add(GetConnector(connector));
            }
            foreach (XElement triggering in element.Descendants(Ar + "CAN-FRAME-TRIGGERING"))
            {
                channel.FrameTriggerings.Add(GetFrameTriggering(triggering, channel));
            }
            foreach (XElement triggering in element.Descendants(Ar + "PDU-TRIGGERING"))
            {
                IPduTriggering pduTriggering = GetPduTriggering(triggering);
                if (!channel.IPDUTriggerings.Contains(pduTriggering))
                {
                    channel.IPDUTriggerings.Add(pduTriggering);
                }
                LinkSignalPorts(pduTriggering, triggering);
            }
        }

        private EcuConnector GetConnector(XElement element) => Named<EcuConnector>(element, connector =>
        {
            XElement ecu = element.Ancestors(Ar + "ECU-INSTANCE").FirstOrDefault();
            connector.ECU = ecu == null ? null : Named<Ecu>(ecu);
            XElement controller = Ref(element, "COMM-CONTROLLER-REF");
            if (controller != null)
            {
                connector.CommunicationController = Named<CommunicationController>(controller, c =>
                {
                    XElement owner = controller.Ancestors(Ar + "ECU-INSTANCE").FirstOrDefault();
                    c.ECU = owner == null ? null : Named<Ecu>(owner);
                    c.TxBitRateSwitch = Bool(controller, "TX-BIT-RATE-SWITCH") ?? false;
                });
            }
        });

        private Port GetPort(XElement element) => Named<Port>(element, port =>
        {
            port.IsInPort = Text(element, "COMMUNICATION-DIRECTION") == "IN";
            XElement connector = element.Ancestors(Ar + "CAN-COMMUNICATION-CONNECTOR").FirstOrDefault();
            port.ECUConnector = connector == null ? null : GetConnector(connector);
            SetLong(element, "KEY-ID", v => port.KeyId = (uint)v);
            if (Bool(element, "RX-SECURITY-VERIFICATION") is bool verification)
            {
                port.RxSecurityVerification = verification;
            }
            SetDouble(element, "TIMESTAMP-RX-ACCEPTANCE-WINDOW", v => port.TimestampRxAcceptanceWindow = v);
        });

        private FrameTriggering GetFrameTriggering(XElement element, Channel channel) => Named<FrameTriggering>(element, triggering =>
        {
            triggering.Channel = channel;
            SetLong(element, "IDENTIFIER", v => triggering.Identifier = v);
            if (Text(element, "CAN-ADDRESSING-MODE") is string addressing)
            {
                triggering.ExtendedAddressing = addressing == "EXTENDED";
            }
            triggering.CanFrameBehavior = Text(element, "CAN-FRAME-TX-BEHAVIOR") == "CAN-FD" ? ECanFrameTxBehavior.CANFDMessage : ECanFrameTxBehavior.CanClassic;
            foreach (Port port in Refs(element, "FRAME-PORT-REF").Select(GetPort))
            {
                port.FrameTriggerings.Add(triggering);
                if (port.IsInPort)
                {
                    triggering.InPorts.Add(port);
                }
                else
                {
                    triggering.OutPorts.Add(port);
                }
            }
            triggering.TxBitRateSwitch = triggering.OutPorts.Any(p => p.ECUConnector?.CommunicationController is CommunicationController c && c.TxBitRateSwitch);
            XElement frameElement = Ref(element, "FRAME-REF");
            if (frameElement != null)
            {
                Frame frame = GetFrame(frameElement);
                triggering.Frame = frame;
                frame.FrameTriggerings.Add(triggering);
            }
            foreach (XElement pduTriggeringElement in Refs(element, "PDU-TRIGGERING-REF"))
            {
                IPduTriggering pduTriggering = GetPduTriggering(pduTriggeringElement);
                triggering.IPDUTriggerings.Add(pduTriggering);
                pduTriggering.FrameTriggerings.Add(triggering);
            }
        });

        /// <summary>Receivers of signals: the IN I-SIGNAL-PORTs of the I-SIGNAL-TRIGGERINGs that a PDU triggering carries.</summary>
        private void LinkSignalPorts(IPduTriggering pduTriggering, XElement element)
        {
            foreach (XElement signalTriggering in Refs(element, "I-SIGNAL-TRIGGERING-REF"))
            {
                XElement signal = Ref(signalTriggering, "I-SIGNAL-REF") ?? Ref(signalTriggering, "I-SIGNAL-GROUP-REF");
                List<Port> ports = Refs(signalTriggering, "I-SIGNAL-PORT-REF").Select(GetPort).Where(p => p.IsInPort).ToList();
                foreach (Port port in ports)
                {
                    foreach (IFrameTriggering frameTriggering in pduTriggering.FrameTriggerings.Where(f => !port.FrameTriggerings.Contains(f)))
                    {
                        port.FrameTriggerings.Add(frameTriggering);
                    }
                }
                if (signal != null && pduTriggering.IPDU is IStandardIPDU pdu)
                {
                    foreach (ISignalInstance instance in pdu.SignalInstances.Where(s => s.Signal == objects.GetValueOrDefault(signal)))
                    {
                        foreach (Port port in ports.Where(p => !instance.InPorts.Contains(p)))
                        {
                            instance.InPorts.Add(port);
                        }
                    }
                }
            }
        }

        private Frame GetFrame(XElement element) => Named<Frame>(element, frame =>
        {
            SetLong(element, "FRAME-LENGTH", v => frame.PayloadLength = v);
            foreach (XElement mapping in element.Descendants(Ar + "PDU-TO-FRAME-MAPPING"))
            {
                XElement pduElement = Ref(mapping, "PDU-REF");
                if (pduElement == null)
                {
                    continue;
                }
                IPduInstance instance = Named<IPduInstance>(mapping);
                instance.Frame = frame;
                instance.IPDU = GetPdu(pduElement);
                instance.Layout = Layout(mapping, "START-POSITION", "PACKING-BYTE-ORDER") ?? default;
                SetLong(mapping, "UPDATE-INDICATION-BIT-POSITION", v => instance.UpdateBitPosition = v);
                instance.IPDU.IPDUInstances.Add(instance);
                frame.IPDUInstances.Add(instance);
            }
        });

        private IPduTriggering GetPduTriggering(XElement element) => Named<IPduTriggering>(element, triggering =>
        {
            foreach (Port port in Refs(element, "I-PDU-PORT-REF").Select(GetPort).Where(p => p.IsInPort))
            {
                triggering.InPorts.Add(port);
            }
            XElement pduElement = Ref(element, "I-PDU-REF");
            if (pduElement == null)
            {
                return;
            }
            IPdu pdu = GetPdu(pduElement);
            triggering.IPDU = pdu;
            pdu.IPDUTriggerings.Add(triggering);
            foreach (XElement timing in pduElement.Descendants(Ar + "I-PDU-TIMING"))
            {
                AddTimings(triggering, timing);
            }
            foreach (XElement domain in globalTimeDomains.Where(d => d.Descendants().Any(r => r.Name.LocalName.EndsWith("PDU-TRIGGERING-REF") && r.Value.Trim() == triggering.ID)))
            {
                triggering.GlobalTimeDomains.Add(GetGlobalTimeDomain(domain));
            }
        });

        private static void AddTimings(IPduTriggering triggering, XElement timing)
        {
            foreach (XElement cyclic in timing.Descendants(Ar + "CYCLIC-TIMING"))
            {
                Timing cyclicTiming = new Timing();
                if (cyclic.Element(Ar + "TIME-PERIOD") is XElement period)
                {
                    cyclicTiming.RepeatingTime = TimeRange(period);
                }
                if (cyclic.Element(Ar + "TIME-OFFSET") is XElement offset)
                {
                    cyclicTiming.StartingTime = TimeRange(offset);
                }
                triggering.CyclicControlledTimings.Add(cyclicTiming);
            }
            foreach (XElement eventControlled in timing.Descendants(Ar + "EVENT-CONTROLLED-TIMING"))
            {
                Timing eventTiming = new Timing();
                SetLong(eventControlled, "NUMBER-OF-REPETITIONS", v => eventTiming.NumberOfRepeats = (int)v);
                if (timing.Element(Ar + "MINIMUM-DELAY") is XElement minimumDelay)
                {
                    eventTiming.MinimumDelay = new TimeRangeStruct { Value = double.Parse(minimumDelay.Value.Trim(), CultureInfo.InvariantCulture) };
                }
                triggering.EventControlledTimings.Add(eventTiming);
            }
        }

        private static TimeRangeStruct TimeRange(XElement element)
        {
            TimeRangeStruct range = new TimeRangeStruct();
            SetDouble(element, "VALUE", v => range.Value = v);
            return range;
        }

        #endregion

        #region PDUs

        private IPdu GetPdu(XElement element)
        {
            if (objects.TryGetValue(element, out object existing))
            {
                return (IPdu)existing;
            }
            IPdu pdu = element.Name.LocalName switch
            {
                "MULTIPLEXED-I-PDU" => Named<MultiplexedIPdu>(element),
                "CONTAINER-I-PDU" => Named<ContainerIPdu>(element),
                "SECURED-I-PDU" => Named<SecuredIPdu>(element),
                _ => Named<StandardIPdu>(element),
            };
            if (Long(element, "LENGTH") is long length)
            {
                pdu.PayloadLength = length * 8;
            }
            SetLong(element, "UNUSED-BIT-PATTERN", v => pdu.UnusedBitPattern = (int)v);
            if (element.Element(Ar + "CONTAINED-I-PDU-PROPS") is XElement props)
            {
                FillContainedProps(pdu, props);
            }
            switch (pdu)
            {
                case MultiplexedIPdu multiplexed: FillMultiplexed(multiplexed, element); break;
                case ContainerIPdu container: FillContainer(container, element); break;
                case SecuredIPdu secured: FillSecured(secured, element); break;
                case StandardIPdu standard: FillStandard(standard, element); break;
            }
            return pdu;
        }

        private static void FillContainedProps(IPdu pdu, XElement props)
        {
            SetLong(props, "HEADER-ID-SHORT-HEADER", v => pdu.HeaderIdShortHeader = v);
            SetLong(props, "HEADER-ID-LONG-HEADER", v => pdu.HeaderIdLongHeader = v);
            SetLong(props, "OFFSET", v => pdu.Offset = (uint)v);
            SetLong(props, "UPDATE-INDICATION-BIT-POSITION", v => pdu.UpdateIndicationBitPosition = v);
            if (Text(props, "COLLECTION-SEMANTICS") is string semantics)
            {
                pdu.CollectionSemantics = semantics == "QUEUED" ? EContainedIPDUCollectionSemantics.QUEUED : EContainedIPDUCollectionSemantics.LAST_IS_BEST;
            }
            SetDouble(props, "TIMEOUT", v => pdu.Timeout = v);
            if (Text(props, "TRIGGER") is string trigger)
            {
                pdu.Trigger = trigger == "NEVER" ? EPduCollectionTrigger.NEVER : EPduCollectionTrigger.ALWAYS;
            }
        }

        private void FillStandard(StandardIPdu pdu, XElement element)
        {
            if (element.Name.LocalName == "GENERAL-PURPOSE-I-PDU" && Text(element, "CATEGORY", false) == "GLOBAL_TIME")
            {
                pdu.PDUType = EPDUType.Gts;
            }
            foreach (XElement mapping in element.Descendants(Ar + "I-SIGNAL-TO-I-PDU-MAPPING"))
            {
                XElement signalElement = Ref(mapping, "I-SIGNAL-REF") ?? Ref(mapping, "I-SIGNAL-GROUP-REF");
                if (signalElement == null)
                {
                    continue;
                }
                SignalInstance instance = new SignalInstance { StandardIPDU = pdu };
                instance.Signal = signalElement.Name.LocalName == "I-SIGNAL-GROUP" ? GetSignalGroup(signalElement) : GetSignal(signalElement);
                if (Layout(mapping, "START-POSITION", "PACKING-BYTE-ORDER") is LayoutStruct layout)
                {
                    instance.Layout = layout;
                }
                SetLong(mapping, "UPDATE-INDICATION-BIT-POSITION", v => instance.UpdateBitPosition = v);
                ((SignalBase)instance.Signal).SignalInstances.Add(instance);
                pdu.SignalInstances.Add(instance);
            }
            foreach (XElement protected_ in endToEndProtectedPdus.Where(p => p.Descendants(Ar + "I-SIGNAL-I-PDU-REF").Any(r => r.Value.Trim() == pdu.ID)))
            {
                pdu.EndToEndProtectionISignalIPDUs.Add(GetEndToEndProtection(protected_, pdu));
            }
        }

        private void FillMultiplexed(MultiplexedIPdu pdu, XElement element)
        {
            MuxSwitch muxSwitch = new MuxSwitch { MultiplexedIPDU = pdu };
            SetLong(element, "SELECTOR-FIELD-LENGTH", v => muxSwitch.BitLength = v);
            if (Layout(element, "SELECTOR-FIELD-START-POSITION", "SELECTOR-FIELD-BYTE-ORDER") is LayoutStruct selectorLayout)
            {
                muxSwitch.Layout = selectorLayout;
            }
            pdu.MuxSwitch = muxSwitch;
            if (element.Descendants(Ar + "DYNAMIC-PART").FirstOrDefault() is XElement dynamicPart)
            {
                DataSegment segment = new DataSegment();
                AddSegmentPositions(segment, dynamicPart);
                foreach (XElement alternative in dynamicPart.Descendants(Ar + "DYNAMIC-PART-ALTERNATIVE"))
                {
                    SwitchedIPduInstance switched = new SwitchedIPduInstance { DynamicDataSegment = segment };
                    XElement alternativePdu = Ref(alternative, "I-PDU-REF");
                    switched.IPDU = alternativePdu == null ? null : GetPdu(alternativePdu);
                    SetLong(alternative, "SELECTOR-FIELD-CODE", v => switched.SwitchCode = v);
                    segment.SwitchedIPDUInstances.Add(switched);
                }
                pdu.DynamicDataSegment = segment;
            }
            if (element.Descendants(Ar + "STATIC-PART").FirstOrDefault() is XElement staticPart)
            {
                DataSegment segment = new DataSegment();
                AddSegmentPositions(segment, staticPart);
                XElement staticPdu = Ref(staticPart, "I-PDU-REF");
                if (staticPdu != null)
                {
                    segment.StaticIPDUInstance = new IPduInstance { IPDU = GetPdu(staticPdu) };
                }
                pdu.StaticDataSegment = segment;
            }
        }

        private static void AddSegmentPositions(DataSegment segment, XElement part)
        {
            foreach (XElement position in part.Descendants(Ar + "SEGMENT-POSITION").Where(p => p.Element(Ar + "SEGMENT-LENGTH") != null))
            {
                DataSegmentPosition segmentPosition = new DataSegmentPosition { BitLength = Long(position, "SEGMENT-LENGTH") ?? 0 };
                if (Layout(position, "SEGMENT-POSITION", "SEGMENT-BYTE-ORDER") is LayoutStruct layout)
                {
                    segmentPosition.Layout = layout;
                }
                segment.DataSegmentPositions.Add(segmentPosition);
            }
        }

        private void FillContainer(ContainerIPdu pdu, XElement element)
        {
            if (Text(element, "HEADER-TYPE") is string headerType)
            {
                pdu.HeaderType = headerType switch
                {
                    "LONG-HEADER" => EContainerIPDUHeaderType.Long,
                    "SHORT-HEADER" => EContainerIPDUHeaderType.Short,
                    _ => EContainerIPDUHeaderType.NONE,
                };
            }
            SetDouble(element, "CONTAINER-TIMEOUT", v => pdu.ContainerTimeout = v);
            if (Text(element, "CONTAINER-TRIGGER") is string trigger)
            {
                pdu.ContainerTrigger = trigger == "FIRST-CONTAINED-TRIGGER" ? EContainerIPDUTrigger.FIRST_CONTAINED_TRIGGER : EContainerIPDUTrigger.DEFAULT_TRIGGER;
            }
            SetLong(element, "THRESHOLD-SIZE", v => pdu.ThresholdSize = v);
            if (Text(element, "RX-ACCEPT-CONTAINED-I-PDU") is string accept)
            {
                pdu.RxAcceptContainedIPDU = accept == "ACCEPT-CONFIGURED" ? ERxAcceptContainedIPDU.Configure : ERxAcceptContainedIPDU.AcceptAll;
            }
            // a contained triggering may be named both in CONTAINED-PDU-TRIGGERING-REFS and in the props of CONTAINED-I-PDU-TRIGGERING-PROPSS
            foreach (XElement containedElement in Refs(element, "CONTAINED-PDU-TRIGGERING-REF").Distinct())
            {
                IPduTriggering contained = GetPduTriggering(containedElement);
                contained.ContainerIPDUs.Add(pdu);
                pdu.ContainedPDUTriggerings.Add(contained);
            }
            // props given at the container hold for a contained PDU that has no CONTAINED-I-PDU-PROPS of its own;
            // the loop above resolved these references already and reported those it could not
            foreach (XElement props in element.Elements(Ar + "CONTAINED-I-PDU-TRIGGERING-PROPSS").Elements(Ar + "CONTAINED-I-PDU-PROPS"))
            {
                if (index.GetValueOrDefault(Text(props, "CONTAINED-PDU-TRIGGERING-REF") ?? string.Empty) is XElement triggering
                    && index.GetValueOrDefault(Text(triggering, "I-PDU-REF") ?? string.Empty) is XElement containedPdu
                    && containedPdu.Element(Ar + "CONTAINED-I-PDU-PROPS") == null)
                {
                    FillContainedProps(GetPdu(containedPdu), props);
                }
            }
        }

        private void FillSecured(SecuredIPdu pdu, XElement element)
        {
            XElement payload = Ref(element, "PAYLOAD-REF");
            pdu.Payload = payload == null ? null : GetPduTriggering(payload);
            XElement authentication = Ref(element, "AUTHENTICATION-PROPS-REF");
            if (authentication != null)
            {
                if (Text(authentication, "AUTH-ALGORITHM") is string algorithm)
                {
                    pdu.AuthAlgorithm = algorithm;
                }
                SetLong(authentication, "AUTH-INFO-TX-LENGTH", v => pdu.AuthInfoTxLength = (uint)v);
            }
            XElement freshness = Ref(element, "FRESHNESS-PROPS-REF");
            if (freshness != null)
            {
                SetLong(freshness, "FRESHNESS-TIMESTAMP-TIME-PERIOD-FACTOR", v => pdu.FreshnessTimestampTimePeriodFactor = (uint)v);
                SetLong(freshness, "FRESHNESS-VALUE-LENGTH", v => pdu.FreshnessValueLength = (uint)v);
                SetLong(freshness, "FRESHNESS-VALUE-TX-LENGTH", v => pdu.FreshnessValueTxLength = (uint)v);
                if (Bool(freshness, "USE-FRESHNESS-TIMESTAMP") is bool timestamp)
                {
                    pdu.UseFreshnessTimestamp = timestamp;
                }
            }
            if (element.Element(Ar + "SECURE-COMMUNICATION-PROPS") is XElement props)
            {
                SetLong(props, "DATA-ID", v => pdu.DataId = (uint)v);
                SetLong(props, "FRESHNESS-VALUE-ID", v => pdu.FreshnessValueId = (uint)v);
                SetLong(props, "MESSAGE-LINK-LENGTH", v => pdu.MessageLinkLength = (uint)v);
                SetLong(props, "MESSAGE-LINK-POSITION", v => pdu.MessageLinkPosition = (uint)v);
            }
            if (Bool(element, "USE-AS-CRYPTOGRAPHIC-I-PDU") is bool cryptographic)
            {
                pdu.UseAsCryptographicIPdu = cryptographic;
            }
            if (Text(element, "USE-SECURED-PDU-HEADER") is string header)
            {
                pdu.UseSecuredPduHeader = header switch
                {
                    "SECURED-PDU-HEADER-08-BIT" => ESecuredPduHeader.LENGTH_BIT_24_FID_BIT_8,
                    "SECURED-PDU-HEADER-16-BIT" => ESecuredPduHeader.LENGTH_BIT_16_FID_BIT_16,
                    "SECURED-PDU-HEADER-32-BIT" => ESecuredPduHeader.LENGTH_BIT_32_FID_BIT_32,
                    _ => ESecuredPduHeader.NONE,
                };
            }
            if (element.Element(Ar + "ADMIN-DATA") is XElement adminData)
            {
                AdminData data = new AdminData();
                foreach (XElement group in adminData.Descendants(Ar + "SDG").Where(g => g.Parent.Name == Ar + "SDGS"))
                {
                    SpecialData specialDataGroup = new SpecialData { GID = (string)group.Attribute("GID") };
                    foreach (XElement sd in group.Elements(Ar + "SD"))
                    {
                        specialDataGroup.SpecialDataElements.Add(new SpecialData { GID = (string)sd.Attribute("GID"), Content = sd.Value.Trim() });
                    }
                    data.SpecialDataGroups.Add(specialDataGroup);
                }
                pdu.AdminData = data;
            }
        }

        #endregion

        #region Signals and codings

        private Signal GetSignal(XElement element) => Named<Signal>(element, signal =>
        {
            SetLong(element, "LENGTH", v => signal.BitLength = v);
            if (element.Element(Ar + "INIT-VALUE") is XElement initValue && Text(initValue, "VALUE") is string value)
            {
                signal.DefaultValue = value;
            }
            XElement systemSignal = Ref(element, "SYSTEM-SIGNAL-REF");
            signal.SystemSignal = systemSignal == null ? null : Named<SystemSignal>(systemSignal);
            if (element.Element(Ar + "NETWORK-REPRESENTATION-PROPS") is XElement representation)
            {
                signal.Coding = GetCoding(representation, signal);
            }
        });

        private SignalGroup GetSignalGroup(XElement element) => Named<SignalGroup>(element, group =>
        {
            XElement systemSignalGroup = Ref(element, "SYSTEM-SIGNAL-GROUP-REF");
            group.SystemSignalGroup = systemSignalGroup == null ? null : Named<SystemSignal>(systemSignalGroup);
            foreach (XElement signal in Refs(element, "I-SIGNAL-REF"))
            {
                group.ISignals.Add(GetSignal(signal));
            }
        });

        private Coding GetCoding(XElement representation, Signal signal)
        {
            Coding coding = new Coding { ID = signal.ID, ShortName = signal.ShortName };
            XElement compuMethod = Ref(representation, "COMPU-METHOD-REF");
            if (compuMethod != null)
            {
                CompuMethod method = GetCompuMethod(compuMethod);
                coding.CompuMethods.Add(method);
                coding.Unit = method.Unit;
            }
            XElement baseType = Ref(representation, "BASE-TYPE-REF");
            if (baseType != null && Long(baseType, "BASE-TYPE-SIZE") is long size)
            {
                coding.BaseDataType = (Text(baseType, "BASE-TYPE-ENCODING"), size) switch
                {
                    ("2C", <= 16) => EDataType.SIGNED_SHORT,
                    ("2C", <= 32) => EDataType.SIGNED_INT,
                    ("2C", _) => EDataType.SIGNED_LONG,
                    ("IEEE754", <= 32) => EDataType.FLOAT,
                    ("IEEE754", _) => EDataType.DOUBLE,
                    (_, <= 16) => EDataType.UNSIGNED_SHORT,
                    (_, <= 32) => EDataType.UNSIGNED_INT,
                    _ => EDataType.UNSIGNED_LONG,
                };
            }
            XElement constraint = Ref(representation, "DATA-CONSTR-REF");
            if (constraint != null)
            {
                AddConstraints(coding.InternalConstraints, constraint, "INTERNAL-CONSTRS", EScaleConstraintType.SCALE);
                AddConstraints(coding.PhysicalConstraints, constraint, "PHYS-CONSTRS", EScaleConstraintType.INTERNAL);
            }
            return coding;
        }

        /// <summary>The limits of a DATA-CONSTR-RULE as a valid constraint: internal limits are scaled by the program (SCALE), physical ones taken as they are (INTERNAL).</summary>
        private static void AddConstraints(IList<IScaleConstraint> constraints, XElement dataConstr, string name, EScaleConstraintType type)
        {
            foreach (XElement limits in dataConstr.Descendants(Ar + name))
            {
                ScaleConstraint constraint = new ScaleConstraint { ConstraintType = type, ValidityType = EScaleConstraintValidityType.VALID };
                SetDouble(limits, "LOWER-LIMIT", v => constraint.LowerLimit = v);
                SetDouble(limits, "UPPER-LIMIT", v => constraint.UpperLimit = v);
                constraints.Add(constraint);
            }
        }

        private CompuMethod GetCompuMethod(XElement element) => Named<CompuMethod>(element, method =>
        {
            method.Category = Text(element, "CATEGORY", false);
            XElement unit = Ref(element, "UNIT-REF");
            if (unit != null)
            {
                method.Unit = Named<Unit>(unit, u => u.DisplayName = Text(unit, "DISPLAY-NAME"));
            }
            foreach (XElement scaleElement in element.Elements(Ar + "COMPU-INTERNAL-TO-PHYS").Descendants(Ar + "COMPU-SCALE"))
            {
                CompuScale scale = new CompuScale();
                if (Text(scaleElement, "SHORT-LABEL") is string label)
                {
                    scale.ShortLabel = label;
                }
                if (scaleElement.Element(Ar + "LOWER-LIMIT") is XElement lower)
                {
                    SetLimit(lower, v => scale.LowerLimit = v, t => scale.LowerLimitIntervalType = t);
                }
                if (scaleElement.Element(Ar + "UPPER-LIMIT") is XElement upper)
                {
                    SetLimit(upper, v => scale.UpperLimit = v, t => scale.UpperLimitIntervalType = t);
                }
                if (scaleElement.Descendants(Ar + "COMPU-NUMERATOR").FirstOrDefault() is XElement numerator)
                {
                    scale.CompuNumerators_V = numerator.Elements(Ar + "V").Select(v => double.Parse(v.Value.Trim(), CultureInfo.InvariantCulture)).ToArray();
                }
                if (scaleElement.Descendants(Ar + "COMPU-DENOMINATOR").FirstOrDefault() is XElement denominator)
                {
                    scale.CompuDenominators_V = denominator.Elements(Ar + "V").Select(v => double.Parse(v.Value.Trim(), CultureInfo.InvariantCulture)).ToArray();
                }
                if (scaleElement.Element(Ar + "COMPU-CONST") is XElement constant)
                {
                    if (Text(constant, "VT") is string vt)
                    {
                        scale.CompuConst_VT = vt;
                    }
                    SetDouble(constant, "V", v => scale.CompuConst_V = v);
                }
                method.CompuScales.Add(scale);
            }
        });

        private static void SetLimit(XElement limit, Action<double> setValue, Action<EIntervalType> setType)
        {
            string type = (string)limit.Attribute("INTERVAL-TYPE");
            if (type != null)
            {
                setType(type == "INFINITE" ? EIntervalType.INTERVAL_TYPE_INFINITE : type == "OPEN" ? EIntervalType.INTERVAL_TYPE_OPEN : EIntervalType.INTERVAL_TYPE_CLOSED);
            }
            if (type != "INFINITE" && double.TryParse(limit.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                setValue(value);
            }
        }

        #endregion

        #region End-to-end protection and global time

        private EndToEndProtectionISignalIPdu GetEndToEndProtection(XElement element, StandardIPdu pdu)
        {
            EndToEndProtectionISignalIPdu protectedPdu = new EndToEndProtectionISignalIPdu { ISignalIPdu = pdu };
            SetLong(element, "DATA-OFFSET", v => protectedPdu.DataOffset = v);
            XElement group = Ref(element, "I-SIGNAL-GROUP-REF");
            protectedPdu.ISignalGroup = group == null ? null : GetSignalGroup(group);
            XElement protectionElement = element.Ancestors(Ar + "END-TO-END-PROTECTION").First();
            protectedPdu.EndToEndProtection = Named<EndToEndProtection>(protectionElement, protection =>
            {
                EndToEndDescription profile = new EndToEndDescription { EndToEndProtection = protection };
                if (protectionElement.Element(Ar + "END-TO-END-PROFILE") is XElement profileElement)
                {
                    if (Text(profileElement, "CATEGORY") is string category)
                    {
                        profile.Category = category;
                    }
                    foreach (XElement dataId in profileElement.Descendants(Ar + "DATA-ID"))
                    {
                        profile.DataIDs.Add(long.Parse(dataId.Value.Trim(), CultureInfo.InvariantCulture));
                    }
                    SetLong(profileElement, "DATA-ID-MODE", v => profile.DataIDMode = v);
                    SetLong(profileElement, "DATA-LENGTH", v => profile.DataLength = v);
                    SetLong(profileElement, "CRC-OFFSET", v => profile.CRCOffset = v);
                    SetLong(profileElement, "COUNTER-OFFSET", v => profile.CounterOffset = v);
                    SetLong(profileElement, "MAX-DELTA-COUNTER-INIT", v => profile.MaxDeltaCounterInit = v);
                    SetLong(profileElement, "MAX-NO-NEW-OR-REPEATED-DATA", v => profile.MaxNoNewOrRepeatedData = v);
                    SetLong(profileElement, "SYNC-COUNTER-INIT", v => profile.SyncCounterInit = v);
                }
                protection.EndToEndProfile = profile;
            });
            return protectedPdu;
        }

        private static void SetLong(XElement parent, string name, Action<long> set)
        {
            if (Long(parent, name) is long value)
            {
                set(value);
            }
        }

        private static void SetDouble(XElement parent, string name, Action<double> set)
        {
            if (Double(parent, name) is double value)
            {
                set(value);
            }
        }

        private GlobalTimeDomain GetGlobalTimeDomain(XElement element) => Named<GlobalTimeDomain>(element, domain =>
        {
            SetLong(element, "DOMAIN-ID", v => domain.DomainId = (uint)v);
            SetDouble(element, "SYNC-LOSS-TIMEOUT", v => domain.SyncLossTimeout = v);
            SetDouble(element, "DEBOUNCE-TIME", v => domain.DebounceTime = v);
            foreach (XElement id in element.Descendants(Ar + "SYNC-DATA-ID-LIST"))
            {
                domain.SyncDataIdList.Add(uint.Parse(id.Value.Trim(), CultureInfo.InvariantCulture));
            }
            foreach (XElement id in element.Descendants(Ar + "FUP-DATA-ID-LIST"))
            {
                domain.FupDataIdList.Add(uint.Parse(id.Value.Trim(), CultureInfo.InvariantCulture));
            }
            if (element.Descendants(Ar + "GLOBAL-TIME-CAN-MASTER").FirstOrDefault() is XElement masterElement)
            {
                GlobalTimeNode master = GetGlobalTimeNode(masterElement);
                if (Text(masterElement, "CRC-SECURED") is string crcSecured)
                {
                    master.CrcSecured = crcSecured == "CRC-SUPPORTED" ? EGlobalTimeCrcSupport.CrcSupported : EGlobalTimeCrcSupport.CrcNotSupported;
                }
                SetDouble(masterElement, "SYNC-PERIOD", v => master.SyncPeriod = v);
                SetDouble(masterElement, "FOLLOW-UP-OFFSET", v => master.FollowUpOffset = v);
                domain.Master = master;
            }
            foreach (XElement slaveElement in element.Descendants(Ar + "GLOBAL-TIME-CAN-SLAVE"))
            {
                GlobalTimeNode slave = GetGlobalTimeNode(slaveElement);
                if (Text(slaveElement, "CRC-VALIDATED") is string crcValidated)
                {
                    slave.CrcValidated = (EGlobalTimeCrcValidation)Array.IndexOf(new[] { "CRC-IGNORED", "CRC-NOT-VALIDATED", "CRC-OPTIONAL", "CRC-VALIDATED" }, crcValidated);
                }
                SetDouble(slaveElement, "FOLLOW-UP-TIMEOUT-VALUE", v => slave.FollowUpTimeoutValue = v);
                SetLong(slaveElement, "SEQUENCE-COUNTER-JUMP-WIDTH", v => slave.SequenceCounterJumpWidth = (uint)v);
                SetLong(slaveElement, "TIME-LEAP-HEALING-COUNTER", v => slave.TimeLeapHealingCounter = (uint)v);
                SetDouble(slaveElement, "TIME-LEAP-FUTURE-THRESHOLD", v => slave.TimeLeapFutureThreshold = v);
                SetDouble(slaveElement, "TIME-LEAP-PAST-THRESHOLD", v => slave.TimeLeapPastThreshold = v);
                domain.Slaves.Add(slave);
            }
        });

        private GlobalTimeNode GetGlobalTimeNode(XElement element)
        {
            XElement connector = Ref(element, "COMMUNICATION-CONNECTOR-REF");
            return new GlobalTimeNode { CommunicationConnector = connector == null ? null : GetConnector(connector) };
        }

        #endregion
    }
}
