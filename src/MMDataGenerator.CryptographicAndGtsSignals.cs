/*
 * Builds generated signal structures for three kinds of message content: SecOC security fields
 * (header, freshness, authenticator, message link), the fixed GTS time-sync layout, and raw byte
 * signals that split an IPDU payload into 8-bit pieces. Every creator follows the same path: it
 * gets a Signal Structure from the factory, fills in name, length, start bit, endianness, sign and
 * range, appends it to the message, reports the name to channelMetaInfo, adds a GeneratedSignal to
 * the shared exportedSignals list and advances the status bar. SecOC and raw names longer than 54
 * characters are shortened with a frame warning and then made unique, while GTS names are used as
 * they stand. The three Structure-returning creators return null, so callers see results only
 * through the message and the shared lists.
 */
using System;
using System.Collections.Generic;
using dSPACE.Common.BusData.Model.Interfaces;
using SynoBex.MStructure;
using SynoBex.Properties;

namespace SynoBex
{
    partial class MMDataGenerator
    {
        #region Cryptographic SECOC Signals

        // Creates signals for Authenticating security info
        // Returns MStructure
        private Structure CreateCryptographicSecOCSignals(Structure message, IIPDU authenticIpdu, ISecuredIPDU securedIpdu, IIPDUInstance securedIpduInstance,
            long messageId, StringCellArrayAttribute receivingNodes, ChannelMetaInfo channelMetaInfo, List<string> signalsAlreadyInMessage, bool isDynamicSecuredContainer)
        {
            // create RAW byte signals for Cryptographic SECOC IPDU
            if (securedIpdu != null)
            {
                // Generated signal for Cryptographic IPDU
                string comments = "Generated signal for Secured IPDU";
                // setting constant parameters
                double minValue = 0;
                double maxValue = 0;
                Sign sign = Sign.UNSIGNED;
                long startBitPosition = 0;
                // Both lengths are bit counts. They are read even when their _isSet flags are
                // false, but each is used only inside a block guarded by its flag.
                long freshnessLength = securedIpdu.FreshnessValueTxLength;
                long authInfoLength = securedIpdu.AuthInfoTxLength;
                // Always zero, so the layout below is relative to the start of the secured data.
                long actualStartBitPosition = 0;

                // A header offset is applied only for a secured header inside a dynamic secured
                // container; otherwise every following field starts one header-length earlier, at
                // bit 0.
                if (securedIpdu.UseSecuredPduHeader_isSet && isDynamicSecuredContainer)
                {
                    startBitPosition = GetSecuredHeaderBitLength(securedIpdu);
                }

                // Each start bit is the cumulative bit offset of a field converted to big-endian
                // numbering. Example with an 8-bit header, 8-bit freshness and 24-bit
                // authenticator: Data = calc(0) = 7, Header = calc(8) = 15, Freshness = calc(16) =
                // 23, Auth = calc(40) = 47.
                long startBitPosition_Data = calculateBigEndianStartBit(actualStartBitPosition);
                long startBitPosition_Header = calculateBigEndianStartBit(actualStartBitPosition + startBitPosition);
                // Each variable holds the offset just past the named field plus the header, so it
                // is the start of the next field: _Header is the freshness signal's start bit,
                // _Freshness the authenticator's, and _Auth the message linker's.
                long startBitPosition_Freshness = calculateBigEndianStartBit(actualStartBitPosition + freshnessLength + startBitPosition);
                long startBitPosition_Auth = calculateBigEndianStartBit(actualStartBitPosition + freshnessLength + authInfoLength + startBitPosition);

                // Only the length is used later; MessageLinkPosition is checked for being set but
                // its value does not affect the start bit.
                var MessageLinkLength = securedIpdu.MessageLinkLength;

                // Custom attribute "Receiver" is used because "LinRxPdu" is the only valid "Frame" 
                // type for "AuthenticIpdu" and "FreshnessValue" and "LinRxPdu" => LinUnconditionalFrame
                // For "LinUnconditionalFrame"attribute "Receiver"is Mandatory.
                receivingNodes.SetName("Receiver");

                // create signal for Secured header
                if (securedIpdu.UseSecuredPduHeader_isSet && isDynamicSecuredContainer)
                {
                    // This block builds the secured-header signal even though its locals carry
                    // _freshness names; its length is the header bit length held in
                    // startBitPosition.
                    string signalName_freshness = GEN_SIGNAL_PREFIX + authenticIpdu.ShortName + SECURED_HEADER_SUFFIX;
                    string signalDisplayName_freshness = signalName_freshness;
                    // Overwrites minValue and maxValue through the out parameters, using the
                    // header length as the bit width.
                    CalculateMinMaxValues(startBitPosition, sign, out minValue, out maxValue);
                    string signalWarning = string.Empty;

                    // The limit of 54 characters is repeated as a literal in every naming block of
                    // this file, so changing it means editing each occurrence.
                    if (signalName_freshness.Length > 54)
                    {
                        // ShortenName gets the prefix and suffix separately so that the short name
                        // can keep them; the warning records both the old and the new name against
                        // the frame.
                        string signalName_freshness_new = ShortenName(authenticIpdu.ShortName, GEN_SIGNAL_PREFIX, SECURED_HEADER_SUFFIX, 54);
                        signalWarning = string.Format(ErrorMessages.PreventLongerNameThanNChars, 54.ToString(), signalName_freshness, signalName_freshness_new);
                        channelMetaInfo.AddFrameError(messageId, signalWarning, ErrorSeverity.Warning);
                        signalName_freshness = signalName_freshness_new;
                    }
                    // Uniqueness is checked against signalsAlreadyInMessage, but this method never
                    // appends its own names to that list; only channelMetaInfo.SignalAdded records
                    // them.
                    signalName_freshness = MakeSignalNameUnique(signalName_freshness, signalsAlreadyInMessage, channelMetaInfo);
                    Structure signalStruct_freshness = factory.CreateStructure(StructureTypes.Signal);
                    channelMetaInfo.SignalAdded(signalName_freshness);
                    signalStruct_freshness.AddElement(new StringAttribute("comment", comments));
                    // The same receivingNodes instance, renamed to "Receiver" above, is added to
                    // every signal this method creates, so all of them share one attribute object.
                    signalStruct_freshness.AddElement(receivingNodes);
                    signalStruct_freshness.AddElement(this.GetEndianessAttribute(EEndianness.BigEndian));
                    signalStruct_freshness.AddElement(new StringAttribute("Mode", string.Empty));
                    signalStruct_freshness.AddElement(new IntAttribute("Length", startBitPosition));
                    signalStruct_freshness.AddElement(new DoubleAttribute("MinValue", minValue));
                    signalStruct_freshness.AddElement(new DoubleAttribute("MaxValue", maxValue));
                    signalStruct_freshness.AddElement(new DoubleAttribute("Offset", 0.0));
                    signalStruct_freshness.AddElement(new DoubleAttribute("Scale", 1.0));
                    signalStruct_freshness.AddElement(new StringAttribute("Unit", string.Empty));
                    signalStruct_freshness.AddElement(new StringAttribute("Name", signalName_freshness));
                    // DisplayName holds the name as first built, before shortening and uniqueness,
                    // so it can differ from Name.
                    signalStruct_freshness.AddElement(new StringAttribute("DisplayName", signalDisplayName_freshness));
                    signalStruct_freshness.AddElement(new IntAttribute("Sign", (long)sign));
                    // The header sits at offset 0, which calculateBigEndianStartBit turns into bit
                    // 7, the MSB of the first byte.
                    signalStruct_freshness.AddElement(new IntAttribute("StartBit", startBitPosition_Data));
                    message.AddListElement(signalStruct_freshness);

                    // add Signal info to the Exported Signals list
                    GeneratedSignal gSignal = new GeneratedSignal() { ShortName = signalName_freshness, BitLength = startBitPosition };
                    // exportedSignals is shared by every creator in this file and keeps the final
                    // unique name together with the bit length and message id.
                    exportedSignals.Add(new SignalDataStruct(signalName_freshness, gSignal, messageId));

                    // progress bar is used to show progress of data import (need to call, cross-platform support)
                    AdvanceStatusBar(signalStruct_freshness);
                }

                // create signal for Freshness value
                if (securedIpdu.FreshnessValueTxLength_isSet && freshnessLength > 0)
                {
                    // The freshness signal is created only when its length is set and positive; a
                    // zero or unset length leaves it out, and later fields still use
                    // freshnessLength in their offsets.
                    string signalName_freshness = GEN_SIGNAL_PREFIX + authenticIpdu.ShortName + FRESHNESS_SUFFIX;
                    string signalDisplayName_freshness = signalName_freshness;
                    // The sign is still UNSIGNED here, so the range goes from zero up to the
                    // maximum for freshnessLength bits.
                    CalculateMinMaxValues(freshnessLength, sign, out minValue, out maxValue);
                    string signalWarning = string.Empty;

                    if (signalName_freshness.Length > 54)
                    {
                        string signalName_freshness_new = ShortenName(authenticIpdu.ShortName, GEN_SIGNAL_PREFIX, FRESHNESS_SUFFIX, 54);
                        signalWarning = string.Format(ErrorMessages.PreventLongerNameThanNChars, 54.ToString(), signalName_freshness, signalName_freshness_new);
                        channelMetaInfo.AddFrameError(messageId, signalWarning, ErrorSeverity.Warning);
                        signalName_freshness = signalName_freshness_new;
                    }
                    signalName_freshness = MakeSignalNameUnique(signalName_freshness, signalsAlreadyInMessage, channelMetaInfo);
                    Structure signalStruct_freshness = factory.CreateStructure(StructureTypes.Signal);
                    channelMetaInfo.SignalAdded(signalName_freshness);
                    signalStruct_freshness.AddElement(new StringAttribute("comment", comments));
                    signalStruct_freshness.AddElement(receivingNodes);
                    signalStruct_freshness.AddElement(this.GetEndianessAttribute(EEndianness.BigEndian));
                    signalStruct_freshness.AddElement(new StringAttribute("Mode", string.Empty));
                    signalStruct_freshness.AddElement(new IntAttribute("Length", freshnessLength));
                    signalStruct_freshness.AddElement(new DoubleAttribute("MinValue", minValue));
                    signalStruct_freshness.AddElement(new DoubleAttribute("MaxValue", maxValue));
                    signalStruct_freshness.AddElement(new DoubleAttribute("Offset", 0.0));
                    signalStruct_freshness.AddElement(new DoubleAttribute("Scale", 1.0));
                    signalStruct_freshness.AddElement(new StringAttribute("Unit", string.Empty));
                    signalStruct_freshness.AddElement(new StringAttribute("Name", signalName_freshness));
                    signalStruct_freshness.AddElement(new StringAttribute("DisplayName", signalDisplayName_freshness));
                    signalStruct_freshness.AddElement(new IntAttribute("Sign", (long)sign));
                    // The freshness field starts right after the header, at offset header length;
                    // without a header this is calc(0) = 7.
                    signalStruct_freshness.AddElement(new IntAttribute("StartBit", startBitPosition_Header));
                    message.AddListElement(signalStruct_freshness);

                    // add Signal info to the Exported Signals list
                    GeneratedSignal gSignal = new GeneratedSignal() { ShortName = signalName_freshness, BitLength = freshnessLength };
                    exportedSignals.Add(new SignalDataStruct(signalName_freshness, gSignal, messageId));

                    // progress bar is used to show progress of data import (need to call, cross-platform support)
                    AdvanceStatusBar(signalStruct_freshness);
                }

                // create signal for Authenticator
                if (securedIpdu.AuthInfoTxLength_isSet && authInfoLength > 0)
                {
                    // Resets the shared locals before reuse; CalculateMinMaxValues below
                    // overwrites minValue and maxValue again through out.
                    minValue = 0;
                    maxValue = 0;
                    sign = Sign.UNSIGNED;
                    // Same naming pattern as the other fields: prefix, authentic IPDU short name,
                    // then the field-specific suffix.
                    string signalName_authenticator = GEN_SIGNAL_PREFIX + authenticIpdu.ShortName + AUTHENTICATOR_SUFFIX;
                    string signalDisplayName_authenticator = signalName_authenticator;
                    CalculateMinMaxValues(authInfoLength, sign, out minValue, out maxValue);
                    string signalWarning = string.Empty;

                    if (signalName_authenticator.Length > 54)
                    {
                        string signalName_authenticator_new = ShortenName(authenticIpdu.ShortName, GEN_SIGNAL_PREFIX, AUTHENTICATOR_SUFFIX, 54);
                        signalWarning = string.Format(ErrorMessages.PreventLongerNameThanNChars, 54.ToString(), signalName_authenticator, signalName_authenticator_new);
                        channelMetaInfo.AddFrameError(messageId, signalWarning, ErrorSeverity.Warning);
                        signalName_authenticator = signalName_authenticator_new;
                    }
                    signalName_authenticator = MakeSignalNameUnique(signalName_authenticator, signalsAlreadyInMessage, channelMetaInfo);
                    Structure signalStruct_authenticator = factory.CreateStructure(StructureTypes.Signal);
                    channelMetaInfo.SignalAdded(signalName_authenticator);
                    signalStruct_authenticator.AddElement(new StringAttribute("comment", comments));
                    signalStruct_authenticator.AddElement(receivingNodes);
                    signalStruct_authenticator.AddElement(this.GetEndianessAttribute(EEndianness.BigEndian));
                    signalStruct_authenticator.AddElement(new StringAttribute("Mode", string.Empty));
                    signalStruct_authenticator.AddElement(new IntAttribute("Length", authInfoLength));
                    signalStruct_authenticator.AddElement(new DoubleAttribute("MinValue", minValue));
                    signalStruct_authenticator.AddElement(new DoubleAttribute("MaxValue", maxValue));
                    signalStruct_authenticator.AddElement(new DoubleAttribute("Offset", 0.0));
                    signalStruct_authenticator.AddElement(new DoubleAttribute("Scale", 1.0));
                    signalStruct_authenticator.AddElement(new StringAttribute("Unit", string.Empty));
                    signalStruct_authenticator.AddElement(new StringAttribute("Name", signalName_authenticator));
                    signalStruct_authenticator.AddElement(new StringAttribute("DisplayName", signalDisplayName_authenticator));
                    signalStruct_authenticator.AddElement(new IntAttribute("Sign", (long)sign));
                    // The authenticator starts after header plus freshness; with the example
                    // lengths this is calc(16) = 23.
                    signalStruct_authenticator.AddElement(new IntAttribute("StartBit", startBitPosition_Freshness));
                    message.AddListElement(signalStruct_authenticator);

                    // add Signal info to the Exported Signals list
                    GeneratedSignal gSignal = new GeneratedSignal() { ShortName = signalName_authenticator, BitLength = authInfoLength };
                    exportedSignals.Add(new SignalDataStruct(signalName_authenticator, gSignal, messageId));

                    // progress bar is used to show progress of data import (need to call, cross-platform support)
                    AdvanceStatusBar(signalStruct_authenticator);
                }

                // All three conditions are needed; a set length of zero produces no message-link
                // signal.
                if (securedIpdu.MessageLinkLength_isSet && securedIpdu.MessageLinkPosition_isSet && MessageLinkLength > 0)
                {
                    {
                        {
                            // Generated MessageLinker signal for Cryptographic IPDU
                            comments = "Generated MessageLinker signal for Cryptographic IPDU";
                            // setting constant parameters
                            minValue = 0;
                            maxValue = 0;
                            // custom attribute "Receiver" is used because "LinRxPdu" is the only valid "Frame" 
                            // type for "AuthenticIpdu" and "FreshnessValue" and "LinRxPdu" => LinUnconditionalFrame
                            // For "LinUnconditionalFrame"attribute "Receiver"is Mandatory.
                            receivingNodes.SetName("Receiver");
                            sign = Sign.UNSIGNED;

                            string signalName_MessageLinker = GEN_SIGNAL_PREFIX + authenticIpdu.ShortName + MESSAGELINKER_SUFFIX;
                            string signalDisplayName_MessageLinker = signalName_MessageLinker;
                            // Range is based on MessageLinkLength; for example a 4-bit link gives
                            // the unsigned range that CalculateMinMaxValues computes for 4 bits.
                            CalculateMinMaxValues(MessageLinkLength, sign, out minValue, out maxValue);
                            string signalWarning = string.Empty;

                            if (signalName_MessageLinker.Length > 54)
                            {
                                string signalName_MessageLinker_new = ShortenName(authenticIpdu.ShortName, GEN_SIGNAL_PREFIX, MESSAGELINKER_SUFFIX, 54);
                                signalWarning = string.Format(ErrorMessages.PreventLongerNameThanNChars, 54.ToString(), signalName_MessageLinker, signalName_MessageLinker_new);
                                channelMetaInfo.AddFrameError(messageId, signalWarning, ErrorSeverity.Warning);
                                signalName_MessageLinker = signalName_MessageLinker_new;
                            }
                            signalName_MessageLinker = MakeSignalNameUnique(signalName_MessageLinker, signalsAlreadyInMessage, channelMetaInfo);
                            Structure signalStruct_MessageLinker = factory.CreateStructure(StructureTypes.Signal);
                            channelMetaInfo.SignalAdded(signalName_MessageLinker);
                            signalStruct_MessageLinker.AddElement(new StringAttribute("comment", comments));
                            signalStruct_MessageLinker.AddElement(receivingNodes);
                            signalStruct_MessageLinker.AddElement(this.GetEndianessAttribute(EEndianness.BigEndian));
                            signalStruct_MessageLinker.AddElement(new StringAttribute("Mode", string.Empty));
                            signalStruct_MessageLinker.AddElement(new IntAttribute("Length", MessageLinkLength));
                            signalStruct_MessageLinker.AddElement(new DoubleAttribute("MinValue", minValue));
                            signalStruct_MessageLinker.AddElement(new DoubleAttribute("MaxValue", maxValue));
                            signalStruct_MessageLinker.AddElement(new DoubleAttribute("Offset", 0.0));
                            signalStruct_MessageLinker.AddElement(new DoubleAttribute("Scale", 1.0));
                            signalStruct_MessageLinker.AddElement(new StringAttribute("Unit", string.Empty));
                            signalStruct_MessageLinker.AddElement(new StringAttribute("Name", signalName_MessageLinker));
                            signalStruct_MessageLinker.AddElement(new StringAttribute("DisplayName", signalDisplayName_MessageLinker));
                            signalStruct_MessageLinker.AddElement(new IntAttribute("Sign", (long)sign));
                            // The linker starts after header, freshness and authenticator; in the
                            // example that is calc(40) = 47.
                            signalStruct_MessageLinker.AddElement(new IntAttribute("StartBit", startBitPosition_Auth));
                            message.AddListElement(signalStruct_MessageLinker);

                            // add Signal info to the Exported Signals list
                            GeneratedSignal gSignal = new GeneratedSignal() { ShortName = signalName_MessageLinker, BitLength = MessageLinkLength };
                            exportedSignals.Add(new SignalDataStruct(signalName_MessageLinker, gSignal, messageId));

                            // progress bar is used to show progress of data import (need to call, cross-platform support)
                            AdvanceStatusBar(signalStruct_MessageLinker);
                        }
                    }
                }
            }
            else
            {
                // show the warning that secured IPDU is null
                channelMetaInfo.AddFrameError(messageId, string.Format(ErrorMessages.SecuredIPDUIsNull, message.GetName(), messageId.ToString(), message.GetName()), ErrorSeverity.Warning);
            }
            // Always null; the created signals reach the caller only through message and
            // exportedSignals.
            return null;
        }

