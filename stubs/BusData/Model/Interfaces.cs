// Stand-in for dSPACE's bus data model (dSPACE.Common.BusData), not the real library:
// the interfaces, enums and structs that SynoBex calls, filled by the stand-in's AUTOSAR importer.
namespace dSPACE.Common.BusData.Model.Interfaces
{
    public enum EProtocol { ProtocolCan, CAN = ProtocolCan, can = ProtocolCan }
    public enum EEndianness { Endianness_Unknown, LittleEndian, BigEndian, OpaqueByteOrder, INTEL = LittleEndian, LowToHigh = LittleEndian, MOTOROLA = BigEndian, HighToLow = BigEndian, OPAQUE = OpaqueByteOrder }
    public enum EBitCountingPolicy { Automatic, Lsb0, Msb0, BitCountingPolicyIsLSB = Lsb0, BitCountingPolicyIsMSB = Msb0 }
    public enum ECanFrameTxBehavior { CanClassic, CANFDMessage, CAN_FD_FRAMES = CANFDMessage, TransportCanFd = CANFDMessage }
    public enum EContainerIPDUHeaderType { NONE, Long, Short, NO_HEADER = NONE, CONTAINERIPDU_HEADER_TYPE_NONE = NONE, Static = NONE, CONTAINERIPDU_HEADER_TYPE_LONG = Long, containerIPDUHeaderType_Long = Long, containerIPDUHeaderType_Short = Short }
    public enum EContainerIPDUTrigger { DEFAULT_TRIGGER, FIRST_CONTAINED_TRIGGER }
    public enum ERxAcceptContainedIPDU { AcceptAll, Configure }
    public enum EContainedIPDUCollectionSemantics { LAST_IS_BEST, QUEUED }
    public enum EPduCollectionTrigger { ALWAYS, NEVER }
    /// <summary>SECURED_PDU_STANDARD_HEADER is the value of a secured PDU whose file gives no USE-SECURED-PDU-HEADER.</summary>
    public enum ESecuredPduHeader { SECURED_PDU_STANDARD_HEADER, NONE, DYNAMIC_LENGTH, LENGTH_BIT_24_FID_BIT_8, LENGTH_BIT_16_FID_BIT_16, LENGTH_BIT_32_FID_BIT_32, securedPduHeader_HEADER_AUTHINFO = SECURED_PDU_STANDARD_HEADER }
    public enum EPDUType { Standard, Gts }
    public enum EDataType { UNKNOWN, UNSIGNED_SHORT, UNSIGNED_INT, UNSIGNED_LONG, UNSIGNED_VENUM, SIGNED_SHORT, SIGNED_INT, SIGNED_LONG, SIGNED_VENUM, FLOAT, DOUBLE, PHYSICAL, UINT8, UINT16, UINT32, UINT64, SINT8, SINT16, SINT32, SINT64, FLOAT32, FLOAT64, IEEE754_SINGLE = FLOAT }
    public enum EDataTypePolicy { LEGACY, NETWORK_REPRESENTATION_FROM_COM_SPEC, OVERRIDE, TRANSFORMING_I_SIGNAL }
    public enum ECompuMethodCategory { UNKNOWN, IDENTICAL, LINEAR, SCALE_RATIONAL, SIGNEDLINEAR, UNSIGNEDLINEAR, TEXTFORMULA, COMPU_VTAB, TEXTTABLE, TAB_NOINTP, SCALE_LINEAR, SCALE_LINEAR_AND_TEXTTABLE, SCALE_RATIONAL_AND_TEXTTABLE, BITFIELD_TEXTTABLE, RAT_FUNC }
    /// <summary>TEXT_TO_SCALE (the default) is a scale of COMPU-INTERNAL-TO-PHYS.</summary>
    public enum ECompuScaleType { TEXT_TO_SCALE, SCALE_TO_TEXT }
    public enum EIntervalType { INTERVAL_TYPE_CLOSED, INTERVAL_TYPE_OPEN, INTERVAL_TYPE_INFINITE }
    public enum EScaleConstraintType { INTERNAL, SCALE }
    public enum EScaleConstraintValidityType { VALID, PHYSICAL, INTERNAL, SCALE_CONSTR_DEFINED }
    public enum EGlobalTimeCrcSupport { CrcNotSupported, CrcSupported }
    public enum EGlobalTimeCrcValidation { CrcIgnored, CrcNotValidated, CrcOptional, CrcValidated }
    public enum ECheck { CheckModelNecessaryIds, CheckClusterConfigsProt, CheckClusterConstProt, CheckClusterMaxBusLoad, CheckClusterWUPChirpOffsetProt, CheckClusterWUPChirpTimeProt, CheckClusterWUPRepetitionTimeProt, CheckControllerConfigsProt, CheckControllerConstProt, CheckDataTypeProt, CheckEcuQuantityProt, CheckFrameContainerDLChksumProt, CheckFrameContainerRefProt, CheckFrameContainerTransmModeProt, CheckFrameContainerTxModeRelationProt, CheckFrameContainerTxModeRelevanceProt, CheckFrameDefinitionLevelProt, CheckFrameDLChksumProt, CheckFrameDLConfigProt, CheckFrameDLLenProt, CheckFrameDLProt, CheckFrameMplxTrnsmVSCyclTimeProt, CheckFrameMultiplexorProt, CheckFrameRefProt, CheckFrameTxModeRelationProt, CheckRxSigValueProt, CheckInteractionLayerProt, CheckIsSignalInMultiplexedPart, CheckMuxSigSetRel, CheckMuxSigValueProt, CheckSigDLProt, CheckSigGroupDLProt, CheckSigGroupProt, CheckSigGroupUniqueUBitPosProt, CheckSigValueProt, CheckSysVarDataSize, CheckTxSigValueProt }
    public enum ECheckFailureBehavior { Message, ExceptionAndRollback }

