/*
 * Turns signals and static container PDUs from a bus description into attribute and message
 * structures for the generated data. Deviations are reported to the channel's meta info as
 * warnings or errors, and processing carries on. For one signal, CreateSignalAttributes produces a
 * start-value attribute plus one error-value attribute per defined scale constraint, and
 * CreateSignalDataStruct reduces text-table compu methods to a value-name table.
 * ProcessStaticContainerIpdu builds one message structure per contained PDU and hands its signals
 * to the standard, multiplexed or secured handler. It also checks each contained PDU's bits
 * against a bit map shared across that container. Definitions of the attributes used are collected
 * in createdAttributes.
 */
using dSPACE.Common.BusData.Model.Interfaces;
using SynoBex.MStructure;
using System;
using System.Collections.Generic;
using System.Linq;
using SynoBex.Properties;


namespace SynoBex
{
    internal partial class MMDataGenerator
    {
        /// <summary>
        /// Builds the attribute structures for one signal and returns them in creation order: first
        /// the start value, then the error values from the coding's internal constraints, physical
        /// constraints and each compu method's constraints. A null signal yields an empty list.
        /// Each structure added also records its attribute definition in createdAttributes and
        /// advances the status bar once.
        /// </summary>
        private IList<IMStructElement> CreateSignalAttributes(SignalDataStruct signalData, ChannelMetaInfo channelMetaInfo)
        {
            // Stays empty when the signal is null, and also when it has neither a default value
            // nor any defined constraint.
            IList<IMStructElement> list = new List<IMStructElement>();
            // Holds the numeric start value written to DefaultValDouble; every branch below
            // assigns it, with 0 as the fallback for text that cannot be parsed.
            double getValue;

            Structure signalAttributes;

            if (signalData.signal != null)
            {
                // The start-value attribute is produced only when a default value is present;
                // otherwise the else branch only logs a warning.
                if (signalData.signal.DefaultValue_isSet)
                {
                    string signalStartValue = signalData.signal.DefaultValue.ToString();

                    // The attributes structure is created before the value is parsed, so a
                    // start-value attribute is emitted even when parsing falls back to 0.
                    signalAttributes = factory.CreateStructure(StructureTypes.Attributes);

                    if (signalStartValue != null)
                    {
                        // Boolean defaults are mapped to numbers by a case-insensitive prefix
                        // test, so "True" becomes 1 and "FALSE" becomes 0 without going through
                        // Convert.
                        if (signalStartValue.ToLower().StartsWith("true"))
                        {
                            getValue = 1;
                        }
                        else if (signalStartValue.ToLower().StartsWith("false"))
                        {
                            getValue = 0;
                        }
                        else
                        {
                            try
                            {
                                getValue = Convert.ToDouble(signalStartValue);
                            }
                            catch (Exception)
                            {
                                // Unparsable text falls back to 0 and is reported as a warning,
                                // which is raised only when the signal has a short name set.
                                getValue = 0;

                                if (signalData.signal.ShortName_isSet)
                                {
                                    channelMetaInfo.AddSignalError(signalData.messageId, signalData.signalName,
                                                                   String.Format(ErrorMessages.
                                                                        SignalStartValueDefaultSet,
                                                                                    signalData.signalName, getValue),
                                                                   ErrorSeverity.Warning);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached only if ToString returned null; this is handled like a parse
                        // failure, with value 0 and the same conditional warning.
                        getValue = 0;
                        if (signalData.signal.ShortName_isSet)
                        {
                            channelMetaInfo.AddSignalError(signalData.messageId, signalData.signalName,
                                                           String.Format(
                                                                ErrorMessages.SignalStartValueDefaultSet,
                                                                            signalData.signalName, getValue),
                                                           ErrorSeverity.Warning);
                        }
                    }
                    string attributeName = Attributes.GenSigStartValue.ToString();
                    // Registers the attribute name with the channel meta info before the structure
                    // is filled, keeping the meta info's attribute bookkeeping in step with what
                    // is emitted.
                    channelMetaInfo.AttributeAdded(attributeName);
                    // The value is always stored as a double, and the VarType below declares FLOAT
                    // to match, even for boolean or integer defaults.
                    signalAttributes.AddElement(new DoubleAttribute("DefaultValDouble", getValue));
                    signalAttributes.AddElement(new IntAttribute("MsgId", signalData.messageId));
                    signalAttributes.AddElement(new StringAttribute("Name", attributeName));
                    signalAttributes.AddElement(new IntAttribute("Type", (long)StructureTypes.Signal));
                    signalAttributes.AddElement(new IntAttribute("VarType", (long)DataTypes.FLOAT));
                    signalAttributes.AddElement(new StringAttribute("SignalName", signalData.signalName));


                    // One definition entry is appended per emitted start-value structure, so
                    // createdAttributes can contain the same attribute several times across
                    // signals.
                    createdAttributes.Add(new DefinedAttributeStruct(Attributes.GenSigStartValue));
                    list.Add(signalAttributes);
                    AdvanceStatusBar(signalAttributes);
                }
                else
                {
                    // With no default value, only a warning is logged, naming the signal by its
                    // ShortName and reporting 0 as the assumed start value; no start-value
                    // structure is produced.
                    channelMetaInfo.AddSignalError(signalData.messageId, signalData.signal.ShortName,
                                                   String.Format(
                                                        ErrorMessages.SignalStartValueDefaultSet,
                                                                    signalData.signal.ShortName, 0),
                                                   ErrorSeverity.Warning);
                }

                //Signal Constraint error values
                if (signalData.signal.Coding != null)
                {
                    //signal internal constraints
                    foreach (IScaleConstraint rule in signalData.signal.Coding.InternalConstraints)
                    {
                        // Only constraints whose validity is SCALE_CONSTR_DEFINED become
                        // error-value attributes; constraints with any other validity type are
                        // skipped silently.
                        if (rule.ValidityType == EScaleConstraintValidityType.SCALE_CONSTR_DEFINED)
                        {
                            // The last argument marks the constraint as internal (false) or
                            // physical (true); the four loops in this block differ only in their
                            // source collection and this flag.
                            Structure signalErrorValue = CreateSignalErrorValueAttribute(rule, signalData,
                                                                                         channelMetaInfo, false);
                            createdAttributes.Add(new DefinedAttributeStruct(Attributes.GenSigErrorValue));
                            list.Add(signalErrorValue);
                            AdvanceStatusBar(signalErrorValue);
                        }
                    }

                    //signal physical constraints
                    foreach (IScaleConstraint rule in signalData.signal.Coding.PhysicalConstraints)
                    {
                        // Physical constraints use the same filter as the internal ones above, but
                        // are passed with the physical flag set to true.
                        if (rule.ValidityType == EScaleConstraintValidityType.SCALE_CONSTR_DEFINED)
                        {
                            Structure signalErrorValue = CreateSignalErrorValueAttribute(rule, signalData,
                                                                                         channelMetaInfo, true);
                            createdAttributes.Add(new DefinedAttributeStruct(Attributes.GenSigErrorValue));
                            list.Add(signalErrorValue);
                            AdvanceStatusBar(signalErrorValue);
                        }
                    }

                    //compu method constraints
                    foreach (ICompuMethod method in signalData.signal.Coding.CompuMethods)
                    {
                        // Each compu method contributes its own internal and physical constraints
                        // in addition to the coding-level ones, so one signal can yield many
                        // error-value structures.
                        foreach (IScaleConstraint constr in method.InternalConstraints)
                        {
                            if (constr.ValidityType == EScaleConstraintValidityType.SCALE_CONSTR_DEFINED)
                            {
                                Structure signalErrorValue = CreateSignalErrorValueAttribute(constr, signalData,
                                                                                             channelMetaInfo, false);
                                createdAttributes.Add(new DefinedAttributeStruct(Attributes.GenSigErrorValue));
                                list.Add(signalErrorValue);
                                AdvanceStatusBar(signalErrorValue);
                            }
                        }

                        foreach (IScaleConstraint constr in method.PhysicalConstraints)
                        {
                            if (constr.ValidityType == EScaleConstraintValidityType.SCALE_CONSTR_DEFINED)
                            {
                                Structure signalErrorValue = CreateSignalErrorValueAttribute(constr, signalData,
                                                                                             channelMetaInfo, true);
                                createdAttributes.Add(new DefinedAttributeStruct(Attributes.GenSigErrorValue));
                                list.Add(signalErrorValue);
                                AdvanceStatusBar(signalErrorValue);
                            }
                        }
                    }
                }
            }
            // Callers receive start value and error values together in a single list; nothing here
            // de-duplicates constraints that appear at both coding and compu-method level.
            return list;
        }

        /// <summary>
        /// Returns the value-name table structure for a signal, or null when the signal, its coding
        /// or its compu methods are missing or empty, or when no text-table entry could be
        /// extracted.
        /// </summary>
        private IMStructElement CreateSignalDataStruct(SignalDataStruct signalDataStruct, ChannelMetaInfo channelMetaInfo)
        {
            IMStructElement retValue = null;
            // The null and count checks are evaluated left to right and short-circuit, so each
            // property is read only after its owner has been verified non-null.
            if (signalDataStruct.signal != null && signalDataStruct.signal.Coding != null && signalDataStruct.signal.Coding.CompuMethods != null && signalDataStruct.signal.Coding.CompuMethods.Count > 0)
            {
                retValue = ProcessTextTableCompuMethod(signalDataStruct.signal.Coding.CompuMethods, signalDataStruct, channelMetaInfo);
            }
            return retValue;
        }

        /// <summary>
        /// Collects value-to-name pairs from all compu methods whose category includes a text table
        /// and emits them as a SignalData structure. Each pair is keyed by the scale's lower limit.
        /// Returns null when no pair was collected.
        /// </summary>
        private IMStructElement ProcessTextTableCompuMethod(IList<ICompuMethod> compuMethods, SignalDataStruct signalDataStruct, ChannelMetaInfo channelMetaInfo)
        {
            Structure retValue = null;

            // Keys are lower limits; a repeated key keeps the first name and logs a warning for
            // the later duplicate.
            IDictionary<double, string> valueNamePairs = new Dictionary<double, string>();

            foreach (ICompuMethod method in compuMethods)
            {
                // Only the four categories that include a text table are considered; pure linear
                // or rational methods contribute nothing.
                if (method.InterpretedCategory == ECompuMethodCategory.TEXTTABLE ||
                    method.InterpretedCategory == ECompuMethodCategory.SCALE_LINEAR_AND_TEXTTABLE ||
                    method.InterpretedCategory == ECompuMethodCategory.BITFIELD_TEXTTABLE ||
                    method.InterpretedCategory == ECompuMethodCategory.SCALE_RATIONAL_AND_TEXTTABLE)
                {
                    if (method.CompuScales != null && method.CompuScales.Count > 0)
                    {
                        // A new structure is created for each qualifying method with scales, so
                        // with several such methods the last one's structure is returned, while
                        // the pairs from all of them have been accumulated.
                        retValue = new Structure("SignalData");
                        retValue.AddElement(new IntAttribute("MesID", signalDataStruct.messageId));
                        retValue.AddElement(new StringAttribute("SignalName", signalDataStruct.signal.ShortName));
                        double lLimit, uLimit;
                        foreach (ICompuScale scale in method.CompuScales)
                        {
                            // Scales without a text or numeric constant carry no name and are
                            // ignored.
                            if (scale.CompuConst_VT_isSet || scale.CompuConst_V_isSet)
                            {
                                lLimit = 0.0;
                                uLimit = 0.0;
                                string sLabel = string.Empty;
                                // sLabel is used only to identify the scale in warning text: the
                                // short label if present, otherwise the text constant in double
                                // quotes, otherwise empty.
                                if (!scale.ShortLabel_isSet)
                                {
                                    if (!scale.CompuConst_VT_isSet)
                                    {
                                        sLabel = string.Empty;
                                    }
                                    else
                                    {
                                        sLabel = "\"" + scale.CompuConst_VT + "\"";
                                    }
                                }
                                else
                                {
                                    sLabel = scale.ShortLabel;
                                }
                                if (scale.LowerLimitIntervalType_isSet)
                                {
                                    // Only infinite and closed lower bounds are accepted without
                                    // comment; any other interval type yields a warning, but the
                                    // limit is still used.
                                    if (scale.LowerLimitIntervalType == EIntervalType.INTERVAL_TYPE_INFINITE ||
                                        scale.LowerLimitIntervalType == EIntervalType.INTERVAL_TYPE_CLOSED)
                                    {
                                        //OK!
                                    }
                                    else
                                    {
                                        channelMetaInfo.AddSignalError((uint)signalDataStruct.messageId,
                                            signalDataStruct.signalName,
                                            string.Format(ErrorMessages.
                                                CompuScaleNotSupportedLowerLimitIntervalType,
                                                signalDataStruct.signalName,
                                                scale.LowerLimitIntervalType,
                                                sLabel,
                                                signalDataStruct.signalName),
                                            ErrorSeverity.Warning);
                                    }
                                }
                                else
                                {
                                    channelMetaInfo.AddSignalError((uint)signalDataStruct.messageId,
                                        signalDataStruct.signalName, string.
                                            Format(ErrorMessages.
                                                     CompuscaleMissingLowerLimitIntervalType,
                                                     sLabel, signalDataStruct.signalName),
                                        ErrorSeverity.Warning);
                                }
                                // A missing lower limit leaves lLimit at 0 for now; the adjustment
                                // further down may replace it with the upper limit.
                                if (scale.LowerLimit_isSet)
                                {
                                    lLimit = scale.LowerLimit;
                                }
                                else
                                {
                                    channelMetaInfo.AddSignalError((uint)signalDataStruct.messageId,
                                        signalDataStruct.signal.ShortName,
                                        string.Format(ErrorMessages.CompuScaleMissingLowerLimit, sLabel,
                                            signalDataStruct.signal.ShortName),
                                        ErrorSeverity.Warning);
                                }
                                if (scale.UpperLimitIntervalType_isSet)
                                {
                                    if (scale.UpperLimitIntervalType == EIntervalType.INTERVAL_TYPE_INFINITE ||
                                        scale.UpperLimitIntervalType == EIntervalType.INTERVAL_TYPE_CLOSED)
                                    {
                                        //OK!
                                    }
                                    else
                                    {
                                        channelMetaInfo.AddSignalError((uint)signalDataStruct.messageId,
                                            signalDataStruct.signal.ShortName, string.Format
                                            (ErrorMessages.CompuScaleNotSupportedUpperLimitIntervalType,
                                                signalDataStruct.signal.ShortName,
                                                scale.UpperLimitIntervalType, sLabel,
                                                signalDataStruct.signal.ShortName),
                                            ErrorSeverity.Warning);
                                    }
                                }
                                else
                                {
                                    channelMetaInfo.AddSignalError((uint)signalDataStruct.messageId,
                                        signalDataStruct.signal.ShortName, string.Format
                                        (ErrorMessages.CompuscaleMissingUpperLimitIntervalType, sLabel,
                                            signalDataStruct.signal.ShortName),
                                        ErrorSeverity.Warning);
                                }
                                if (scale.UpperLimit_isSet)
                                {
                                    uLimit = scale.UpperLimit;
                                }
                                else
                                {
                                    // A missing upper limit is taken to equal the lower limit. For
                                    // example, lower 2 with no upper gives the range 2..2.
                                    uLimit = lLimit;
                                    channelMetaInfo.AddSignalError((uint)signalDataStruct.messageId,
                                        signalDataStruct.signal.ShortName,
                                        string.Format(ErrorMessages.CompuScaleMissingUpperLimit,sLabel,signalDataStruct.signal.ShortName),ErrorSeverity.Warning);
                                }
                                // Mirrors the case above. For example, no lower and upper 3 gives
                                // lLimit 3, so the pair is keyed by 3 rather than by the default
                                // 0.
                                if (scale.LowerLimit_isSet == false && scale.UpperLimit_isSet == true)
                                {
                                    lLimit = uLimit;
                                }
                                // Text-table entries are expected to cover a single value. A range
                                // such as 0..5 still produces one pair keyed by 0, together with
                                // this warning.
                                if (uLimit != lLimit)
                                {
                                    channelMetaInfo.AddSignalError((uint)signalDataStruct.messageId,
                                        signalDataStruct.signal.ShortName, String.Format(
                                            ErrorMessages.CompuScaleUpperAndLowerLimitsAreDifferent,
                                            sLabel, signalDataStruct.signal.ShortName),
                                        ErrorSeverity.Warning);
                                }
                                // The stored name prefers the short label, then the unquoted text
                                // constant, then the numeric constant formatted with the current
                                // culture.
                                string valueName = string.Empty;
                                if (scale.ShortLabel_isSet)
                                {
                                    valueName = scale.ShortLabel;
                                }
                                else if (scale.CompuConst_VT_isSet)
                                {
                                    valueName = scale.CompuConst_VT;
                                }
                                else if (scale.CompuConst_V_isSet)
                                {
                                    double value = scale.CompuConst_V;
                                    valueName = value.ToString();
                                }

                                // Entries without a name are dropped; the check compares against
                                // the empty string, not null.
                                if (valueName != string.Empty)
                                {
                                    // A scale with neither limit set is not entered, so it cannot
                                    // collide with a genuine entry at value 0.
                                    if (scale.LowerLimit_isSet || scale.UpperLimit_isSet)
                                    {
                                        if (!valueNamePairs.ContainsKey(lLimit))
                                        {
                                            valueNamePairs.Add(lLimit, valueName);
                                        }
                                        else
                                        {
                                            string error = string.Format(ErrorMessages.
                                                Signal_Texttable_Element_not_unique, lLimit, valueName);
                                            channelMetaInfo.AddSignalError((uint)signalDataStruct.messageId,
                                                signalDataStruct.signal.ShortName, error,
                                                ErrorSeverity.Warning);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Each pair becomes a nested ValueNamePairs list element holding Name and Value,
            // attached to the structure of the last qualifying method.
            foreach (double key in valueNamePairs.Keys)
            {
                Structure valueNamePair = new Structure("ValueNamePairs");
                valueNamePair.AddListElement(new StringAttribute("Name", valueNamePairs[key]));
                valueNamePair.AddListElement(new DoubleAttribute("Value", key));
                retValue.AddListElement(valueNamePair);
            }
            // The count attribute and the meta-info tally are written only when pairs exist;
            // otherwise the partly built structure is discarded by returning null.
            if (valueNamePairs.Count > 0)
            {
                retValue.AddElement(new IntAttribute("CountValues", valueNamePairs.Count));
                channelMetaInfo.SignalDataAdded(valueNamePairs.Count);
            }
            else
            {
                return null;
            }
            return retValue;
        }

        /// <summary>
        /// Expands a static container PDU into one message structure per contained PDU, attaches
        /// their signals, and validates their placement inside the container. Only the contained
        /// messages are returned; the container's own attributes are created and attached through
        /// channelMetaInfo. Contained PDUs that are null or are themselves containers are skipped.
        /// </summary>
        private List<Structure> ProcessStaticContainerIpdu(IFrame messageElement, string messageName, IContainerIPDU containerIpdu, Structure message, long messageIdentifier, IFrameTriggering usedFrameTriggering, ChannelMetaInfo channelMetaInfo, List<string> signalsInFrame, bool brsActive, IIPDUInstance ipduInstance)
        {
            List<Structure> list = new List<Structure>();
            // Bit-occupancy map with one slot per container bit, indices 0 to 511. It is shared by
            // all contained PDUs of this container, so overlaps between different PDUs and update
            // bits are detected.
            BitLayoutStruct[] sortList = new BitLayoutStruct[512];
            if (containerIpdu.UnusedBitPattern_isSet)
            {
                // Out-of-range patterns are corrected in place on the model object, so later
                // readers of containerIpdu see the corrected value. For example, 300 & 255 = 44.
                if (containerIpdu.UnusedBitPattern > 255)
                {
                    containerIpdu.UnusedBitPattern = containerIpdu.UnusedBitPattern & 255;
                    channelMetaInfo.AddFrameError(messageIdentifier,
                        string.Format(ErrorMessages.ContainerUnusedBitPatternGEMax, containerIpdu.UnusedBitPattern), ErrorSeverity.Warning);
                }
                else if (containerIpdu.UnusedBitPattern < 0)
                {
                    // Negative patterns are normalised to -1, and a warning is logged with no
                    // value in the message.
                    containerIpdu.UnusedBitPattern = -1;
                    channelMetaInfo.AddFrameError(messageIdentifier,
                        string.Format(ErrorMessages.ContainerUnusedBitPatternLEMin), ErrorSeverity.Warning);
                }
            }

            // The container's attributes are created before they are attached; the same
            // create-then-attach order is used for each contained PDU at the end of the loop.
            CreateContainerIpduAttributes(containerIpdu, messageIdentifier, channelMetaInfo);
            AttachStaticContainerIpduAttributes(containerIpdu, messageIdentifier,
                                                channelMetaInfo);

            // Iterate over all content in NPdus
            foreach (IIPDUTriggering item in containerIpdu.ContainedPDUTriggerings)
            {
                if (item.IPDU == null)
                {
                    continue;
                }

                // Name and data struct are looked up from the same triggering, container, frame
                // triggering and instance, so the display name below belongs to the same contained
                // PDU as contName.
                string contName = _mmData.GetContainedMessageName(item, containerIpdu, usedFrameTriggering, ipduInstance);
                ContainedDataStruct dataStruct = _mmData.GetContainedMessageStruct(item, containerIpdu, usedFrameTriggering, ipduInstance);

                // Containers nested in containers are not expanded; they are reported and produce
                // no message.
                if (item.IPDU is IContainerIPDU)
                {
                    channelMetaInfo.AddFrameError(messageIdentifier,
                        string.Format(ErrorMessages.ContainerIpdu_ReferencesContainerIpdu, messageName, contName), ErrorSeverity.Warning);
                    continue;
                }

                long contMessageIdentifier = 0;
                contMessageIdentifier = _mmData.GetContainedMessageIdentifier(item, usedFrameTriggering, ipduInstance);

                Structure contMessage = factory.CreateStructure(StructureTypes.Message);

                // The contained PDU's identifier is passed for both identifier arguments.
                channelMetaInfo.FrameAdded(contName, contMessageIdentifier, contMessageIdentifier);

                // PayloadLength is in bits here and the division truncates, so for example a
                // 20-bit PDU gets Size 2.
                long contLength = item.IPDU.PayloadLength / 8;

                // Senders and receivers are taken from the enclosing frame, so every contained PDU
                // of the container gets the same node lists. The triggering must be a CAN frame
                // triggering, or the cast throws InvalidCastException.
                IList<IECU> sendingEcus = GetSendingECUS(messageElement, (ICANFrameTriggering)usedFrameTriggering);
                StringCellArrayAttribute msgSendNodes = new StringCellArrayAttribute("MsgSendNodes");
                if (sendingEcus != null && sendingEcus.Count > 0)
                {
                    foreach (IECU ecu in sendingEcus)
                    {
                        // Only named ECUs are listed, and each name appears at most once even when
                        // several ECUs share it.
                        if (ecu.ShortName_isSet && !msgSendNodes.ContainsValue(ecu.ShortName))
                        {
                            msgSendNodes.AddValue(ecu.ShortName);
                        }
                    }
                }
                else
                {
                    // With no sending ECU, the list gets a single empty entry rather than staying
                    // empty.
                    msgSendNodes.AddValue(string.Empty);
                }

                IList<IECU> recipients = GetReceivingECUS(messageElement, (ICANFrameTriggering)usedFrameTriggering);
                StringCellArrayAttribute msgReceiveNodes = new StringCellArrayAttribute("MsgReceiveNodes");
                if (recipients != null && recipients.Count > 0)
                {
                    foreach (IECU ecu in recipients)
                    {
                        if (ecu.ShortName_isSet && !msgReceiveNodes.ContainsValue(ecu.ShortName))
                        {
                            msgReceiveNodes.AddValue(ecu.ShortName);
                        }
                    }
                }
                else
                {
                    channelMetaInfo.AddFrameError(contMessageIdentifier, string.Format(ErrorMessages.ReceivingEcusOfMessageMissing, contName), ErrorSeverity.Warning);
                }
                contMessage.AddElement(new IntAttribute("ID", contMessageIdentifier));
                contMessage.AddElement(new StringAttribute("Name", contName));
                contMessage.AddElement(new StringAttribute("DisplayName", dataStruct.m_cntD_DisplayName));
                // Set when the display name was shortened from the original name; a warning
                // records both names together with the length limit.
                if (dataStruct.m_cntD_isNameChanged)
                {
                    channelMetaInfo.AddFrameError(contMessageIdentifier, string.Format(ErrorMessages.PreventMessageNamesLongerThan, MAX_NAME_LENGTH.ToString(), dataStruct.m_cntD_DisplayName, contName), ErrorSeverity.Warning);
                }

                contMessage.AddElement(new IntAttribute("Size", contLength));
                contMessage.AddElement(msgSendNodes);
                // Only the first sending ECU becomes SenderName; further senders appear only in
                // MsgSendNodes.
                if (sendingEcus.Count > 0)
                {
                    contMessage.AddElement(new StringAttribute("SenderName", sendingEcus[0].ShortName));    
                }
                else
                {
                    channelMetaInfo.AddFrameError(contMessageIdentifier, string.Format(ErrorMessages.SendingEcusMissing, contName), ErrorSeverity.Warning);
                }
                contMessage.AddElement(msgReceiveNodes);
                contMessage.AddElement(new StringAttribute("comment", "ContainedIPdu"));

                // The message is added to the result before its signals are processed, so it stays
                // in the list even when multiplexed processing fails below.
                list.Add(contMessage);

                if (item.IPDU is IStandardIPDU)
                {
                    IStandardIPDU pdu = (IStandardIPDU)item.IPDU;
                    AddStandardSignals(messageElement, contName, pdu, contMessage, contMessageIdentifier, usedFrameTriggering, channelMetaInfo, signalsInFrame);
                    AddE2EProtectionDataForStandardIPDU(contMessage, contName, contMessageIdentifier, pdu, null, channelMetaInfo);
                }
                else if (item.IPDU is IMultiplexedIPDU)
                {
                    IMultiplexedIPDU mult = (IMultiplexedIPDU)item.IPDU;
                    // On failure the remaining checks and attribute creation for this contained
                    // PDU are skipped by the continue, but its message structure has already been
                    // returned.
                    if (!ProcessMultiplexedIPDU(mult, ipduInstance, messageElement, contName,
                                                contMessage, contMessageIdentifier, usedFrameTriggering,
                                                channelMetaInfo, signalsInFrame, msgReceiveNodes))
                    {
                        channelMetaInfo.AddFrameError(contMessageIdentifier,
                            string.Format(ErrorMessages.Multiplexed_IPDU_Incomplete, mult.ShortName), ErrorSeverity.Error);
                        continue;
                    }
                }
                else if (item.IPDU is ISecuredIPDU)
                {
                    ISecuredIPDU securedIpdu = (ISecuredIPDU)item.IPDU;
                    bool success = true;
                    List<IMStructElement> e2EElemInSecPayload = null;
                    // Only the standard secured-PDU header is supported; for any other header type
                    // an error is logged and no signals are added.
                    if (securedIpdu.UseSecuredPduHeader == ESecuredPduHeader.SECURED_PDU_STANDARD_HEADER)
                    {
                        // The cryptographic path is taken only when the flag is both set and true;
                        // otherwise the PDU is handled as an ordinary secured PDU with the
                        // bit-rate-switch setting.
                        if (securedIpdu.UseAsCryptographicIPdu_isSet && securedIpdu.UseAsCryptographicIPdu)
                        {
                            ProcessCryptographicIpdu(messageElement, ref contName, securedIpdu, contMessage,
                                                     contMessageIdentifier, messageName, messageIdentifier,
                                                     usedFrameTriggering, channelMetaInfo, signalsInFrame,
                                                     ipduInstance, msgReceiveNodes, e2EElemInSecPayload, false,
                                                     success, containerIpdu);
                        }
                        else
                        {
                            ProcessSecuredIpdu(messageElement, ref contName, securedIpdu, contMessage,
                                               contMessageIdentifier, usedFrameTriggering, channelMetaInfo,
                                               signalsInFrame, ipduInstance, msgReceiveNodes, e2EElemInSecPayload,
                                               brsActive, success);
                        }
                    }
                    else
                    {
                        channelMetaInfo.AddFrameError(contMessageIdentifier,
                            string.Format(ErrorMessages.UnsupportedUseSecuredPduHeader, securedIpdu.ShortName, securedIpdu.UseSecuredPduHeader),
                            ErrorSeverity.Error);
                    }
                }


                if (!item.IPDU.UpdateIndicationBitPosition_isSet)
                {
                    channelMetaInfo.AddFrameError(contMessageIdentifier,
                        string.Format(ErrorMessages.ContainedBitPostionNotSet, contName), ErrorSeverity.Warning);
                }
                //mehrfach gleiche Bits im CAN-Bus
                try
                {
                    // Offset is in bytes and PayloadLength in bits, so the PDU occupies bits
                    // Offset*8 up to but not including Offset*8 + PayloadLength. For example,
                    // offset 2 and length 16 cover bits 16 to 31.
                    uint offsetContainedBits = item.IPDU.Offset * 8;
                    uint loopEnd = (uint)item.IPDU.PayloadLength;
                    uint bitOverlap = 0;
                    uint i2 = offsetContainedBits + loopEnd;
                    for (uint i = offsetContainedBits; i < i2; i++)
                    {
                        // A free bit is claimed for this PDU with type 1, meaning payload; an
                        // occupied bit only records the first clash position.
                        if (sortList[i].bit == 0)
                        {
                            sortList[i].bit = 1;
                            sortList[i].name = contName;
                            sortList[i].type = 1;
                        }
                        else
                        {
                            if (bitOverlap == 0)
                            {
                                bitOverlap = i;
                            }
                        }
                    }
                    // One error is logged per PDU no matter how many bits overlap. A bit index
                    // past 511 throws IndexOutOfRangeException, which the empty catch absorbs, and
                    // the rest of that PDU is then not marked.
                    if (bitOverlap > 0)
                    {
                        channelMetaInfo.AddFrameError(contMessageIdentifier,
                            string.Format(ErrorMessages.ContainedOverLapBits, contName, messageName), ErrorSeverity.Error);
                        bitOverlap = 0;
                    }
                }
                catch
                {
                }
                // Contained updatebit
                try
                {
                    if (item.IPDU.UpdateIndicationBitPosition_isSet)
                    {
                        long ubit = item.IPDU.UpdateIndicationBitPosition;
                        // The update bit is claimed with type 2. It competes for the same map as
                        // payload bits, so it clashes with any earlier PDU's payload or update bit
                        // at that position.
                        if (sortList[ubit].bit == 0)
                        {
                            sortList[ubit].bit = 1;
                            sortList[ubit].name = contName;
                            sortList[ubit].type = 2;
                        }
                        else
                        {
                            channelMetaInfo.AddFrameError(contMessageIdentifier,
                                string.Format(ErrorMessages.ContainedOverLapUpdateBitPosition, contName, messageName), ErrorSeverity.Warning);
                        }
                    }
                }
                catch
                {
                }

                // Container updatebit
                if (item.IPDU.UpdateIndicationBitPosition_isSet)
                {
                    uint containerStartBit = 0;
                    // The container range is the frame's payload length times 8, starting at bit
                    // 0. For example, a length of 8 gives bits 0 to 63.
                    uint nPduLength = (uint)messageElement.PayloadLength * 8;
                    uint containerStopBit = ((containerStartBit) + (nPduLength)) - 1;
                    if (item.IPDU.UpdateIndicationBitPosition < containerStartBit ||
                        item.IPDU.UpdateIndicationBitPosition > containerStopBit)
                    {
                        channelMetaInfo.AddFrameError(contMessageIdentifier,
                            string.Format(ErrorMessages.ContainedUpdateBitPositionOutOfContainer, ipduInstance.IPDU.ShortName),
                            ErrorSeverity.Warning);
                        // An update bit outside the container is overwritten on the model object
                        // with a fixed value after the warning, so later processing does not see
                        // the original position.
                        item.IPDU.UpdateIndicationBitPosition = 9999;
                    }
                }
                // Checked only when the container declares a length, which is compared in the same
                // units as the contained bit offset. For example, offset 4 (bit 32) plus length 40
                // gives 72, which exceeds a container length of 64 and logs an error.
                if (containerIpdu.PayloadLength_isSet)
                {
                    uint offsetContainedBits = item.IPDU.Offset * 8;
                    uint containedLength = (uint)item.IPDU.PayloadLength;
                    uint containerLength = (uint)containerIpdu.PayloadLength;
                    if ((offsetContainedBits > containerLength ||
                        offsetContainedBits + containedLength > containerLength))
                    {
                        channelMetaInfo.AddFrameError(contMessageIdentifier,
                            string.Format(ErrorMessages.ContainedOffsetAndSizeGEContainerSize, contName, messageName), ErrorSeverity.Error);
                    }
                }


                // Contained-PDU attributes are created and then attached, linking each contained
                // identifier to its container's identifier; this runs only for PDUs that reached
                // the end of the loop.
                CreateContainedIpduAttributes(contMessageIdentifier, item, messageIdentifier, channelMetaInfo);
                AttachStaticContainedIpduAttributes(contMessageIdentifier, containerIpdu,
                                                    item, messageIdentifier, channelMetaInfo);
            }
            // The list holds one message per contained PDU that was not null, not a nested
            // container, and got as far as the message being added; the container's own message is
            // not part of it.
            return list;
        }
    }
}