        /// <summary>
        /// Converts a running bit offset, counted from the first bit of the payload, into the
        /// big-endian start-bit number of that position. It keeps the byte index and mirrors the
        /// bit inside the byte.
        /// </summary>
        private long calculateBigEndianStartBit(long filledBits)
        {
            // Big Endian signals require startBit to be reported relative to the MSB
            long arrayLocation = filledBits / 8;
            // Example: filledBits = 12 gives arrayLocation 1 and offset 4, so the result is 8 + 7
            // - 4 = 11; filledBits = 8 gives 15.
            long offset = filledBits % 8;
            return arrayLocation * 8 + 7 - offset;
        }

        #endregion Cryptographic SECOC Signals

        #region GTS Signals

        /// <summary>
        /// Emits a fixed GTS layout into the message: one "Type" selector signal followed by eleven
        /// unsecured and eleven secured signals. Each group of fields is tagged with its own Mode
        /// value. The layout does not depend on gtsIpdu, which is only passed through unused.
        /// </summary>
        private Structure CreateGtsSignals(Structure message, IIPDU gtsIpdu, long messageId, StringCellArrayAttribute receivingNodes, ChannelMetaInfo channelMetaInfo, List<string> signalsAlreadyInMessage)
        {
            // One data object is reused for every call; CreateGtsSignal copies its values into new
            // attributes during the call, so overwriting the fields afterwards does not change
            // signals already emitted.
            GtsSignalDataStruct signal = new GtsSignalDataStruct();
            string currentMode;
            string upperMode;
            // Index 0–4 are the Sync fields and 5–10 the Fup fields; the index selects both the
            // mode group and the matching entries in lengths and startBits.
            string[] SignalNames = { // Sync frame PDUs
                    "SyncUnsecuredUserByte1",
                    "SyncUnsecuredCounter",
                    "SyncUnsecuredTimeDomain",
                    "SyncUnsecuredUserByte0",
                    "SyncUnsecuredTimeSec",
                    // fup frame PDUS
                    "FupUnsecuredUserByte2",
                    "FupUnsecuredCounter",
                    "FupUnsecuredTimeDomain",
                    "FupUnsecureddOVS",
                    "FupUnsecuredSGW",
                    "FupUnsecuredTimeNSec"  };

            // Must keep the same count and order as SignalNames, because the second loop reads the
            // same lengths and startBits arrays by index.
            string[] SecprefixedSignalNames = { // Sync frame PDUs
                    "SyncSecuredCRC",
                    "SyncSecuredCounter",
                    "SyncSecuredTimeDomain",
                    "SyncSecuredUserByte0",
                    "SyncSecuredTimeSec",
                    // fup frame PDUS
                    "FupSecuredCRC",
                    "FupSecuredCounter",
                    "FupSecuredTimeDomain",
                    "FupSecuredOVS",
                    "FupSecuredSGW",
                    "FupSecuredTimeNSec"};

            // Parallel to both name arrays: entry i is the bit length and start bit of name i. For
            // example, index 4 is a 32-bit field at start bit 39, and index 8 is a 2-bit field at
            // 25.
            int[] lengths = { 8,4,4,8,32,8,4,4,2,1,32 };
            int[] startBits = { 15,19,23,31,39,15,19,23,25,26,39 };

            // The "Type" signal occupies the first byte, starting at bit 7 and 8 bits long, and
            // carries Mode "M" while every other signal carries an "m" value.
            signal.mode = "M";
            signal.startBit = 7;  //In decimal
            signal.length = 8;
            signal.name = "Type";
            CreateGtsSignal(signal, message, gtsIpdu, messageId, receivingNodes, channelMetaInfo, signalsAlreadyInMessage);
            // The first five unsecured signals get "m16" and the remaining six get "m24".
            currentMode = "m16"; //In decimal
            upperMode = "m24";  //In decimal
            for (int i = 0; i < SignalNames.Length; i++)
            {
                // Five is the number of Sync entries, so this split must move if the Sync part of
                // either name array grows or shrinks.
                if (i < 5)
                {
                    signal.mode = currentMode;
                }
                else
                {
                    signal.mode = upperMode;
                }
                signal.startBit = startBits[i];
                signal.length = lengths[i];
                signal.name = SignalNames[i];
                CreateGtsSignal(signal, message, gtsIpdu, messageId, receivingNodes, channelMetaInfo, signalsAlreadyInMessage);
            }
            // The secured signals reuse the same positions and lengths but are tagged "m32" for
            // the first five and "m40" for the rest.
            currentMode = "m32";  //In decimal
            upperMode = "m40";  //In decimal
            for (int i = 0; i < SecprefixedSignalNames.Length; i++)
            {
                if (i < 5)
                {
                    signal.mode = currentMode;
                }
                else
                {
                    signal.mode = upperMode;
                }
                signal.startBit = startBits[i];
                signal.length = lengths[i];
                signal.name = SecprefixedSignalNames[i];
                CreateGtsSignal(signal, message, gtsIpdu, messageId, receivingNodes, channelMetaInfo, signalsAlreadyInMessage);
            }

            // Always null; results go to the message and exportedSignals.
            return null;
        }