    public struct DescriptionStruct
    {
        public string Description { get; set; }
        public string Language { get; set; }
        public bool Language_isSet => Language != null;
    }
    public struct LongNameStruct { }
    public struct RevisionStruct { }
    public struct SignalTypeStruct { }
    public struct ECUSendingBehaviorStruct { }

    public struct TimeRangeStruct
    {
        private double? value;
        public double Value { get => value ?? 0; set => this.value = value; }
        public bool Value_isSet => value.HasValue;
    }

    public struct LayoutStruct
    {
        private int? startBitPosition;
        private EEndianness? endianness;
        public int StartBitPosition { get => startBitPosition ?? 0; set => startBitPosition = value; }
        public bool StartBitPosition_isSet => startBitPosition.HasValue;
        public EEndianness Endianness { get => endianness ?? default; set => endianness = value; }
        public bool Endianness_isSet => endianness.HasValue;
        public bool IsStartBitLsb { get; set; }
    }

    public interface IBusEntity
    {
        string ID { get; set; }
        bool IsAutoGenerated { get; set; }
        IAdminData AdminData { get; set; }
    }
    public interface INamedElement : IBusEntity
    {
        string ShortName { get; set; }
        bool ShortName_isSet { get; }
        DescriptionStruct[] Description { get; set; }
        bool Description_isSet { get; }
        LongNameStruct[] LongName { get; set; }
        bool LongName_isSet { get; }
    }
    public interface IRevisedElement
    {
        RevisionStruct[] ElementRevisions { get; set; }
        bool ElementRevisions_isSet { get; }
        string ProductRef { get; set; }
        bool ProductRef_isSet { get; }
    }
    public interface IPackageableElement : INamedElement, IRevisedElement
    {
        IPackage ParentPackage { get; set; }
    }
    public interface IPackage : INamedElement { }
    public interface IAdminData
    {
        IList<ISpecialDataGroup> SpecialDataGroups { get; }
    }
    public interface ISpecialDataGroup
    {
        string GID { get; }
        bool GID_isSet { get; }
        IList<ISpecialDataElement> SpecialDataElements { get; }
    }
    public interface ISpecialDataElement
    {
        string GID { get; }
        bool GID_isSet { get; }
        string Content { get; }
        bool Content_isSet { get; }
    }

    public interface IModel
    {
        IModelConfiguration Configuration { get; }
        ICollection<ICluster> GetClusters();
        ICollection<ICANCluster> GetCANClusters();
        ICollection<ISystem> GetSystems();
    }
    public interface IModelConfiguration
    {
        void EnableCheck(ECheck check, ECheckFailureBehavior behavior);
    }
    public interface IModelConsistency
    {
        void CheckConsistency();
    }
    public interface ISystem : IPackageableElement
    {
        EEndianness ContainerIPDUHeaderByteOrder { get; }
        bool ContainerIPDUHeaderByteOrder_isSet { get; }
    }

