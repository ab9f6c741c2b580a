/*
 * Builds a fixed table of named Structure prototypes, one per supported StructureTypes key, each
 * made of typed string, int, double and string cell array elements. The constructor fills the
 * table once, and CreateStructure looks up the requested key and returns its prototype's Clone
 * result cast to Structure. Message, signal, node, cluster and attribute layouts come first,
 * followed by E2E protection, SecOC, time synchronisation and ECU slave layouts. Callers obtain
 * every instance through CreateStructure rather than building these layouts themselves.
 */
using System.Collections.Generic;

using SynoBex.MStructure;

namespace SynoBex
{
    class StructureFactory
    {
        /// <summary>
        /// Keyed by StructureTypes and holding only the twelve entries that createPrototypes adds.
        /// </summary>
        Dictionary<StructureTypes, Structure> prototypes;

        public StructureFactory()
        {
            createPrototypes();
        }
        /// <summary>
        /// A key without a prototype throws KeyNotFoundException from the dictionary indexer.
        /// Whether the returned object shares elements with the prototype depends on
        /// Structure.Clone.
        /// </summary>
        public Structure CreateStructure(StructureTypes type)
        {
            return (Structure)prototypes[type].Clone();
        }

        /// <summary>
        /// Each prototype is registered before its elements are added. This works because the
        /// dictionary stores the object reference, so later AddElement calls still reach the stored
        /// prototype. Reusing the single structure variable works only because each block registers
        /// its new object before moving on.
        /// </summary>
        private void createPrototypes()
        {
            prototypes = new Dictionary<StructureTypes, Structure>();

            Structure structure = new Structure("Message");
            prototypes.Add(StructureTypes.Message, structure);
            structure.AddElement(new StringAttribute("comment"));
            structure.AddElement(new IntAttribute("ID"));
            structure.AddElement(new StringAttribute("Name"));
            structure.AddElement(new StringAttribute("SenderName"));
            structure.AddElement(new StringCellArrayAttribute("MsgSendNodes"));
            structure.AddElement(new StringCellArrayAttribute("MsgReceiveNodes"));
            structure.AddElement(new IntAttribute("Size"));
            // The name passed to Structure can differ from the dictionary key: the Signal key gets
            // the name "Signals".
            structure = new Structure("Signals");
            prototypes.Add(StructureTypes.Signal, structure);
            structure.AddElement(new StringAttribute("comment"));
            structure.AddElement(new StringCellArrayAttribute("Receiver"));
            structure.AddElement(new IntAttribute("LayoutType"));
            structure.AddElement(new StringAttribute("Mode"));
            structure.AddElement(new IntAttribute("Length"));
            structure.AddElement(new DoubleAttribute("MinValue"));
            structure.AddElement(new DoubleAttribute("MaxValue"));
            // Offset and Scale are the only signal elements constructed with a second argument, 0
            // and 1 respectively.
            structure.AddElement(new DoubleAttribute("Offset", 0));
            structure.AddElement(new DoubleAttribute("Scale", 1));
            structure.AddElement(new StringAttribute("Unit"));
            structure.AddElement(new StringAttribute("Name"));
            structure.AddElement(new IntAttribute("Sign"));
            structure = new Structure("Node");
            prototypes.Add(StructureTypes.Node, structure);
            structure.AddElement(new StringAttribute("NodeName"));
            // The Clusters layout has a single element, a cell array of strings.
            structure = new Structure("Clusters");
            prototypes.Add(StructureTypes.Clusters, structure);
            structure.AddElement(new StringCellArrayAttribute("ClusterList"));

            structure = new Structure("SignalData");
            prototypes.Add(StructureTypes.SignalData, structure);
            // SignalData links an int message id to string signal and environment names;
            // CountValues is a double, not an int.
            structure.AddElement(new IntAttribute("MesID"));
            structure.AddElement(new StringAttribute("SignalName"));
            structure.AddElement(new StringAttribute("EnvName"));
            structure.AddElement(new DoubleAttribute("CountValues"));

            structure = new Structure("Attributes");
            prototypes.Add(StructureTypes.Attributes, structure);
            // Attributes carries one default slot per value kind, double, int and string,
            // alongside the identifying names.
            structure.AddElement(new DoubleAttribute("DefaultValDouble"));
            structure.AddElement(new IntAttribute("DefaultValInt"));
            structure.AddElement(new StringAttribute("DefaultValString"));
            structure.AddElement(new IntAttribute("MsgId"));
            structure.AddElement(new StringAttribute("Name"));
            structure.AddElement(new StringAttribute("NodeName"));
            structure.AddElement(new StringAttribute("SignalName"));
            structure.AddElement(new StringAttribute("Type"));
            structure.AddElement(new StringAttribute("VarType"));

            structure = new Structure("AttrDefault");
            prototypes.Add(StructureTypes.AttrDefault, structure);
            // AttrDefault repeats the three-kind default pattern with different element names from
            // Attributes.
            structure.AddElement(new DoubleAttribute("DefaultDoubleValue"));
            structure.AddElement(new IntAttribute("DefaultIntValue"));
            structure.AddElement(new StringAttribute("DefaultCharValue"));
            structure.AddElement(new StringAttribute("Name"));
            structure.AddElement(new StringAttribute("VarType"));

            structure = new Structure("AttrDefine");
            prototypes.Add(StructureTypes.AttrDefine, structure);
            // AttrDefine stores its limits as doubles and its enumeration entries as a string cell
            // array.
            structure.AddElement(new DoubleAttribute("AttrMax"));
            structure.AddElement(new DoubleAttribute("AttrMin"));
            structure.AddElement(new StringAttribute("AttrName"));
            structure.AddElement(new StringAttribute("AttrType"));
            structure.AddElement(new StringCellArrayAttribute("EnumList"));
            structure.AddElement(new StringAttribute("Type"));

            // From here on the name comes from the key's ToString, so the name and key of these
            // four layouts match, for example E2EProtection.
            structure = new Structure(StructureTypes.E2EProtection.ToString());
            prototypes.Add(StructureTypes.E2EProtection, structure);
            // String elements in the later layouts are constructed with an explicit empty-string
            // second argument, unlike the earlier string elements.
            structure.AddElement(new StringAttribute("Name", string.Empty));
            structure.AddElement(new StringAttribute("ProfileName", string.Empty));
            structure.AddElement(new IntAttribute("DataOffset"));
            structure.AddElement(new IntAttribute("CounterPosition"));
            // The profile-default indicators are stored as int elements next to the positions they
            // accompany.
            structure.AddElement(new IntAttribute("IsCounterPositionProfileDefault"));
            structure.AddElement(new IntAttribute("CRCPosition"));
            structure.AddElement(new IntAttribute("IsCRCPositionProfileDefault"));
            structure.AddElement(new IntAttribute("DataIDMode"));
            structure.AddElement(new StringCellArrayAttribute("DataIDs"));
            structure.AddElement(new IntAttribute("DataLength"));
            structure.AddElement(new IntAttribute("MaxDeltaCounterInit"));
            structure.AddElement(new IntAttribute("MaxNoNewOrRepeatedData"));
            structure.AddElement(new IntAttribute("SyncCounterInit"));
            structure.AddElement(new IntAttribute("LengthPosition"));

            structure = new Structure(StructureTypes.SecOCData.ToString());
            prototypes.Add(StructureTypes.SecOCData, structure);
            // Most SecOC values are followed by an int element carrying the _isSet suffix.
            // DataPosition and DataLength are the only values without such a companion.
            structure.AddElement(new StringAttribute("AuthAlgorithm", string.Empty));
            structure.AddElement(new IntAttribute("AuthAlgorithm_isSet")); // Flag for missing value
            structure.AddElement(new IntAttribute("AuthInfoTxLength"));
            structure.AddElement(new IntAttribute("AuthInfoTxLength_isSet")); // Flag for missing value
            structure.AddElement(new IntAttribute("DataID"));
            structure.AddElement(new IntAttribute("DataID_isSet")); // Flag for missing value
            structure.AddElement(new IntAttribute("FreshnessTimestampTimePeriodFactor"));
            structure.AddElement(new IntAttribute("FreshnessTimestampTimePeriodFactor_isSet")); // Flag for missing value
            structure.AddElement(new IntAttribute("UseFreshnessTimestamp"));
            structure.AddElement(new IntAttribute("UseFreshnessTimestamp_isSet")); // Flag for missing value
            structure.AddElement(new IntAttribute("FreshnessValueID"));
            structure.AddElement(new IntAttribute("FreshnessValueID_isSet")); // Flag for missing value
            structure.AddElement(new IntAttribute("FreshnessValueLength"));
            structure.AddElement(new IntAttribute("FreshnessValueLength_isSet")); // Flag for missing value
            structure.AddElement(new IntAttribute("FreshnessValueTxLength"));
            structure.AddElement(new IntAttribute("FreshnessValueTxLength_isSet")); // Flag for missing value
            structure.AddElement(new IntAttribute("DataPosition"));
            structure.AddElement(new IntAttribute("DataLength"));
            structure.AddElement(new IntAttribute("KeyID"));
            structure.AddElement(new IntAttribute("KeyID_isSet")); // Flag for missing value
            structure.AddElement(new IntAttribute("RxSecurityVerification"));
            structure.AddElement(new IntAttribute("RxSecurityVerification_isSet")); // Flag for missing value
            // TimestampRxAcceptanceWindow is the only double in this layout, while its companion
            // flag is still an int.
            structure.AddElement(new DoubleAttribute("TimestampRxAcceptanceWindow"));
            structure.AddElement(new IntAttribute("TimestampRxAcceptanceWindow_isSet")); // Flag for missing value

            structure = new Structure(StructureTypes.GTSData.ToString());
            prototypes.Add(StructureTypes.GTSData, structure);
            // SyncDataIDList and FupDataIDList are string cell arrays; the remaining elements are
            // scalar ints, doubles or a string.
            structure.AddElement(new IntAttribute("DomainID"));
            structure.AddElement(new StringAttribute("MasterName", string.Empty));
            structure.AddElement(new IntAttribute("TxCrcSecured"));
            structure.AddElement(new DoubleAttribute("SyncTxPeriod"));
            structure.AddElement(new DoubleAttribute("DebounceTime"));
            structure.AddElement(new StringCellArrayAttribute("SyncDataIDList"));
            structure.AddElement(new StringCellArrayAttribute("FupDataIDList"));
            structure.AddElement(new DoubleAttribute("SyncLossTimeout"));
            structure.AddElement(new DoubleAttribute("FupTimeout"));

            structure = new Structure(StructureTypes.ECUSlave.ToString());
            prototypes.Add(StructureTypes.ECUSlave, structure);
            structure.AddElement(new StringAttribute("Name", string.Empty));
            // ECUSlave stores its counters and flags as ints and its two time-leap thresholds as
            // doubles.
            structure.AddElement(new IntAttribute("RxCrcValidated"));
            structure.AddElement(new IntAttribute("SequenceCounterJumpWidth"));
            structure.AddElement(new IntAttribute("ClearTimeleapCount"));
            structure.AddElement(new DoubleAttribute("TimeLeapFutureThreshold"));
            structure.AddElement(new DoubleAttribute("TimeLeapPastThreshold"));

        }
    }
}