        /// <summary>
        /// Creates one GTS signal from signalData and appends it to message. The name is not
        /// shortened or made unique, and the Structure gets no DisplayName, unlike the other
        /// creators.
        /// </summary>
        private void CreateGtsSignal(GtsSignalDataStruct signalData, Structure message, IIPDU gtsIpdu, long messageId, StringCellArrayAttribute receivingNodes, ChannelMetaInfo channelMetaInfo, List<string> signalsAlreadyInMessage)
        {
            Sign sign = Sign.UNSIGNED;
            double minValue = 0;
            double maxValue = 0;

            // The name is added to the caller's list before the structure is built, so later
            // uniqueness checks in the same message see GTS names.
            signalsAlreadyInMessage.Add(signalData.name);

            // The bit length in signalData.length sets the range; for example, an 8-bit field is
            // passed as 8 with UNSIGNED.
            CalculateMinMaxValues(signalData.length, sign, out minValue, out maxValue);

            Structure signalStruct = factory.CreateStructure(StructureTypes.Signal);
            channelMetaInfo.SignalAdded(signalData.name);
            signalStruct.AddElement(new StringAttribute("comment", @"Generated GTS signal"));
            // Renames a Clone() of the caller's attribute rather than the caller's instance, so
            // each GTS signal gets its own receiver attribute.
            StringCellArrayAttribute rNodes = (StringCellArrayAttribute)receivingNodes.Clone();
            rNodes.SetName("Receiver");
            signalStruct.AddElement(rNodes);
            signalStruct.AddElement(this.GetEndianessAttribute(EEndianness.BigEndian));
            // The mode string comes from the group chosen in CreateGtsSignals, so each signal
            // carries the tag of its group.
            signalStruct.AddElement(new StringAttribute("Mode", signalData.mode));
            signalStruct.AddElement(new IntAttribute("Length", signalData.length));
            signalStruct.AddElement(new DoubleAttribute("MinValue", minValue));
            signalStruct.AddElement(new DoubleAttribute("MaxValue", maxValue));
            signalStruct.AddElement(new DoubleAttribute("Offset", 0.0));
            signalStruct.AddElement(new DoubleAttribute("Scale", 1.0));
            signalStruct.AddElement(new StringAttribute("Unit", string.Empty));
            signalStruct.AddElement(new StringAttribute("Name", signalData.name));
            signalStruct.AddElement(new IntAttribute("Sign", (long)sign));
            // The start bit is taken as given from the table; it is not passed through
            // calculateBigEndianStartBit.
            signalStruct.AddElement(new IntAttribute("StartBit", signalData.startBit));
            message.AddListElement(signalStruct);

            // add Signal info to the Exported Signals list
            GeneratedSignal gSignal = new GeneratedSignal() { ShortName = signalData.name, BitLength = signalData.length };
            exportedSignals.Add(new SignalDataStruct(signalData.name, gSignal, messageId));

            // progress bar is used to show progress of data import (need to call, cross-platform support)
            AdvanceStatusBar(signalStruct);
        }