    public interface ICluster : IPackageableElement
    {
        IList<IChannel> Channels { get; }
        long Speed { get; }
        bool Speed_isSet { get; }
        EBitCountingPolicy BitCountingPolicy { get; }
        bool BitCountingPolicy_isSet { get; }
        bool IsHighLowBitOrder { get; }
        bool IsHighLowBitOrder_isSet { get; }
    }
    public interface ICANCluster : ICluster
    {
        long CanFdBaudrate { get; }
        bool CanFdBaudrate_isSet { get; }
    }
    public interface IChannel : INamedElement
    {
        ICluster Cluster { get; }
        IList<IECUConnector> EcuConnectors { get; }
        IList<IFrameTriggering> FrameTriggerings { get; }
        IList<IIPDUTriggering> IPDUTriggerings { get; }
    }
    public interface IECU : IPackageableElement { }
    public interface ICommunicationController : INamedElement
    {
        IECU ECU { get; }
    }
    public interface IECUConnector : INamedElement
    {
        IECU ECU { get; }
        ICommunicationController CommunicationController { get; }
    }
    public interface IPort : INamedElement
    {
        IECUConnector ECUConnector { get; }
        IList<IFrameTriggering> FrameTriggerings { get; }
    }
    public interface IInPort : IPort
    {
        uint KeyId { get; }
        bool KeyId_isSet { get; }
        bool RxSecurityVerification { get; }
        bool RxSecurityVerification_isSet { get; }
        double TimestampRxAcceptanceWindow { get; }
        bool TimestampRxAcceptanceWindow_isSet { get; }
    }
    public interface IOutPort : IPort { }

    public interface IFrameTriggering : INamedElement
    {
        IFrame Frame { get; }
        IChannel Channel { get; }
        IList<IIPDUTriggering> IPDUTriggerings { get; }
        IList<IInPort> InPorts { get; }
        IList<IOutPort> OutPorts { get; }
        long Identifier { get; }
        bool Identifier_isSet { get; }
    }
    public interface ICANFrameTriggering : IFrameTriggering
    {
        bool ExtendedAddressing { get; }
        bool ExtendedAddressing_isSet { get; }
        ECanFrameTxBehavior CanFrameBehavior { get; }
        bool TxBitRateSwitch { get; }
    }
    public interface IFrame : IPackageableElement
    {
        IList<IFrameTriggering> FrameTriggerings { get; }
        IList<IIPDUInstance> IPDUInstances { get; }
        long PayloadLength { get; set; }
        bool PayloadLength_isSet { get; }
    }
    public interface IIPDUInstance : INamedElement
    {
        IFrame Frame { get; }
        IIPDU IPDU { get; }
        LayoutStruct Layout { get; }
        long UpdateBitPosition { get; }
        bool UpdateBitPosition_isSet { get; }
    }
    public interface IIPDUTriggering : INamedElement
    {
        IIPDU IPDU { get; }
        IList<IFrameTriggering> FrameTriggerings { get; }
        IList<IContainerIPDU> ContainerIPDUs { get; }
        IList<IInPort> InPorts { get; }
        IList<ICyclicControlledTiming> CyclicControlledTimings { get; }
        IList<IEventControlledTiming> EventControlledTimings { get; }
        IList<IGlobalTimeDomain> GlobalTimeDomains { get; }
    }
    public interface ICyclicControlledTiming
    {
        TimeRangeStruct RepeatingTime { get; }
        bool RepeatingTime_isSet { get; }
        TimeRangeStruct StartingTime { get; }
        bool StartingTime_isSet { get; }
    }
    public interface IEventControlledTiming
    {
        TimeRangeStruct MinimumDelay { get; }
        bool MinimumDelay_isSet { get; }
        int NumberOfRepeats { get; }
        bool NumberOfRepeats_isSet { get; }
    }

