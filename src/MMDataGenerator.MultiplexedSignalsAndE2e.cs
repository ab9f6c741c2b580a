/*
 * Turns a multiplexed IPDU into signal and end-to-end protection entries on a message structure,
 * with one variant for mask-based layouts and one for the dlcSplit-based layout. Both variants add
 * the static segment first, then check that the mux switch has a layout, endianness, start bit
 * position and bit length, logging a frame warning for each missing piece. Only a complete switch
 * yields a MuxSwitchChecker plus mode signals, and only then are the switched IPDUs of the dynamic
 * segment processed. After each standard IPDU's signals are added,
 * AddE2EProtectionDataForStandardIPDU appends its protection structures, while channelMetaInfo
 * collects every warning along the way.
 */
using dSPACE.Common.BusData.Model.Interfaces;
using System.Collections.Generic;
using SynoBex.MStructure;
using SynoBex.Properties;
using System;
using System.Linq;

namespace SynoBex
{
    internal partial class MMDataGenerator
    {
        /// <summary>
        /// Handles the signals of mux-IPDUs, which use the mask-based layout.
        /// </summary>
        private void ProcessMuxPDUSignals_MaskedLayout(IMultiplexedIPDU multiplexedIpdu, IIPDUInstance ipduInstance, IFrame messageElement, string messageName, Structure message, long messageIdentifier, IFrameTriggering usedFrameTriggering, ChannelMetaInfo channelMetaInfo, List<string> signalsInFrame, StringCellArrayAttribute receivingNodes)
        {
            // Becomes false as soon as any mux switch attribute is missing, which suppresses both
            // the mode signals and the whole dynamic segment; if MuxSwitch is null it stays true,
            // so switched IPDUs are still processed with a null checker.
            bool valid = true;
            // Add the static part of the Mux-IPDU.
            if (multiplexedIpdu.StaticDataSegment != null && multiplexedIpdu.StaticDataSegment.StaticIPDUInstance != null && multiplexedIpdu.StaticDataSegment.StaticIPDUInstance.IPDU != null)
            {
                // The cast requires the static IPDU to be a standard IPDU; any other IPDU kind
                // makes it throw InvalidCastException.
                IStandardIPDU staticIPDU = (IStandardIPDU)multiplexedIpdu.StaticDataSegment.StaticIPDUInstance.IPDU;

                // The helper's return value replaces message, so every later step works on the
                // structure it hands back.
                message = AddStandardSignals(messageElement, messageName, staticIPDU, message, messageIdentifier, usedFrameTriggering, channelMetaInfo, signalsInFrame);
                // Protection positions for the static IPDU are shifted by the start bit of the
                // enclosing ipduInstance, not by the static segment's own position.
                AddE2EProtectionDataForStandardIPDU(message, messageName, messageIdentifier, staticIPDU, ipduInstance, channelMetaInfo);
            }
            // Remains null when there is no mux switch or it is incomplete; the mode-dependent
            // helpers then receive null.
            MuxSwitchChecker muxSwitchChecker = null;
            if (multiplexedIpdu.MuxSwitch != null)
            {
                // The checks do not stop at the first failure, so one pass reports every missing
                // attribute; the endianness and start position checks sit in the else branch
                // because they read Layout, which is only meaningful when set.
                if (multiplexedIpdu.MuxSwitch.Layout_isSet == false)
                {
                    channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.Multiplexed_IPDU_Missing_Layout, multiplexedIpdu.ShortName, messageName), ErrorSeverity.Warning);
                    valid = false;
                }
                else
                {
                    if (multiplexedIpdu.MuxSwitch.Layout.Endianness_isSet == false)
                    {
                        channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.Multiplexed_IPDU_Missing_MuxSwitch_Endianess, multiplexedIpdu.ShortName, messageName), ErrorSeverity.Warning);
                        valid = false;
                    }
                    if (multiplexedIpdu.MuxSwitch.Layout.StartBitPosition_isSet == false)
                    {
                        channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.Multiplexed_IPDU_Missing_MuxSwitch_StartPosition, multiplexedIpdu.ShortName, messageName), ErrorSeverity.Warning);
                        valid = false;
                    }
                }
                // Bit length belongs to the switch itself, so it is checked even when the layout
                // is missing.
                if (multiplexedIpdu.MuxSwitch.BitLength_isSet == false)
                {
                    channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.Multiplexed_IPDU_Missing_MuxSwitch_BitLength, multiplexedIpdu.ShortName, messageName), ErrorSeverity.Warning);
                    valid = false;
                }
                // Add the mode signals if the mode switch is set.
                if (valid)
                {
                    // BitLength is narrowed to int; the cluster-wide bit order and bit counting
                    // policy fields decide how the checker interprets the switch layout.
                    muxSwitchChecker = new MuxSwitchChecker(multiplexedIpdu.MuxSwitch.Layout, (int)multiplexedIpdu.MuxSwitch.BitLength, clusterIsHighLowBitOrder, clusterBitCountingPolicy);
                    message = AddModeSignals(messageElement, messageName, multiplexedIpdu.MuxSwitch, message, messageIdentifier, channelMetaInfo, signalsInFrame);
                }
            }

            // An incomplete mux switch skips the entire dynamic segment, since switched signals
            // cannot be tied to a usable selector.
            if (valid)
            {
                if (multiplexedIpdu.DynamicDataSegment != null)
                {
                    // Now every PDU is treated separately, even if it has the same switchCode masked multiple times
                    foreach (ISwitchedIPDUInstance switchedIpdu in multiplexedIpdu.DynamicDataSegment.SwitchedIPDUInstances)
                    {
                        // A switched instance without a switch code is reported and skipped, and
                        // the loop continues with the next instance.
                        if (switchedIpdu.SwitchCode_isSet)
                        {
                            long switchCode = switchedIpdu.SwitchCode;
                            // As with the static part, the cast requires a standard IPDU; a null
                            // IPDU passes the cast and is reported below.
                            IStandardIPDU dynamicIPDU = (IStandardIPDU)switchedIpdu.IPDU;
                            if (dynamicIPDU != null)
                            {
                                // The switch code and checker go to the helper so each signal can
                                // be tied to the selector value that activates it.
                                message = AddModeDependentSignals(messageElement, messageName, dynamicIPDU, message, messageIdentifier, usedFrameTriggering, switchCode, channelMetaInfo, muxSwitchChecker, signalsInFrame);
                                // Called once per switched instance, so each switched IPDU
                                // contributes its own protection structures.
                                AddE2EProtectionDataForStandardIPDU(message, messageName, messageIdentifier, dynamicIPDU, ipduInstance, channelMetaInfo);
                            }
                            else
                            {
                                string errorMessage = String.Format(ErrorMessages.Multiplexed_IPDU_Missing_switched_IPDU, multiplexedIpdu.ShortName, messageName);
                                channelMetaInfo.AddFrameError(messageIdentifier, errorMessage, ErrorSeverity.Warning);
                            }
                        }
                        else
                        {
                            channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.Multiplexed_IPDU_Missing_SwitchCode, multiplexedIpdu.ShortName, messageName), ErrorSeverity.Warning);
                        }
                    }
                }
            }
        }




        /// <summary>
        /// Handles the signals of mux-IPDUs, which use the dlcSplit-based layout.
        /// </summary>
        private void ProcessMuxPDUSignals_NonMaskedLayout(IMultiplexedIPDU multiplexedIpdu, IIPDUInstance ipduInstance, IFrame messageElement, string messageName, Structure message, long messageIdentifier, IFrameTriggering usedFrameTriggering, ChannelMetaInfo channelMetaInfo, List<string> signalsInFrame, StringCellArrayAttribute receivingNodes)
        {
            // The dlcSplit layout is only handled when the segments share one endianness;
            // otherwise a warning is logged and nothing is added, not even the static segment.
            if (MuxSwitchChecker.EndiannessOfSegmentsIsEqual(multiplexedIpdu) == false)
            {
                channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.MuxPdu_Endianness_NotEqual, multiplexedIpdu.ShortName, messageName), ErrorSeverity.Warning);
                return;
            }
            bool valid = true;

            // Add the static part of the Mux-IPDU.
            if (multiplexedIpdu.StaticDataSegment != null && multiplexedIpdu.StaticDataSegment.StaticIPDUInstance != null && multiplexedIpdu.StaticDataSegment.StaticIPDUInstance.IPDU != null)
            {
                IStandardIPDU staticIPDU = (IStandardIPDU)multiplexedIpdu.StaticDataSegment.StaticIPDUInstance.IPDU;

                // Unlike the masked variant, the static segment itself is passed along, so the
                // helper can place the signals within that segment.
                message = AddStandardSignals_NonMaskedLayout(messageElement, messageName, staticIPDU, multiplexedIpdu.StaticDataSegment, message, messageIdentifier, usedFrameTriggering, channelMetaInfo, signalsInFrame);
                AddE2EProtectionDataForStandardIPDU(message, messageName, messageIdentifier, staticIPDU, ipduInstance, channelMetaInfo);
            }
            MuxSwitchChecker muxSwitchChecker = null;
            if (multiplexedIpdu.MuxSwitch != null)
            {
                if (multiplexedIpdu.MuxSwitch.Layout_isSet == false)
                {
                    channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.Multiplexed_IPDU_Missing_Layout, multiplexedIpdu.ShortName, messageName), ErrorSeverity.Warning);
                    valid = false;
                }
                else
                {
                    if (multiplexedIpdu.MuxSwitch.Layout.Endianness_isSet == false)
                    {
                        channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.Multiplexed_IPDU_Missing_MuxSwitch_Endianess, multiplexedIpdu.ShortName, messageName), ErrorSeverity.Warning);
                        valid = false;
                    }
                    if (multiplexedIpdu.MuxSwitch.Layout.StartBitPosition_isSet == false)
                    {
                        channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.Multiplexed_IPDU_Missing_MuxSwitch_StartPosition, multiplexedIpdu.ShortName, messageName), ErrorSeverity.Warning);
                        valid = false;
                    }
                }
                if (multiplexedIpdu.MuxSwitch.BitLength_isSet == false)
                {
                    channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.Multiplexed_IPDU_Missing_MuxSwitch_BitLength, multiplexedIpdu.ShortName, messageName), ErrorSeverity.Warning);
                    valid = false;
                }
                // Add the mode signals if the mode switch is set.
                if (valid)
                {
                    // Built exactly as in the masked variant; only the mode signal helper differs.
                    muxSwitchChecker = new MuxSwitchChecker(multiplexedIpdu.MuxSwitch.Layout, (int)multiplexedIpdu.MuxSwitch.BitLength, clusterIsHighLowBitOrder, clusterBitCountingPolicy);

                    message = AddModeSignals_NonMaskedLayout(messageElement, messageName, multiplexedIpdu.MuxSwitch, message, messageIdentifier, channelMetaInfo, signalsInFrame);
                }
            }
            if (valid)
            {
                if (multiplexedIpdu.DynamicDataSegment != null)
                {
                    // Each switched instance is handled separately, with the same warnings as the
                    // masked variant for a missing switch code or IPDU.
                    foreach (ISwitchedIPDUInstance switchedIpdu in multiplexedIpdu.DynamicDataSegment.SwitchedIPDUInstances)
                    {
                        if (switchedIpdu.SwitchCode_isSet)
                        {
                            // The IPDU is null-checked before any cast here, because the helper
                            // receives the whole switched instance and reads the switch code from
                            // it.
                            if (switchedIpdu.IPDU != null)
                            {
                                message = AddModeDependentSignals_NonMaskedLayout(messageElement, messageName, switchedIpdu, message, messageIdentifier, usedFrameTriggering, channelMetaInfo, muxSwitchChecker, signalsInFrame);

                                // The cast happens only after the signals are added and still
                                // requires a standard IPDU.
                                IStandardIPDU dynamicIPDU = (IStandardIPDU)switchedIpdu.IPDU;
                                AddE2EProtectionDataForStandardIPDU(message, messageName, messageIdentifier, dynamicIPDU, ipduInstance, channelMetaInfo);
                            }
                            else
                            {
                                string errorMessage = String.Format(ErrorMessages.Multiplexed_IPDU_Missing_switched_IPDU, multiplexedIpdu.ShortName, messageName);
                                channelMetaInfo.AddFrameError(messageIdentifier, errorMessage, ErrorSeverity.Warning);
                            }
                        }
                        else
                        {
                            channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.Multiplexed_IPDU_Missing_SwitchCode, multiplexedIpdu.ShortName, messageName), ErrorSeverity.Warning);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one E2EProtection structure to the message list for each protection entry that
        /// links a signal group of this IPDU to this IPDU. Offsets from the profile are made
        /// absolute by adding the entry's DataOffset and, when an instance is given, that
        /// instance's start bit position.
        /// </summary>
        private void AddE2EProtectionDataForStandardIPDU(Structure message, string messageName, long messageIdentifier, IStandardIPDU standardIpdu, IIPDUInstance pduInstance, ChannelMetaInfo channelMetaInfo)
        {
            // An IPDU without protection entries adds nothing and logs nothing.
            if (standardIpdu.EndToEndProtectionISignalIPDUs.Count <= 0)
            {
                return;
            }

            // Only signal instances whose signal is a signal group are visited; the as-cast after
            // that filter never yields null.
            foreach (IISignalGroup currentGroup in standardIpdu.SignalInstances.Where(signalGroup => signalGroup.Signal is IISignalGroup).Select(signalGroup => signalGroup.Signal as IISignalGroup))
            {
                // Interface types cannot overload ==, so both conditions compare references; an
                // entry must name this exact group and this exact IPDU. The query is lazy and runs
                // twice, once for Any and once for the loop.
                var listOfSelectedEteGroup = standardIpdu.EndToEndProtectionISignalIPDUs.Where(z => z.ISignalGroup == currentGroup && z.ISignalIPdu == standardIpdu);
                if (!listOfSelectedEteGroup.Any())
                {
                    continue;
                }

                foreach (var endtoEndProtectionISignalIPDU in listOfSelectedEteGroup)
                {
                    // A fresh structure per protection entry, so two entries for the same group
                    // produce two structures.
                    Structure protection = factory.CreateStructure(StructureTypes.E2EProtection);
                    // DataOffset is written only when set; for example, a DataOffset of 8 inside
                    // an instance starting at bit 16 is written as 24.
                    if (endtoEndProtectionISignalIPDU.DataOffset_isSet)
                    {
                        long dataOffset = endtoEndProtectionISignalIPDU.DataOffset;
                        if (pduInstance != null)
                        {
                            dataOffset = dataOffset + pduInstance.Layout.StartBitPosition; // in IpduInstance
                        }
                        protection.AddElement(new IntAttribute("DataOffset", dataOffset));
                    }
                    // The profile's name is read through its EndToEndProtection back-reference,
                    // while the category and offsets come from the profile itself.
                    IEndToEndDescription profile = endtoEndProtectionISignalIPDU.EndToEndProtection.EndToEndProfile;

                    if (profile.EndToEndProtection.ShortName_isSet)
                    {
                        protection.AddElement(new StringAttribute("Name", profile.EndToEndProtection.ShortName));
                    }
                    else
                    {
                        // A missing name or category only produces a warning; the structure is
                        // still added without that attribute.
                        channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.EndToEndProtectionProfileShortNameNotSet, currentGroup.ShortName), ErrorSeverity.Warning);
                    }
                    if (profile.Category_isSet)
                    {
                        protection.AddElement(new StringAttribute("ProfileName", profile.Category));
                    }
                    else
                    {
                        channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.EndToEndProtectionProfileCategoryNotSet, currentGroup.ShortName), ErrorSeverity.Warning);
                    }

                    if (profile.CounterOffset_isSet)
                    {
                        // DataOffset is added here even when DataOffset_isSet is false; for
                        // example, CounterOffset 4 plus DataOffset 8 plus an instance start of 16
                        // gives 28.
                        long counterPosition = profile.CounterOffset + endtoEndProtectionISignalIPDU.DataOffset;

                        if (pduInstance != null)
                        {
                            counterPosition = counterPosition + pduInstance.Layout.StartBitPosition; // in IpduInstance
                        }

                        protection.AddElement(new IntAttribute("CounterPosition", counterPosition));
                        // The boolean is stored as 1 or 0 through Convert.ToInt64, because the
                        // structure only carries integer attributes here.
                        protection.AddElement(new IntAttribute("IsCounterPositionProfileDefault", Convert.ToInt64(profile.IsCounterOffsetProfileDefault)));
                    }
                    else
                    {
                        channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.EndToEndProtectionProfileCategoryNotSet, currentGroup.ShortName), ErrorSeverity.Warning);
                    }

                    if (profile.CRCOffset_isSet)
                    {
                        // Computed like the counter position; for example, CRCOffset 0 plus
                        // DataOffset 8 with no instance gives 8.
                        long crcPosition = profile.CRCOffset + endtoEndProtectionISignalIPDU.DataOffset;

                        if (pduInstance != null)
                        {
                            crcPosition = crcPosition + pduInstance.Layout.StartBitPosition; // in IpduInstance
                        }

                        protection.AddElement(new IntAttribute("CRCPosition", crcPosition));
                        protection.AddElement(new IntAttribute("IsCRCPositionProfileDefault", Convert.ToInt64(profile.IsCRCOffsetProfileDefault)));
                    }
                    else
                    {
                        // A missing CRC offset leaves CRCPosition and IsCRCPositionProfileDefault
                        // out of the structure.
                        channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.EndToEndProtectionProfileCRCPositionNotSet, currentGroup.ShortName), ErrorSeverity.Warning);
                    }

                    // The following profile attributes are optional; when they are unset, nothing
                    // is written and no warning is logged.
                    if (profile.DataIDMode_isSet)
                    {
                        protection.AddElement(new IntAttribute("DataIDMode", profile.DataIDMode));
                    }
                    if (profile.DataLength_isSet)
                    {
                        protection.AddElement(new IntAttribute("DataLength", profile.DataLength));
                    }
                    // A null or empty list of data IDs adds no DataIDs element, so an empty array
                    // never appears.
                    if (profile.DataIDs != null && profile.DataIDs.Any())
                    {
                        // The IDs are copied in profile order into one integer cell array.
                        IntegerCellArrayAttribute protectionDataIds = new IntegerCellArrayAttribute("DataIDs");

                        foreach (long id in profile.DataIDs)
                        {
                            protectionDataIds.AddValue(id);
                        }
                        protection.AddElement(protectionDataIds);
                    }
                    if (profile.MaxDeltaCounterInit_isSet)
                    {
                        protection.AddElement(new IntAttribute("MaxDeltaCounterInit", profile.MaxDeltaCounterInit));
                    }
                    if (profile.MaxNoNewOrRepeatedData_isSet)
                    {
                        protection.AddElement(new IntAttribute("MaxNoNewOrRepeatedData", profile.MaxNoNewOrRepeatedData));
                    }
                    if (profile.SyncCounterInit_isSet)
                    {
                        protection.AddElement(new IntAttribute("SyncCounterInit", profile.SyncCounterInit));
                    }

                    if (profile.LengthOffset_isSet)
                    {
                        // Same sum as the counter and CRC positions; unlike those, no default flag
                        // is written and an unset offset logs no warning.
                        long lengthPosition = profile.LengthOffset + endtoEndProtectionISignalIPDU.DataOffset;

                        if (pduInstance != null)
                        {
                            lengthPosition = lengthPosition + pduInstance.Layout.StartBitPosition; // in IpduInstance
                        }

                        protection.AddElement(new IntAttribute("LengthPosition", lengthPosition));
                    }
                    // The structure is appended even when some attributes were missing, so each
                    // matching protection entry yields exactly one list element.
                    message.AddListElement(protection);
                }
            }
        }
    }
}