        #endregion GTS Signals

        /// <summary>
        /// Fills an IPDU with synthetic raw signals: whole bytes become 8-bit signals numbered from
        /// 1, and any leftover bits become one last, shorter signal. For container IPDUs the header
        /// type decides the length, the name and the receivers. A warning with the count of created
        /// signals is added to the frame in every case.
        /// </summary>
        private IMStructElement CreateSignalStructSynthetic(IFrame messageElement, Structure message, IIPDUInstance ipduInstance, IIPDU instanceIPDU, long messageId, string signalName_prefix, string signalName_suffix, ChannelMetaInfo channelMetaInfo, List<string> signalsInFrame, bool isContainer, bool isSecured)
        {
            // create RAW byte signals for IPDU
            string comments = "RAW byte signals for IPDU";
            // The count of whole-byte signals and the leftover bit count are both derived from
            // ipduLength further down.
            uint numberOfSignals = 0;
            uint bitLengthOfLastSignal = 0;
            long ipduLength = 0;
            // Taken from the instance layout before any adjustment; a secured long-header
            // container moves it past the secured header below.
            int startBit = ipduInstance.Layout.StartBitPosition;
            string instanceIpduName;
            int securedIpduHeaderBitLength = 0;
            
            // With a null instanceIPDU no signals are created, and only the warning at the end
            // runs, with a count of 0.
            if (instanceIPDU != null)
            {
                // Treated as a bit count, because it is later split with / 8 and % 8.
                ipduLength = instanceIPDU.PayloadLength;
                instanceIpduName = instanceIPDU.ShortName;
                // Default receiver list, used unless a header-less container supplies the
                // message's own receive nodes.
                StringCellArrayAttribute receivingNodes = new StringCellArrayAttribute("Receiver");

                if (isContainer)
                {
                    IContainerIPDU containerIpdu = (IContainerIPDU)instanceIPDU;
                    // A container without a header is sized from the whole frame, and the frame's
                    // name is used for the signals.
                    if (containerIpdu.HeaderType_isSet && containerIpdu.HeaderType == EContainerIPDUHeaderType.CONTAINERIPDU_HEADER_TYPE_NONE)
                    {
                        // The frame payload is in bytes and is converted to bits here; for
                        // example, an 8-byte frame gives 64.
                        ipduLength = messageElement.PayloadLength * 8;
                        // Uses the message's first MsgReceiveNodes attribute and renames it in
                        // place, so that attribute keeps the name "Receiver" afterwards.
                        if (message.ContainsChild("MsgReceiveNodes") && message.GetChildCount("MsgReceiveNodes") > 0)
                        {
                            receivingNodes = (StringCellArrayAttribute)message.GetChild("MsgReceiveNodes")[0];
                            receivingNodes.SetName("Receiver");
                        }
                        instanceIpduName = messageElement.ShortName;
                        // For a secured header-less container that already has signals, the bits
                        // those signals use are subtracted, so raw bytes fill only what is left.
                        // For example, 64 frame bits minus 8 + 24 bits of existing signals leaves
                        // 32 bits, which gives four raw bytes.
                        if (isSecured && signalsInFrame.Count > 0 && message.ContainsChild("Signals") && message.GetChildCount("Signals") > 0)
                        {
                            foreach (Structure signalStruct in message.GetChild("Signals"))
                            {
                                if (signalStruct.ContainsChild("Length") && signalStruct.GetChildCount("Length") > 0)
                                {
                                    IntAttribute intAttribute = (IntAttribute)signalStruct.GetChild("Length")[0];
                                    // Every Structure under "Signals" that has a Length counts,
                                    // not only signals from this IPDU.
                                    ipduLength -= intAttribute.GetIntValue();
                                }
                            }
                        }
                    }
                    else if (containerIpdu.HeaderType_isSet && containerIpdu.HeaderType == EContainerIPDUHeaderType.CONTAINERIPDU_HEADER_TYPE_LONG)
                    {
                        // Long-header containers also name their raw signals after the frame
                        // rather than the IPDU.
                        instanceIpduName = messageElement.ShortName;
                        if (isSecured)
                        {
                            // if the IPDU is secured and header is enabled then secured header byte will be added as first content of the container and N-PDUs follows after 1 byte.

                            ISecuredIPDU securedIPDU = (ISecuredIPDU)ipduInstance.IPDU;
                            // The secured header comes first in the container, so the raw signals
                            // start after it; ipduLength stays the IPDU payload length in this
                            // case.
                            if (securedIPDU.UseSecuredPduHeader_isSet) // yes DynamicContainer
                            {
                                securedIpduHeaderBitLength = GetSecuredHeaderBitLength(securedIPDU);
                                // The shift happens before normalization, so
                                // normalizeIPDUStartBitPosition receives the already moved
                                // position.
                                startBit = startBit + securedIpduHeaderBitLength;
                            }
                        }
                        else
                        {
                            // An unsecured long-header container is sized from the whole frame
                            // payload, converted from bytes to bits.
                            ipduLength = messageElement.PayloadLength * 8;
                        }
                    }
                }

                // Example: ipduLength 20 gives two 8-bit signals and a 4-bit remainder; ipduLength
                // 16 gives two signals and no remainder.
                numberOfSignals = (uint)(ipduLength / 8);
                bitLengthOfLastSignal = (uint)(ipduLength % 8);
                int normStartBit = startBit;

                // Converts the layout start bit using the layout's LSB flag and endianness and the
                // instance IPDU's payload length; all generated start bits are offsets from this
                // value.
                normStartBit = normalizeIPDUStartBitPosition(normStartBit, ipduInstance.Layout.IsStartBitLsb, ipduInstance.Layout.Endianness, (int)ipduInstance.IPDU.PayloadLength);


                // generate signals (8 bits)
                for (int signalCount = 0; signalCount < numberOfSignals; signalCount++)
                {
                    // Suffixes count from 1, so the first byte gets the suffix "_" +
                    // signalName_suffix + "_1".
                    string suffix = "_" + signalName_suffix + "_" + (signalCount + 1).ToString();
                    string signalName = signalName_prefix + instanceIpduName + suffix;
                    // As elsewhere, DisplayName keeps the long name from before shortening and
                    // uniqueness.
                    string signalDisplayName = signalName;
                    string signalWarning = string.Empty;

                    // The shortened name keeps the numbered suffix, so numbering survives
                    // shortening; each over-long name adds its own frame warning.
                    if (signalName.Length > 54)
                    {
                        string signalName_new = ShortenName(instanceIpduName, signalName_prefix, suffix, 54);
                        signalWarning = string.Format(ErrorMessages.PreventLongerNameThanNChars, 54.ToString(), signalName, signalName_new);
                        channelMetaInfo.AddFrameError(messageId, signalWarning, ErrorSeverity.Warning);
                        signalName = signalName_new;
                    }
                    signalName = this.MakeSignalNameUnique(signalName, signalsInFrame, channelMetaInfo);
                    // Unlike the SecOC creator, this method appends each name to signalsInFrame,
                    // so later bytes and later calls see it when names are made unique.
                    signalsInFrame.Add(signalName);
                    Structure signalStruct = factory.CreateStructure(StructureTypes.Signal);
                    channelMetaInfo.SignalAdded(signalName);
                    signalStruct.AddElement(new StringAttribute("Name", signalName));
                    signalStruct.AddElement(new StringAttribute("DisplayName", signalDisplayName));
                    signalStruct.AddElement(new StringAttribute("comment", comments));
                    // Raw signals are little endian, and their start bits rise by 8 per byte from
                    // normStartBit.
                    signalStruct.AddElement(new IntAttribute("Length", 8));
                    signalStruct.AddElement(new StringAttribute("Mode", string.Empty));
                    signalStruct.AddElement(GetEndianessAttribute(EEndianness.LittleEndian));
                    signalStruct.AddElement(new IntAttribute("Sign", 1));
                    signalStruct.AddElement(new StringAttribute("Unit", string.Empty));
                    signalStruct.AddElement(new DoubleAttribute("Scale", 1));
                    signalStruct.AddElement(new DoubleAttribute("Offset", 0));
                    signalStruct.AddElement(new DoubleAttribute("MinValue", 0));
                    signalStruct.AddElement(new DoubleAttribute("MaxValue", 255));
                    // Example: with normStartBit 0, byte signals start at 0, 8 and 16.
                    signalStruct.AddElement(new IntAttribute("StartBit", (normStartBit + (signalCount * 8))));
                    // The same receiver attribute instance is shared by every raw signal of this
                    // IPDU.
                    signalStruct.AddElement(receivingNodes);
                    message.AddListElement(signalStruct);

                    // add Signal info to the Exported Signals list
                    GeneratedSignal gSignal = new GeneratedSignal() { ShortName = signalName, BitLength = 8 };
                    exportedSignals.Add(new SignalDataStruct(signalName, gSignal, messageId));

                    // progress bar is used to show progress of data import (need to call, cross-platform support)
                    AdvanceStatusBar(signalStruct);
                }

                // generate signal for the remaining last bits
                if (bitLengthOfLastSignal > 0)
                {
                    // The remainder signal takes the next number after the whole bytes; with 20
                    // bits it is _3.
                    string suffix = "_" + signalName_suffix + "_" + (numberOfSignals + 1).ToString();
                    string signalName = signalName_prefix + instanceIpduName + suffix;
                    string signalDisplayName = signalName;
                    string signalWarning = string.Empty;

                    if (signalName.Length > 54)
                    {
                        string signalName_new = ShortenName(instanceIpduName, signalName_prefix, suffix, 54);
                        signalWarning = string.Format(ErrorMessages.PreventLongerNameThanNChars, 54.ToString(), signalName, signalName_new);
                        channelMetaInfo.AddFrameError(messageId, signalWarning, ErrorSeverity.Warning);
                        signalName = signalName_new;
                    }
                    signalName = this.MakeSignalNameUnique(signalName, signalsInFrame, channelMetaInfo);
                    signalsInFrame.Add(signalName);
                    Structure signalStruct = factory.CreateStructure(StructureTypes.Signal);
                    channelMetaInfo.SignalAdded(signalName);
                    signalStruct.AddElement(new StringAttribute("Name", signalName));
                    signalStruct.AddElement(new StringAttribute("DisplayName", signalDisplayName));
                    signalStruct.AddElement(new StringAttribute("comment", comments));
                    signalStruct.AddElement(new IntAttribute("Length", bitLengthOfLastSignal));
                    signalStruct.AddElement(new StringAttribute("Mode", string.Empty));
                    signalStruct.AddElement(GetEndianessAttribute(EEndianness.LittleEndian));
                    signalStruct.AddElement(new IntAttribute("Sign", 1));
                    signalStruct.AddElement(new StringAttribute("Unit", string.Empty));
                    signalStruct.AddElement(new DoubleAttribute("Scale", 1));
                    signalStruct.AddElement(new DoubleAttribute("Offset", 0));
                    signalStruct.AddElement(new DoubleAttribute("MinValue", 0));
                    // The maximum is 2^n - 1 for n leftover bits; 4 bits give 15.
                    signalStruct.AddElement(new DoubleAttribute("MaxValue", (Math.Pow(2, bitLengthOfLastSignal) - 1)));
                    // Placed right after the last whole byte; with 20 bits and normStartBit 0 it
                    // starts at 16.
                    signalStruct.AddElement(new IntAttribute("StartBit", (normStartBit + (numberOfSignals * 8))));
                    signalStruct.AddElement(receivingNodes);
                    message.AddListElement(signalStruct);

                    // add Signal info to the Exported Signals list
                    GeneratedSignal gSignal = new GeneratedSignal() { ShortName = signalName, BitLength = bitLengthOfLastSignal };
                    exportedSignals.Add(new SignalDataStruct(signalName, gSignal, messageId));

                    // progress bar is used to show progress of data import (need to call, cross-platform support)
                    AdvanceStatusBar(signalStruct);
                }
            }

            // The warning is added even when signals were created. The count includes the
            // remainder signal, so 20 bits report 3, and a null instanceIPDU passes a null name
            // with 0.
            channelMetaInfo.AddFrameError(messageId, string.Format(ErrorMessages.NoSignalsDefined, instanceIPDU?.ShortName, (bitLengthOfLastSignal > 0 ? numberOfSignals + 1 : numberOfSignals)), ErrorSeverity.Warning);
            // Always null; the created signals reach the caller only through message,
            // signalsInFrame and exportedSignals.
            return null;
        }
    }
}