    public interface IIPDU : IPackageableElement
    {
        long PayloadLength { get; }
        bool PayloadLength_isSet { get; }
        int UnusedBitPattern { get; set; }
        bool UnusedBitPattern_isSet { get; }
        IList<IIPDUInstance> IPDUInstances { get; }
        IList<IIPDUTriggering> IPDUTriggerings { get; }
        long HeaderIdShortHeader { get; }
        bool HeaderIdShortHeader_isSet { get; }
        long HeaderIdLongHeader { get; }
        bool HeaderIdLongHeader_isSet { get; }
        uint Offset { get; }
        bool Offset_isSet { get; }
        long UpdateIndicationBitPosition { get; set; }
        bool UpdateIndicationBitPosition_isSet { get; }
        EContainedIPDUCollectionSemantics CollectionSemantics { get; }
        bool CollectionSemantics_isSet { get; }
        double Timeout { get; }
        bool Timeout_isSet { get; }
        EPduCollectionTrigger Trigger { get; }
        bool Trigger_isSet { get; }
    }
    public interface IStandardIPDU : IIPDU
    {
        IList<ISignalInstance> SignalInstances { get; }
        EPDUType PDUType { get; }
        bool PDUType_isSet { get; }
        IList<IEndToEndProtectionISignalIPDU> EndToEndProtectionISignalIPDUs { get; }
    }
    public interface IMultiplexedIPDU : IIPDU
    {
        IMuxSwitch MuxSwitch { get; }
        IStaticDataSegment StaticDataSegment { get; }
        IDynamicDataSegment DynamicDataSegment { get; }
    }
    public interface IMuxSwitch
    {
        IMultiplexedIPDU MultiplexedIPDU { get; }
        long BitLength { get; }
        bool BitLength_isSet { get; }
        LayoutStruct Layout { get; }
        bool Layout_isSet { get; }
    }
    public interface IDataSegmentPosition
    {
        long BitLength { get; }
        LayoutStruct Layout { get; }
        bool Layout_isSet { get; }
    }
    public interface IStaticDataSegment
    {
        IList<IDataSegmentPosition> DataSegmentPositions { get; }
        IIPDUInstance StaticIPDUInstance { get; }
    }
    public interface IDynamicDataSegment
    {
        IList<IDataSegmentPosition> DataSegmentPositions { get; }
        IList<ISwitchedIPDUInstance> SwitchedIPDUInstances { get; }
    }
    public interface ISwitchedIPDUInstance
    {
        IIPDU IPDU { get; }
        long SwitchCode { get; }
        bool SwitchCode_isSet { get; }
        IDynamicDataSegment DynamicDataSegment { get; }
    }
    public interface IContainerIPDU : IIPDU
    {
        IList<IIPDUTriggering> ContainedPDUTriggerings { get; }
        EContainerIPDUHeaderType HeaderType { get; }
        bool HeaderType_isSet { get; }
        double ContainerTimeout { get; }
        bool ContainerTimeout_isSet { get; }
        EContainerIPDUTrigger ContainerTrigger { get; }
        bool ContainerTrigger_isSet { get; }
        long ThresholdSize { get; }
        bool ThresholdSize_isSet { get; }
        ERxAcceptContainedIPDU RxAcceptContainedIPDU { get; }
        bool RxAcceptContainedIPDU_isSet { get; }
    }
    public interface ISecuredIPDU : IIPDU
    {
        IIPDUTriggering Payload { get; }
        string AuthAlgorithm { get; }
        bool AuthAlgorithm_isSet { get; }
        uint AuthInfoTxLength { get; }
        bool AuthInfoTxLength_isSet { get; }
        uint DataId { get; }
        bool DataId_isSet { get; }
        uint FreshnessValueId { get; }
        bool FreshnessValueId_isSet { get; }
        uint FreshnessValueLength { get; }
        bool FreshnessValueLength_isSet { get; }
        uint FreshnessValueTxLength { get; }
        bool FreshnessValueTxLength_isSet { get; }
        uint FreshnessTimestampTimePeriodFactor { get; }
        bool FreshnessTimestampTimePeriodFactor_isSet { get; }
        uint MessageLinkLength { get; }
        bool MessageLinkLength_isSet { get; }
        uint MessageLinkPosition { get; }
        bool MessageLinkPosition_isSet { get; }
        bool UseAsCryptographicIPdu { get; }
        bool UseAsCryptographicIPdu_isSet { get; }
        bool UseFreshnessTimestamp { get; }
        bool UseFreshnessTimestamp_isSet { get; }
        ESecuredPduHeader UseSecuredPduHeader { get; }
        bool UseSecuredPduHeader_isSet { get; }
    }

