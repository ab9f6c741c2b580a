/*
 * Turns bus description objects into the structures written to a generated M file, and supplies
 * helpers for that output. ProcessCryptographicIpdu takes a secured IPDU and checks the IPDU it
 * protects. Depending on whether that payload is a standard, multiplexed or container IPDU, it
 * adds SecOC signals and SecOC data to the given message structure and records warnings or errors
 * on the channel meta info. The attribute helpers map each known attribute to a data type, a
 * target structure type and a default value, while the file-writing helpers fill embedded header
 * and footer templates, with the footer carrying per-channel bus data info. The remaining helpers
 * compute CAN identifiers with flag bits, ECU lists from frame ports, endianness layout codes and
 * the signedness of a signal data type, and AdvanceStatusBar shares a counter with
 * ResetStatusBarCount.
 */
using dSPACE.Common.BusData.Importer.Interfaces;
using dSPACE.Common.BusData.Model.Interfaces;
using SynoBex.MStructure;
using SynoBex.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace SynoBex
{
    partial class MMDataGenerator
    {
        /// <summary>
        /// Adds SecOC signals and data for one secured IPDU to message, choosing the path by the
        /// runtime type of the payload IPDU, and reports every problem through channelMetaInfo.
        /// Every path returns null, so callers get the result only through the changes made to
        /// message, channelMetaInfo, messageName and the generator's _mmData. messageName is passed
        /// by ref because the container path may shorten it, and the caller then sees the shortened
        /// name.
        /// </summary>
        private List<Structure> ProcessCryptographicIpdu(IFrame messageElement, ref string messageName, ISecuredIPDU securedIpdu, Structure message, long messageIdentifier, string FrameMessageName, long FrameMessageIdentifier, IFrameTriggering usedFrameTriggering, ChannelMetaInfo channelMetaInfo, List<string> signalsInFrame, IIPDUInstance securedIpduInstance, StringCellArrayAttribute receivingNodes, List<IMStructElement> containedIPduMessageStructs, bool brsActive, bool securedIPDUisContained, IContainerIPDU containerIpdu)
        {
            // The payload check comes first, so a secured IPDU without payload gets none of the
            // checks below, only the warning in the else branch.
            if (securedIpdu.Payload != null) //A secured IPDU has to have a referenced IPDU
            {
                IIPDU referencedIpdu = securedIpdu.Payload.IPDU; //Get referenced IPDU

                // Authentication data is processed unless AuthInfoTxLength is explicitly set to
                // zero; an unset length keeps it on. When it is off, the standard path still adds
                // E2E protection data, and the container path still sets names and runs its header
                // checks, but no SecOC signals or data are added anywhere.
                bool processAuthInfo = true;
                if (securedIpdu.AuthInfoTxLength_isSet && securedIpdu.AuthInfoTxLength == 0)
                {
                    processAuthInfo = false;
                    // The warning is attached to this frame identifier and processing continues,
                    // so data that does not depend on the authentication info can still be added.
                    channelMetaInfo.AddFrameError(
                        messageIdentifier,
                        String.Format(ErrorMessages.AuthInfoTxLengthSetToZero), ErrorSeverity.Warning);

                }
                //Get datatype of the IPDU to distuingish the mapping method (e.g. standard IPDU, multiplexed IPDU, containers with dynamic or static layout)
                if (referencedIpdu is IStandardIPDU)
                {
                    IStandardIPDU standardReferencedIpdu = (IStandardIPDU)referencedIpdu;

                    // Only the presence of the header setting is checked, not its value, and the
                    // IPDU is still processed after the warning.
                    if (securedIpdu.UseSecuredPduHeader_isSet)//In case of a standard IPDU(or a multiplexed IPDU) securing with a header is not supported
                    {
                        channelMetaInfo.AddFrameError(
                            messageIdentifier,
                            String.Format(ErrorMessages.SecureHeaderOnNonDynamicContainerIPDU, securedIpdu.ShortName), ErrorSeverity.Warning);
                    }

                    // E2E Protection data for Standard IPDU
                    AddE2EProtectionDataForStandardIPDU(message, messageName, messageIdentifier, standardReferencedIpdu, securedIpduInstance, channelMetaInfo);

                    if (processAuthInfo)
                    {
                        // With no IPDU instances of its own, the payload's identifier is derived
                        // with the secured IPDU instance and the enclosing frame's name and
                        // identifier; this requires usedFrameTriggering to be a CAN frame
                        // triggering, or the cast throws InvalidCastException. Otherwise the
                        // four-argument overload is used, which receives neither the frame name
                        // nor the frame identifier.
                        long authPduMessageIdentifier = 0;
                        //because some vendors use reference chains to integrate IPDUs into >a< frame (temperorily use same frame for all instances of one IPDU)
                        //first try to extract IPDU trigger directly from the IPDU instance, if unsuccessful the original iPDU trigger is used
                        if (referencedIpdu.IPDUInstances.Count == 0)
                        {
                            authPduMessageIdentifier = GetAuthenticIpduMessageIdentifier(referencedIpdu, securedIpdu, securedIpduInstance, (ICANFrameTriggering)usedFrameTriggering, FrameMessageName, FrameMessageIdentifier, channelMetaInfo);
                        }
                        else
                        {
                            authPduMessageIdentifier = GetAuthenticIpduMessageIdentifier(referencedIpdu, securedIpdu, usedFrameTriggering, channelMetaInfo);
                        }


                        // The count is taken before CreateCryptographicSecOCSignals receives the
                        // same list, and it is handed to AddSecOcDataForIPDU separately from the
                        // list itself.
                        int numberOfSignalsInFrame = signalsInFrame.Count();
                        message.AddListElement(CreateCryptographicSecOCSignals(message, standardReferencedIpdu, securedIpdu, securedIpduInstance, messageIdentifier, receivingNodes, channelMetaInfo, signalsInFrame, false));
                        AddSecOcDataForIPDU(message, messageName, standardReferencedIpdu, securedIpdu, securedIpduInstance, usedFrameTriggering, containerIpdu, channelMetaInfo, signalsInFrame, numberOfSignalsInFrame, authPduMessageIdentifier, _mmData);
                    }

                }
                else if (referencedIpdu is IMultiplexedIPDU)
                {
                    // Same header check as in the standard branch, but multiplexed payloads get no
                    // E2E protection data.
                    if (securedIpdu.UseSecuredPduHeader_isSet)//In case of a standard IPDU(or a multiplexed IPDU) securing with a header is not supported
                    {
                        channelMetaInfo.AddFrameError(
                            messageIdentifier,
                            String.Format(ErrorMessages.SecureHeaderOnNonDynamicContainerIPDU, securedIpdu.ShortName), ErrorSeverity.Warning);
                    }
                    IMultiplexedIPDU referencedMultiplexedIpdu = (IMultiplexedIPDU)referencedIpdu;

                    if (processAuthInfo)
                    {
                        int numberOfSignalsInFrame = signalsInFrame.Count();
                        long authPduMessageIdentifier = 0;

                        // Same identifier choice as in the standard branch, including the CAN
                        // frame triggering cast when the payload has no instances.
                        if (referencedIpdu.IPDUInstances.Count == 0)
                        {
                            authPduMessageIdentifier = GetAuthenticIpduMessageIdentifier(referencedIpdu, securedIpdu, securedIpduInstance, (ICANFrameTriggering)usedFrameTriggering, FrameMessageName, FrameMessageIdentifier, channelMetaInfo);
                        }
                        else
                        {
                            authPduMessageIdentifier = GetAuthenticIpduMessageIdentifier(referencedIpdu, securedIpdu, usedFrameTriggering, channelMetaInfo);
                        }

                        message.AddListElement(CreateCryptographicSecOCSignals(message, referencedMultiplexedIpdu, securedIpdu, securedIpduInstance, messageIdentifier, receivingNodes, channelMetaInfo, signalsInFrame, false));
                        AddSecOcDataForIPDU(message, messageName, referencedMultiplexedIpdu, securedIpdu, securedIpduInstance, usedFrameTriggering, containerIpdu, channelMetaInfo, signalsInFrame, numberOfSignalsInFrame, authPduMessageIdentifier, _mmData);

                    }
                }
                else if (referencedIpdu is IContainerIPDU)
                {
                    // A secured IPDU that sits inside a container may not itself protect a
                    // container; that combination only produces the warning in the else branch.
                    if (!securedIPDUisContained)
                    {
                        IContainerIPDU referencedContainerIpdu = (IContainerIPDU)referencedIpdu;

                        // DisplayName keeps the full name, while Name below may be shortened.
                        // Example: with a name one character over MAX_NAME_LENGTH, DisplayName
                        // holds the original, Name holds the ShortenName result, and the warning
                        // lists both.
                        message.AddElement(new StringAttribute("DisplayName", messageName));
                        if (messageName.Length > MAX_NAME_LENGTH)
                        {
                            string shortenedName = ShortenName(messageName, String.Empty, String.Empty, MAX_NAME_LENGTH);
                            // String exceeds maximum length
                            channelMetaInfo.AddFrameError(
                                messageIdentifier,
                                String.Format(Properties.ErrorMessages.PreventMessageNamesLongerThan,
                                            MAX_NAME_LENGTH.ToString(), 
                                            messageName, shortenedName),
                                ErrorSeverity.Warning);
                            messageName = shortenedName;
                        }
                        message.AddElement(new StringAttribute("Name", messageName));
                        // Keeps the channel meta info's name for this frame identifier in step
                        // with the Name attribute just written.
                        channelMetaInfo.FrameUpdateName(messageName, messageIdentifier);

                        // A container with NO_HEADER does not support the secured header; the
                        // setting only produces a warning, and processing continues as for a
                        // standard payload.
                        if (referencedContainerIpdu.HeaderType_isSet && referencedContainerIpdu.HeaderType == EContainerIPDUHeaderType.NO_HEADER)
                        {
                            if (securedIpdu.UseSecuredPduHeader_isSet)
                            {
                                channelMetaInfo.AddFrameError(
                                   messageIdentifier,
                                   String.Format(ErrorMessages.SecureHeaderOnNonDynamicContainerIPDU, securedIpdu.ShortName), ErrorSeverity.Warning);
                            }

                            if (processAuthInfo)
                            {
                                // Unlike the standard and multiplexed branches, no IPDUInstances
                                // check is made here; the container paths always use the
                                // four-argument overload.
                                long authPduMessageIdentifier = GetAuthenticIpduMessageIdentifier(referencedIpdu, securedIpdu, usedFrameTriggering, channelMetaInfo);
                                message.AddListElement(CreateCryptographicSecOCSignals(message, referencedContainerIpdu, securedIpdu, securedIpduInstance, messageIdentifier, receivingNodes, channelMetaInfo, signalsInFrame, false));
                                AddSecOcDataForIPDU(message, messageName, referencedContainerIpdu, securedIpdu, securedIpduInstance, usedFrameTriggering, containerIpdu, channelMetaInfo, signalsInFrame, signalsInFrame.Count(), authPduMessageIdentifier, _mmData);
                            }
                        }
                        else if (referencedContainerIpdu.HeaderType_isSet)
                        {
                            //The secured IPDU has to contain a header in order to use this IPDU to store the required information for SecOC
                            if (securedIpdu.UseSecuredPduHeader_isSet)
                            {
                                // A header setting whose bit length comes out as zero
                                // (DYNAMIC_LENGTH or any value GetSecuredHeaderBitLength does not
                                // list) cannot carry the SecOC information, so the secured IPDU is
                                // dropped with a warning.
                                if (GetSecuredHeaderBitLength(securedIpdu) == 0)
                                {
                                    channelMetaInfo.AddFrameError(
                                       messageIdentifier,
                                       String.Format(ErrorMessages.SecuringDynamicContainer_NO_HEADER, referencedContainerIpdu.ShortName), ErrorSeverity.Warning);
                                    return null;
                                }
                            }
                            else
                            {
                                // Without a secured header the SecOC data has nowhere to go. The
                                // issue is raised to Error only when the secured IPDU is
                                // explicitly marked as a cryptographic IPDU, otherwise it stays a
                                // warning, and in both cases processing stops.
                                if (securedIpdu.UseAsCryptographicIPdu_isSet && securedIpdu.UseAsCryptographicIPdu)
                                {
                                    channelMetaInfo.AddFrameError(
                                       messageIdentifier,
                                       String.Format(ErrorMessages.SecuringDynamicContainer_NO_HEADER, referencedContainerIpdu.ShortName), ErrorSeverity.Error);
                                }
                                else
                                {
                                    channelMetaInfo.AddFrameError(
                                       messageIdentifier,
                                       String.Format(ErrorMessages.SecuringDynamicContainer_NO_HEADER, referencedContainerIpdu.ShortName), ErrorSeverity.Warning);
                                }
                                
                                return null;
                            }

                            // Passing true tells CreateCryptographicSecOCSignals that this
                            // container carries a header; on this path the signals are created
                            // before the authentic IPDU identifier is fetched.
                            if (processAuthInfo)
                            {
                                /// container IPDU contains a header and can therefor be used to store SecOC information
                                message.AddListElement(CreateCryptographicSecOCSignals(message, referencedContainerIpdu, securedIpdu, securedIpduInstance, messageIdentifier, receivingNodes, channelMetaInfo, signalsInFrame, true));
                                long authPduMessageIdentifier = GetAuthenticIpduMessageIdentifier(referencedIpdu, securedIpdu, usedFrameTriggering, channelMetaInfo);
                                AddSecOcDataForIPDU(message, messageName, referencedContainerIpdu, securedIpdu, securedIpduInstance, usedFrameTriggering, containerIpdu, channelMetaInfo, signalsInFrame, signalsInFrame.Count(), authPduMessageIdentifier, _mmData);
                            }
                        }
                        else if (!referencedContainerIpdu.HeaderType_isSet)
                        {
                            // Without a HeaderType the container layout cannot be classified, so
                            // this is reported as an Error and nothing is added.
                            channelMetaInfo.AddFrameError(
                                    messageIdentifier,
                                    String.Format(ErrorMessages.ContainerIpdu_HeaderType_Missing, referencedContainerIpdu.ShortName),
                                    ErrorSeverity.Error);
                        }

                    }
                    else
                    {
                        channelMetaInfo.AddFrameError(
                                   messageIdentifier,
                                   String.Format(ErrorMessages.ContainerIpdu_ReferencesContainerIpdu,
                                                 messageName, securedIpdu.ShortName),
                                   ErrorSeverity.Warning);
                    }
                }
                else
                {
                    // Any other payload type is not mapped; the secured IPDU is skipped with a
                    // warning naming both IPDUs.
                    channelMetaInfo.AddFrameError(
                    messageIdentifier,
                    String.Format(ErrorMessages.SecuredIPDUWithUnsupportedAuthIPDUFormat,
                                  securedIpdu.ShortName,referencedIpdu.ShortName),
                    ErrorSeverity.Warning);

                }
                // Every branch that does not return early ends here, and like the early returns it
                // yields null.
                return null;
            }
            else
            {
                channelMetaInfo.AddFrameError(
                    messageIdentifier,
                    String.Format(
                    ErrorMessages.AuthIPDUInSecIPDUNotSet,
                    securedIpdu.ShortName),
                    ErrorSeverity.Warning);
            }

            return null;
        }

        #region File Writing Helpers

        /// <summary>
        /// Copies the embedded header template into writer after replacing its placeholders with
        /// the file name, path and auxiliary file name. Each Replace substitutes all occurrences,
        /// and a placeholder absent from the template is simply left alone.
        /// </summary>
        private void WriteHeader(System.IO.StreamWriter writer,
                                                string mFileName,
                                                string mFilePath, string mAuxFileName)
        {
            // GetManifestResourceStream returns null when the resource is missing, which makes the
            // StreamReader constructor throw ArgumentNullException; catching it means a missing
            // template writes nothing instead of aborting generation. The using declaration
            // disposes the reader when the try block ends.
            try
            {
                using StreamReader headerReader = new StreamReader(GetType().Assembly.GetManifestResourceStream(
                    "SynoBex.MFileStubs.evrolia4CanMM_header.m"));
                string header = headerReader.ReadToEnd();
                header = header.Replace("%--FILE_NAME--", mFileName);
                header = header.Replace("%--FILE_PATH--", mFilePath);
                header = header.Replace("%--FILE_PATH_AUX--", mAuxFileName);
                writer.Write(header);
            }
            catch (ArgumentNullException)
            {

            }
        }

        /// <summary>
        /// Writes the embedded footer template with the bus data size placeholder replaced by the
        /// text GetBusDataMetaInfo builds. The footer reflects channelMetaInfoList as it is at call
        /// time, so channels added afterwards are not included.
        /// </summary>
        private void WriteFooter(System.IO.StreamWriter writer)
        {
            // As in WriteHeader, a missing resource leads to ArgumentNullException, which is
            // swallowed and leaves the footer out.
            try
            {
                using StreamReader footerReader = new StreamReader(GetType().Assembly.GetManifestResourceStream(
                    "SynoBex.MFileStubs.evrolia4CanMM_footer.m"));
                string footer = footerReader.ReadToEnd();
                // Create Busdata Meta Info
                footer = footer.Replace("%--BUSDATA_SIZE--", GetBusDataMetaInfo());
                writer.Write(footer);
            }
            catch (ArgumentNullException)
            {

            }
        }

        /// <summary>
        /// Encapsulates all resetting functions
        /// </summary>
        private void ResetStatusBarCount()
        {
            // Starts a new count, so the next AdvanceStatusBar call is counted as the first.
            statusBarCount = 0;
        }

        /// <summary>
        /// Counts calls and adds a wait bar update line to mStructElement on every fifth call, then
        /// restarts the count. Example: starting from zero, calls one to four add nothing, call
        /// five adds the line, and call ten adds it again. The counter is shared by all elements,
        /// so calls made for different elements add up together.
        /// </summary>
        private void AdvanceStatusBar(ComplexElement mStructElement)
        { 
             statusBarCount++;
             if (statusBarCount == 5)
             {
                 mStructElement.AddElement(new TextElement("OPTS = i_waitbar2(OPTS);"));
                 statusBarCount = 0;
             }
        }

        #endregion

        #region Generate DefinedAttributeStructs

        /// <summary>
        /// Maps a known attribute to its type name and to the structure type it applies to, and
        /// builds an AttrDefine structure holding the attribute name, the type name and the
        /// structure type as an int. Unknown attributes return null, so callers must skip null
        /// results. CreateAttributeDefault keeps a matching attribute list, so an attribute missing
        /// from either method gets no definition or no default.
        /// </summary>
        private IMStructElement CreateAttributeDefinition(DefinedAttributeStruct attributeInfo)
        {
            StringBuilder attributeTypes = new StringBuilder(String.Empty);
            StructureTypes structureType;

            // Only GenSigStartValue and GenSigErrorValue apply to signals; every other listed
            // attribute applies to messages.
            if (attributeInfo.attribute == Attributes.GenMsgCycleTime)
            {
                attributeTypes.Append(DataTypes.FLOAT.ToString());
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.GenMsgCycleTimeActive)
            {
                attributeTypes.Append(DataTypes.FLOAT.ToString());
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.GenMsgDelayTime)
            {
                attributeTypes.Append(DataTypes.FLOAT.ToString());
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.GenMsgSendType)
            {
                attributeTypes.Append(DataTypes.STRING.ToString());
                structureType = StructureTypes.Message;
            }
            
            else if (attributeInfo.attribute == Attributes.GenMsgUpdateTime)
            {
                attributeTypes.Append(DataTypes.FLOAT.ToString());
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.GenMsgStartValue)
            {
                attributeTypes.Append(DataTypes.STRING.ToString());
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.GenMsgBaseTime)
            {
                attributeTypes.Append(DataTypes.FLOAT.ToString());
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.GenMsgUpdateNum)
            {
                attributeTypes.Append(DataTypes.INT.ToString());
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.GenSigStartValue)
            {
                attributeTypes.Append(DataTypes.FLOAT.ToString());
                structureType = StructureTypes.Signal;
            }
            
            else if (attributeInfo.attribute == Attributes.VFrameFormat)
            {
                attributeTypes.Append(DataTypes.STRING.ToString());
                structureType = StructureTypes.Message;
            }
            
            else if (attributeInfo.attribute == Attributes.CANFD_BRS)
            {
                attributeTypes.Append(DataTypes.INT.ToString());
                structureType = StructureTypes.Message;
            }
            
            else if (attributeInfo.attribute == Attributes.GenSigErrorValue)
            {
                attributeTypes.Append(DataTypes.STRING.ToString());
                structureType = StructureTypes.Signal;
            }

            else if (attributeInfo.attribute == Attributes.ContainerTimeout)
            {
                // Append(object) boxes the enum and calls its ToString, so this yields the same
                // member name as the explicit ToString calls above.
                attributeTypes.Append(DataTypes.FLOAT);
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.ContainerIPduTrigger)
            {
                attributeTypes.Append(DataTypes.STRING);
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.ContainerIPduHeaderType)
            {
                attributeTypes.Append(DataTypes.STRING);
                structureType = StructureTypes.Message;
            }
            
            else if (attributeInfo.attribute == Attributes.ContainerIPduHeaderByteOrder)
            {
                attributeTypes.Append(DataTypes.STRING);
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.ContainerIPduThresholdSize)
            {
                attributeTypes.Append(DataTypes.INT);
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.dSPACEIsContainedIPdu)
            {
                attributeTypes.Append(DataTypes.INT);
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.dSPACEIsContainerIPdu)
            {
                attributeTypes.Append(DataTypes.INT);
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.ContainedIPduCollectionSemantics)
            {
                attributeTypes.Append(DataTypes.STRING);
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.ContainedIPduTimeout)
            {
                attributeTypes.Append(DataTypes.FLOAT);
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.PduCollectionTrigger)
            {
                attributeTypes.Append(DataTypes.STRING);
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.IPduContainerFrameMapping)
            {
                attributeTypes.Append(DataTypes.INT);
                structureType = StructureTypes.Message;
            }

            else if (attributeInfo.attribute == Attributes.ContainerUnusedBitPattern)
            {
                attributeTypes.Append(DataTypes.INT);
                structureType = StructureTypes.Message;
            }
            
            else if (attributeInfo.attribute == Attributes.ContainedIPduUpdateIndicationBitPosition)
            {
                attributeTypes.Append(DataTypes.INT);
                structureType = StructureTypes.Message;
            }
            
            else if (attributeInfo.attribute == Attributes.ContainedIPduOffset)
            {
                attributeTypes.Append(DataTypes.INT);
                structureType = StructureTypes.Message;
            }

            else
                return null; // no AttrType specific to this attribute was found!!

            string attributeType = attributeTypes.ToString();

            Structure definitionWithoutValues = factory.CreateStructure(StructureTypes.AttrDefine);

            definitionWithoutValues.AddElement(new StringAttribute("AttrName", attributeInfo.name));
            definitionWithoutValues.AddElement(new StringAttribute("AttrType", attributeType));
            // The enum is stored as its integer value, so renumbering StructureTypes changes the
            // generated output.
            definitionWithoutValues.AddElement(new IntAttribute("Type", (int)structureType));

            return definitionWithoutValues;
        }

        #endregion

        #region Generate Defined Attribute with values

        /// <summary>
        /// Creates one m struct for an attribute, which contains the name of the type and the default value
        /// </summary>
        /// <returns></returns>
        private IMStructElement CreateAttributeDefault(DefinedAttributeStruct attributeInfo)
        {
            // Each branch sets the type and, where the default is not zero or empty, the matching
            // value; all other values keep the zero and empty-string initial values below. The
            // switch at the end writes only the value that matches the type, so a value assigned
            // to a variable of another type is never written.
            DataTypes attributeType;

            string stringValue = string.Empty;
            int intValue = 0;
            double doubleValue = 0;

            if (attributeInfo.attribute == Attributes.GenMsgCycleTime)
                attributeType = DataTypes.FLOAT;

            else if (attributeInfo.attribute == Attributes.GenMsgCycleTimeActive)
                attributeType = DataTypes.FLOAT;

            else if (attributeInfo.attribute == Attributes.GenMsgDelayTime)
                attributeType = DataTypes.FLOAT;

            else if (attributeInfo.attribute == Attributes.GenMsgUpdateTime)
                attributeType = DataTypes.FLOAT;

            else if (attributeInfo.attribute == Attributes.GenMsgSendType)
            {
                stringValue = "triggered";
                attributeType = DataTypes.STRING;
            }

            else if (attributeInfo.attribute == Attributes.GenMsgStartValue)
                attributeType = DataTypes.STRING;

            else if (attributeInfo.attribute == Attributes.GenMsgBaseTime)
                attributeType = DataTypes.FLOAT;

            else if (attributeInfo.attribute == Attributes.GenMsgUpdateNum)
                attributeType = DataTypes.INT;

            else if (attributeInfo.attribute == Attributes.GenSigStartValue)
            {
                attributeType = DataTypes.FLOAT;
            }

            else if (attributeInfo.attribute == Attributes.GenSigErrorValue)
                attributeType = DataTypes.STRING;
            
            else if (attributeInfo.attribute == Attributes.VFrameFormat)
            {
                stringValue = "StandardCAN";
                attributeType = DataTypes.STRING;
            }

            else if (attributeInfo.attribute == Attributes.CANFD_BRS)
            {
                intValue = 1;
                attributeType = DataTypes.INT;
            }

            else if (attributeInfo.attribute == Attributes.ContainerTimeout)
            {
                // FLOAT defaults reach the output through doubleValue, so -1 is written as
                // DefaultDoubleValue.
                doubleValue = -1;
                attributeType = DataTypes.FLOAT;
            }

            else if (attributeInfo.attribute == Attributes.ContainerIPduTrigger)
            {
                stringValue = "DEFAULT_TRIGGER";
                attributeType = DataTypes.STRING;
            }

            else if (attributeInfo.attribute == Attributes.ContainerIPduHeaderType)
            {
                stringValue = "";
                attributeType = DataTypes.STRING;
            }

            else if (attributeInfo.attribute == Attributes.ContainerIPduHeaderByteOrder)
            {
                // The default stores the enum member name as text, not the LayoutType code that
                // GetEndianessAttribute produces.
                stringValue = EEndianness.INTEL.ToString();
                attributeType = DataTypes.STRING;
            }

            else if (attributeInfo.attribute == Attributes.ContainerIPduThresholdSize)
            {
                // 0xFFFF is 65535.
                intValue = 0xFFFF;
                attributeType = DataTypes.INT;
            }

            else if (attributeInfo.attribute == Attributes.dSPACEIsContainedIPdu)
            {
                // The type is INT, so the output takes intValue rather than this doubleValue; both
                // are zero, so the written default is 0.
                doubleValue = 0;
                attributeType = DataTypes.INT;
            }

            else if (attributeInfo.attribute == Attributes.dSPACEIsContainerIPdu)
            {
                doubleValue = 0;
                attributeType = DataTypes.INT;
            }

            else if (attributeInfo.attribute == Attributes.ContainedIPduCollectionSemantics)
            {
                stringValue = "QUEUED";
                attributeType = DataTypes.STRING;
            }

            else if (attributeInfo.attribute == Attributes.ContainedIPduTimeout)
            {
                doubleValue = -1;
                attributeType = DataTypes.FLOAT;
            }

            else if (attributeInfo.attribute == Attributes.PduCollectionTrigger)
            {
                stringValue = "TRIGGER_ALWAYS";
                attributeType = DataTypes.STRING;
            }

            else if (attributeInfo.attribute == Attributes.IPduContainerFrameMapping)
            {
                intValue = -1;
                attributeType = DataTypes.INT;
            }

            else if (attributeInfo.attribute == Attributes.ContainerUnusedBitPattern)
            {
                intValue = -1;
                attributeType = DataTypes.INT;
            }

            else if (attributeInfo.attribute == Attributes.ContainedIPduUpdateIndicationBitPosition)
            {
                intValue = -1;
                attributeType = DataTypes.INT;
            }

            else if (attributeInfo.attribute == Attributes.ContainedIPduOffset)
            {
                intValue = -1;
                attributeType = DataTypes.INT;
            }
            else
                return null; // no Attribute Default Value specific to this attribute was found!!

            Structure defaultAttribute = factory.CreateStructure(StructureTypes.AttrDefault);

            defaultAttribute.AddElement(new StringAttribute("Name", attributeInfo.name));
            // VarType holds the DataTypes value as an int.
            defaultAttribute.AddElement(new IntAttribute("VarType", (int)attributeType));

            // FLOAT writes doubleValue, STRING writes stringValue, and every other type, which is
            // INT for the listed attributes, writes intValue. Example: CANFD_BRS gives VarType INT
            // and DefaultIntValue 1.
            switch (attributeType)
            {
                case DataTypes.FLOAT:
                    defaultAttribute.AddElement(new DoubleAttribute("DefaultDoubleValue", doubleValue));
                    break;
                case DataTypes.STRING:
                    defaultAttribute.AddElement(new StringAttribute("DefaultCharValue", stringValue));
                    break;
                default:
                    defaultAttribute.AddElement(new IntAttribute("DefaultIntValue", intValue));
                    break;
            }

            return defaultAttribute;
        }

        #endregion

        #region Create Custom Attribute Values

        /// <summary>
        /// Returns the length of the secure header in bit
        /// </summary>
        /// <returns></returns>
        private int GetSecuredHeaderBitLength(ISecuredIPDU securedIPDU)
        {
            // Maps the secured header setting to a bit length: DYNAMIC_LENGTH and any value not
            // listed give 0, and the other three give 8, 16 or 32. ProcessCryptographicIpdu treats
            // 0 as no usable header. The value is read even when UseSecuredPduHeader_isSet is
            // false, so callers check that flag first.
            int secOCAuthHeaderBitLength = 0;
            switch (securedIPDU.UseSecuredPduHeader)
            {
                case ESecuredPduHeader.DYNAMIC_LENGTH:
                    secOCAuthHeaderBitLength = 0;
                    break;
                case ESecuredPduHeader.LENGTH_BIT_24_FID_BIT_8:
                    secOCAuthHeaderBitLength = 8;
                    break;
                case ESecuredPduHeader.LENGTH_BIT_16_FID_BIT_16:
                    secOCAuthHeaderBitLength = 16;
                    break;
                case ESecuredPduHeader.LENGTH_BIT_32_FID_BIT_32:
                    secOCAuthHeaderBitLength = 32;
                    break;
            }
            return secOCAuthHeaderBitLength;
        }

        /// <summary>
        /// Returns all ECU of the Sending Nodes
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        private IList<IECU> GetSendingECUS(IFrame frame, ICANFrameTriggering frameTriggering)
        {
            List<IECU> receivingECUList = new List<IECU>();
            // One entry is added per out port, so an ECU connected through several out ports
            // appears several times, and a triggering without out ports gives an empty list.
            foreach (IOutPort outPort in frameTriggering.OutPorts)
            {
                receivingECUList.Add(outPort.ECUConnector.ECU);
            }

            return receivingECUList;
        }
        /// <summary>
        /// Returns all ECU of the Receiving Nodes
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        private IList<IECU> GetReceivingECUS(IFrame frame, ICANFrameTriggering frameTriggering)
        {
            List<IECU> receivingECUList = new List<IECU>();
            // One ECU per in port with duplicates kept; this is the same pattern as
            // GetSendingECUS, using in ports instead of out ports.
            foreach (IInPort inPort in frameTriggering.InPorts)
            {
                receivingECUList.Add(inPort.ECUConnector.ECU);
            }

            return receivingECUList;
        }

        /// <summary>
        /// Builds the text for the footer's bus data placeholder by concatenating each channel's
        /// ToString(counter) in list order, with a 1-based counter. Example: two channels yield the
        /// text for channel 1 followed by the text for channel 2. With no channels, the placeholder
        /// is replaced by an empty busDataSize assignment.
        /// </summary>
        private string GetBusDataMetaInfo()
        {
            StringBuilder busDataInfo = new StringBuilder();
            if (channelMetaInfoList.Count > 0)
            {
                int counter = 1;
                foreach (ChannelMetaInfo channelMetaInfo in channelMetaInfoList)
                {
                    busDataInfo.Append(channelMetaInfo.ToString(counter));
                    counter++;
                }

            }

            else
            {
                busDataInfo.Append("busDataSize = [];");
            }
            return busDataInfo.ToString();

        }

        #endregion

        #region AnalyzerInformationRetriever

        /// <summary>
        /// Returns the CAN identifier with flag bits added: 0x80000000 for extended addressing,
        /// 0x40000000 for CAN FD frame behavior, and 0x20000000 when GetCanBitRateSwitch reports
        /// bit rate switching. Example: identifier 0x123 sent as an extended CAN FD frame with BRS
        /// gives 0xE0000123. With no identifier set, the result is 0 and canIdFound is false.
        /// </summary>
        public long GetCanMessageIdentifier(IFrame messageElement, ICANFrameTriggering canFrameTriggering, out bool canIdFound, ChannelMetaInfo channelMetaInfo)
        {
            long identifier = 0;
            canIdFound = false;

            if (canFrameTriggering.Identifier_isSet)
            {
                // Any exception is swallowed. If the conversion fails, the result stays 0 with
                // canIdFound false; if a later step throws, the flags added so far stay in the
                // result and canIdFound stays true.
                try
                {
                    identifier = System.Convert.ToInt64(canFrameTriggering.Identifier);
                    canIdFound = true;
                    if (canFrameTriggering.ExtendedAddressing_isSet && canFrameTriggering.ExtendedAddressing)
                    {
                        identifier += 0x80000000;
                    }
                    if (canFrameTriggering.CanFrameBehavior == ECanFrameTxBehavior.CAN_FD_FRAMES)
                    {
                        identifier += 0x40000000;

                    }

                    bool canFDEnabled = false;
                    bool brsEnabled = false;

                    // The CAN FD flag above is taken from CanFrameBehavior; from this call only
                    // brsEnabled affects the identifier.
                    GetCanBitRateSwitch(canFrameTriggering, out canFDEnabled, out brsEnabled);

                    if (brsEnabled)
                    {
                        identifier += 0x20000000;
                    }
                }
                catch (Exception)
                {
                    // CANonly => no information will be written;
                }
            }
            return identifier;
        }
        /// <summary>
        /// Adds validation on top of the base overload: an unset identifier, or extended addressing
        /// with identifier 0, forces canIdFound to false and, when messageName is not empty, logs a
        /// global warning. In the second case the returned value still carries the extended flag,
        /// for example 0x80000000 for a classic CAN frame without BRS.
        /// </summary>
        public long GetCanMessageIdentifier(IFrame messageElement, ICANFrameTriggering canFrameTriggering, string messageName, out bool canIdFound, ChannelMetaInfo channelMetaInfo)
        {
            long identifier = GetCanMessageIdentifier(messageElement, canFrameTriggering, out canIdFound, channelMetaInfo);

            if (!canFrameTriggering.Identifier_isSet)
            {
                if (!string.IsNullOrEmpty(messageName))
                {
                    channelMetaInfo.AddGlobalError(String.Format(ErrorMessages.IncorrectCanId, identifier, canFrameTriggering.ExtendedAddressing, messageName), ErrorSeverity.Warning);
                }
                canIdFound = false;
            }
            else if (canFrameTriggering.ExtendedAddressing_isSet && canFrameTriggering.ExtendedAddressing && canFrameTriggering.Identifier == 0)
            {
                if (!string.IsNullOrEmpty(messageName))
                {
                    channelMetaInfo.AddGlobalError(String.Format(ErrorMessages.IncorrectCanId, identifier, canFrameTriggering.ExtendedAddressing, messageName), ErrorSeverity.Warning);
                }
                canIdFound = false;
            }

            return identifier;
        }

        /// <summary>
        /// Creates the m structure element containing the meta data of the file
        /// </summary>
        /// <returns></returns>
        private IMStructElement CreateFileInfo()
        {
            // Always returns a FileInfo structure, but it stays empty unless a data model is
            // loaded, a source file name is known and the bus data adapter returns file
            // information.
            Structure file = new Structure("FileInfo");
            if (dataModel != null && !string.IsNullOrEmpty(sourceFileName))
            {
                // get informations by using the BusDataAdapter
                BusDataAdapter busData = new BusDataAdapter(sourceFileName);
                IBusDataFileInformation fileInfo = busData.GetBusDataFileInformation();
                if (fileInfo != null)
                {
                    EBusFileFormat fileType = busData.GetBusFileFormat();
                    string version = busData.GetBusFileVersion();
                    string support = busData.GetFileSupportInfo().ToString();

                    file.AddElement(new StringAttribute("Name", sourceFileName));
                    file.AddElement(new StringAttribute("Format", fileType.ToString()));
                    file.AddElement(new StringAttribute("Version", version));

                    // The creation time is optional: an IOException only drops the Time field,
                    // while other exceptions from FileInfo are not caught here.
                    try
                    {
                        FileInfo additionalInfo = new FileInfo(sourceFileName);
                        DateTime creationTime = additionalInfo.CreationTime;
                        // DateTime.ToString uses the current culture, so the text format depends
                        // on the machine running the generator.
                        file.AddElement(new StringAttribute("Time", creationTime.ToString()));
                    }
                    catch (IOException)
                    {
                        // no file info
                        // no handling
                    }
                }
            }
            return file;
        }

        /// <summary>
        /// Maps byte order to the LayoutType code: INTEL gives 0, MOTOROLA and OPAQUE both give 1,
        /// and any other value throws ArgumentException, so callers must pass one of these three.
        /// </summary>
        private IMStructElement GetEndianessAttribute(EEndianness endianess)
        {
            if (endianess.Equals(EEndianness.INTEL))
            {
                return new IntAttribute("LayoutType", 0);
            }
            if (endianess.Equals(EEndianness.MOTOROLA))
            {
                return new IntAttribute("LayoutType", 0x1);
            }
            if (endianess.Equals(EEndianness.OPAQUE))
            {
                return new IntAttribute("LayoutType", 0x1);
            }

            else throw (new System.ArgumentException("Endianess '" + endianess.ToString() + "' not known!"));
        }

        /// <summary>
        /// Without a coding, PHYSICAL data types always resolve to UNSIGNED.
        /// </summary>
        private Sign GetSignInformationForSignal(EDataType dataType)
        {
            return GetSignInformationForSignal(dataType, null);
        }

        /// <summary>
        /// Resolves the sign category: unsigned and signed integer types map directly, DOUBLE and
        /// FLOAT map to FLOAT_OR_DOUBLE, and anything unlisted falls back to UNSIGNED.
        /// </summary>
        private Sign GetSignInformationForSignal(EDataType dataType, ICoding coding)
        {
            Sign datatypeSigned = Sign.UNSIGNED;
            switch (dataType)
            {
                case EDataType.UNSIGNED_INT:
                case EDataType.UNSIGNED_LONG:
                case EDataType.UNSIGNED_SHORT:
                case EDataType.UNSIGNED_VENUM:
                    datatypeSigned = Sign.UNSIGNED;
                    break;
                case EDataType.SIGNED_INT:
                case EDataType.SIGNED_LONG:
                case EDataType.SIGNED_SHORT:
                case EDataType.SIGNED_VENUM:
                    datatypeSigned = Sign.SIGNED;
                    break;
                // For physical values the sign comes from the first internal scale constraint that
                // has a lower limit: a negative limit means SIGNED, otherwise UNSIGNED. Example:
                // LowerLimit -40 gives SIGNED, LowerLimit 0 gives UNSIGNED, and with no such
                // constraint the initial UNSIGNED stays.
                case EDataType.PHYSICAL:
                    if (coding != null)
                    {
                        foreach (IScaleConstraint scaleConstraint in coding.InternalConstraints)
                        {
                            if (scaleConstraint.ValidityType_isSet && scaleConstraint.ValidityType == EScaleConstraintValidityType.INTERNAL
                                && scaleConstraint.LowerLimit_isSet)
                            {
                                if (scaleConstraint.LowerLimit < 0)
                                {
                                    datatypeSigned = Sign.SIGNED;
                                    // This break leaves the foreach, not the switch, so only the
                                    // first matching constraint counts; the break after the loop
                                    // then leaves the switch.
                                    break;
                                }

                                datatypeSigned = Sign.UNSIGNED;
                                break;

                            }
                        }
                    }
                    break;
                case EDataType.DOUBLE:
                case EDataType.FLOAT:
                    datatypeSigned = Sign.FLOAT_OR_DOUBLE;
                    break;
                default:
                    datatypeSigned = Sign.UNSIGNED;
                    break;
            }

            return datatypeSigned;
        }

        #endregion
    
    }
}