    public interface ISignalInstance
    {
        ISignal Signal { get; }
        IStandardIPDU StandardIPDU { get; }
        LayoutStruct Layout { get; }
        bool Layout_isSet { get; }
        long UpdateBitPosition { get; }
        bool UpdateBitPosition_isSet { get; }
        IList<IInPort> InPorts { get; }
    }
    public interface ISignal : IPackageableElement
    {
        bool IsArrayType { get; set; }
        bool IsArrayType_isSet { get; }
        IList<IISignalTriggering> ISignalTriggerings { get; }
        IList<ISignalInstance> SignalInstances { get; }
    }
    public interface IDataTypePolicyEx
    {
        bool DataTypePolicy_isSet { get; }
        EDataTypePolicy DataTypePolicy { get; set; }
    }
    public interface IDataTransformationSupportedEx
    {
        IDataTransformation DataTransformation { get; set; }
        IList<ITransformationISignalProps> TransformationISignalProps { get; }
    }
    public interface IISignalBase
    {
        IList<ICustomAttribute> CustomAttributes { get; }
    }
    public interface IISignal : ISignal, IISignalBase, IDataTypePolicyEx, IDataTransformationSupportedEx
    {
        long BitLength { get; set; }
        bool BitLength_isSet { get; }
        ICoding Coding { get; set; }
        object DefaultValue { get; set; }
        bool DefaultValue_isSet { get; }
        ECUSendingBehaviorStruct[] ECUSendingBehaviors { get; set; }
        bool ECUSendingBehaviors_isSet { get; }
        IList<IISignalGroup> ISignalGroups { get; }
        IList<IOrderedSignal> OrderedSignals { get; }
        uint Priority { get; set; }
        bool Priority_isSet { get; }
        SignalTypeStruct SignalType { get; set; }
        bool SignalType_isSet { get; }
        ISystemSignal SystemSignal { get; set; }
    }
    public interface IISignalGroup : ISignal
    {
        ISystemSignalGroup SystemSignalGroup { get; }
        IList<IISignal> ISignals { get; }
    }
    public interface ISystemSignal : IPackageableElement { }
    public interface ISystemSignalGroup : IPackageableElement { }
    public interface IISignalTriggering : INamedElement { }
    public interface IOrderedSignal { }
    public interface ICustomAttribute { }
    public interface IDataTransformation { }
    public interface ITransformationISignalProps { }

    public interface ICoding : IPackageableElement
    {
        ICodedType CodedType { get; }
        bool CodedType_isSet { get; }
        IList<ICompuMethod> CompuMethods { get; }
        IList<IScaleConstraint> InternalConstraints { get; }
        IList<IScaleConstraint> PhysicalConstraints { get; }
        IUnit Unit { get; }
    }
    public interface ICodedType
    {
        EDataType BaseDataType { get; }
        bool BaseDataType_isSet { get; }
    }
    public interface IUnit : IPackageableElement
    {
        string DisplayName { get; }
        bool DisplayName_isSet { get; }
    }
    public interface ICompuMethod : IPackageableElement
    {
        string Category { get; }
        bool Category_isSet { get; }
        ECompuMethodCategory InterpretedCategory { get; }
        bool IsInterpreted { get; }
        IList<ICompuScale> CompuScales { get; }
        IList<IScaleConstraint> InternalConstraints { get; }
        IList<IScaleConstraint> PhysicalConstraints { get; }
        IUnit Unit { get; }
    }
    public interface ICompuScale
    {
        string ShortLabel { get; }
        bool ShortLabel_isSet { get; }
        double LowerLimit { get; }
        bool LowerLimit_isSet { get; }
        double UpperLimit { get; }
        bool UpperLimit_isSet { get; }
        EIntervalType LowerLimitIntervalType { get; }
        bool LowerLimitIntervalType_isSet { get; }
        EIntervalType UpperLimitIntervalType { get; }
        bool UpperLimitIntervalType_isSet { get; }
        double[] CompuNumerators_V { get; }
        bool CompuNumerators_V_isSet { get; }
        double[] CompuDenominators_V { get; }
        bool CompuDenominators_V_isSet { get; }
        double CompuConst_V { get; }
        bool CompuConst_V_isSet { get; }
        string CompuConst_VT { get; }
        bool CompuConst_VT_isSet { get; }
        ECompuScaleType CompuScaleType { get; }
        bool CompuScaleType_isSet { get; }
    }
    public interface IScaleConstraint
    {
        EScaleConstraintType ConstraintType { get; }
        EScaleConstraintValidityType ValidityType { get; }
        bool ValidityType_isSet { get; }
        double LowerLimit { get; }
        bool LowerLimit_isSet { get; }
        double UpperLimit { get; }
        bool UpperLimit_isSet { get; }
    }

    public interface IEndToEndProtectionISignalIPDU
    {
        long DataOffset { get; }
        bool DataOffset_isSet { get; }
        IISignalGroup ISignalGroup { get; }
        IStandardIPDU ISignalIPdu { get; }
        IEndToEndProtection EndToEndProtection { get; }
    }
    public interface IEndToEndProtection : INamedElement
    {
        IEndToEndDescription EndToEndProfile { get; }
    }
    public interface IEndToEndDescription
    {
        IEndToEndProtection EndToEndProtection { get; }
        string Category { get; }
        bool Category_isSet { get; }
        IList<long> DataIDs { get; }
        long DataIDMode { get; }
        bool DataIDMode_isSet { get; }
        long DataLength { get; }
        bool DataLength_isSet { get; }
        long CRCOffset { get; }
        bool CRCOffset_isSet { get; }
        bool IsCRCOffsetProfileDefault { get; }
        long CounterOffset { get; }
        bool CounterOffset_isSet { get; }
        bool IsCounterOffsetProfileDefault { get; }
        long LengthOffset { get; }
        bool LengthOffset_isSet { get; }
        long MaxDeltaCounterInit { get; }
        bool MaxDeltaCounterInit_isSet { get; }
        long MaxNoNewOrRepeatedData { get; }
        bool MaxNoNewOrRepeatedData_isSet { get; }
        long SyncCounterInit { get; }
        bool SyncCounterInit_isSet { get; }
    }

    public interface IGlobalTimeDomain : INamedElement
    {
        uint DomainId { get; }
        bool DomainId_isSet { get; }
        IGlobalTimeMaster Master { get; }
        IList<IGlobalTimeSlave> Slaves { get; }
        IGlobalTimeDomainProps GlobalTimeDomainProps { get; }
        double SyncLossTimeout { get; }
        bool SyncLossTimeout_isSet { get; }
        double DebounceTime { get; }
        bool DebounceTime_isSet { get; }
    }
    public interface IGlobalTimeDomainProps { }
    public interface ICanGlobalTimeDomainProps : IGlobalTimeDomainProps
    {
        IList<uint> SyncDataIdList { get; }
        bool SyncDataIdList_isSet { get; }
        IList<uint> FupDataIdList { get; }
        bool FupDataIdList_isSet { get; }
    }
    public interface IGlobalTimeMaster
    {
        IECUConnector CommunicationConnector { get; }
    }
    public interface IGlobalTimeCanMaster : IGlobalTimeMaster
    {
        EGlobalTimeCrcSupport CrcSecured { get; }
        bool CrcSecured_isSet { get; }
        double SyncPeriod { get; }
        bool SyncPeriod_isSet { get; }
        double FollowUpOffset { get; }
        bool FollowUpOffset_isSet { get; }
    }
    public interface IGlobalTimeSlave
    {
        IECUConnector CommunicationConnector { get; }
        double FollowUpTimeoutValue { get; }
        bool FollowUpTimeoutValue_isSet { get; }
    }
    public interface IGlobalTimeCanSlave : IGlobalTimeSlave
    {
        EGlobalTimeCrcValidation CrcValidated { get; }
        bool CrcValidated_isSet { get; }
        uint SequenceCounterJumpWidth { get; }
        bool SequenceCounterJumpWidth_isSet { get; }
        uint TimeLeapHealingCounter { get; }
        bool TimeLeapHealingCounter_isSet { get; }
        double TimeLeapFutureThreshold { get; }
        bool TimeLeapFutureThreshold_isSet { get; }
        double TimeLeapPastThreshold { get; }
        bool TimeLeapPastThreshold_isSet { get; }
    }
}
