using dSPACE.Common.BusData.Model.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using SynoBex.MStructure;
using SynoBex.Properties;

namespace SynoBex
{
    /// <summary>
    /// This class takes the rtican raw export (CanMM.xml), adds extra signals or messages and generates the final CanMM.xml. 
    /// </summary>
    internal partial class MMDataGenerator
    {
        #region E2E - authentic/secured IPDU
        /// <summary>
        /// Returns the contained Message Identifier in case the authentic IPDU is carried in a secured IPDU
        /// 
        /// 4.11.3 e) Value 1 sets up a transfer of the cryptographic authenticator to the CPDU. The Canlder of the MCPDU is modified to take into account the override necessary for the MCPDU.To set up such a transmission, the secured PDU must have a frame triggering in the same physical ECU (channel) as the authentic PDU. The ECU must have frame triggerings for CryptographicIPdu contained in the secured PDU. All Frame triggerings of the authentic Pdu must occur only once per signal in the C - Structure.Otherwise, the identifier cannot be assigned.
        /// </summary>
        /// <param name="authenticIpdu"></param>
        /// <param name="usedFrameTriggering"></param>
        /// <returns></returns>
        private long GetAuthenticIpduMessageIdentifier(IIPDU authenticIpdu, ISecuredIPDU securedIpdu, IFrameTriggering usedFrameTriggering, ChannelMetaInfo channelMetaInfo)
        {
            // 0 is the not-found value returned when nothing matches.
            long usedCanId = 0;
            bool isExtended = false;

            // Only a secured PDU explicitly marked as a cryptographic PDU is resolved. Otherwise 0
            // is returned and nothing is reported.
            if (securedIpdu.UseAsCryptographicIPdu_isSet && securedIpdu.UseAsCryptographicIPdu)
            {
                bool tempResult = false;
                bool tempResultOutPorts = false;
                string tempSenderPortId = string.Empty;
                string backupTempSenderPortId = string.Empty;
                bool sameSenderPortsAndEcuConnector = false;
                bool sameInputPortsAndEcuConnector = false;

                // Find for each port of UsedFrameTriggering 
                // 1. what the other authentic and crypto frameTriggerings have in common in port level (Id) -> use this combination of frameTriggerings
                // 2. if 1. fails: find the other authentic and crypto frameTriggerings which are on the same channel (i.e. same ecuconnector) -> use this combination (authentic->secured frameTriggering)

                foreach (IIPDUTriggering authIpduTriggering in authenticIpdu.IPDUTriggerings)
                {
                    if (authIpduTriggering.FrameTriggerings.Count > 0)
                    {
                        //Frame triggerings of the authentic PDU
                        foreach (IFrameTriggering authFrameTriggering in authIpduTriggering.FrameTriggerings)
                        {
                            IFrame authFrame = authFrameTriggering.Frame;

                            //Search in OutputPorts
                            #region OutPort
                            foreach (IOutPort inPort in usedFrameTriggering.OutPorts)
                            {
                                foreach (IOutPort authinPort in authFrameTriggering.OutPorts)
                                {

                                    // A matching out-port ID wins. The first match fixes
                                    // usedCanId, and tempResultOutPorts blocks later out-port
                                    // overwrites across all frame triggerings of the authentic
                                    // PDU.
                                    if (inPort.ID == authinPort.ID && !tempResultOutPorts)
                                    {
                                        usedCanId = GetCanMessageIdentifier(authFrame, (ICANFrameTriggering)authFrameTriggering, authFrame.ShortName, out isExtended, channelMetaInfo);

                                        tempResultOutPorts = true;
                                        sameSenderPortsAndEcuConnector = true;
                                        backupTempSenderPortId = inPort.ID;
                                    }
                                    else if (inPort.ID == authinPort.ID && tempResultOutPorts && inPort.ID == backupTempSenderPortId)
                                    {
                                        // Generate WARNING
                                        channelMetaInfo.AddFrameError(String.Format(ErrorMessages.MultipleFrameTriggeringOnTheSameAuthIPDUOutPort,
                                                                                        authenticIpdu.ShortName, inPort.ID),
                                                                                        ErrorSeverity.Warning);
                                    }
                                    else if (inPort.ECUConnector.ID == authinPort.ECUConnector.ID && !tempResultOutPorts && !tempResult)
                                    {
                                        // An ECU connector match is only a fallback while no port
                                        // has matched. Later connector matches overwrite earlier
                                        // ones, so the last one wins.
                                        usedCanId = GetCanMessageIdentifier(authFrame, (ICANFrameTriggering)authFrameTriggering, authFrame.ShortName, out isExtended, channelMetaInfo);
                                        sameSenderPortsAndEcuConnector = true;
                                        // Do not use "tempResultOutPorts" here since we assume that a port is a better way than an ECU connector to identify the right path. Take this value as the backup if there is no matching port
                                    }
                                }
                            }
                            #endregion

                            //Search in InputPorts
                            //if OutputPort is not available in same physical slave
                            #region InPort
                            if (!tempResultOutPorts)
                            { 
                                // In-ports are searched only while no out-port ID has matched. An
                                // in-port ID match can replace an identifier from the out-port
                                // connector fallback. A later out-port ID match replaces an
                                // in-port result.
                                foreach (IInPort inPort in usedFrameTriggering.InPorts)
                                {
                                    foreach (IInPort authinPort in authFrameTriggering.InPorts)
                                    {
                                        
                                        if (inPort.ID == authinPort.ID && !tempResult)
                                        {
                                            usedCanId = GetCanMessageIdentifier(authFrame, (ICANFrameTriggering)authFrameTriggering, authFrame.ShortName, out isExtended, channelMetaInfo);

                                            tempResult = true;
                                            sameInputPortsAndEcuConnector = true;
                                            tempSenderPortId = inPort.ID;
                                        }
                                        else if (inPort.ID == authinPort.ID && tempResult && inPort.ID == tempSenderPortId)
                                        {                                           
                                            // Generate WARNING
                                            channelMetaInfo.AddFrameError(String.Format(ErrorMessages.MultipleFrameTriggeringOnTheSameAuthIPDUInPort,
                                                                                        authenticIpdu.ShortName, inPort.ID),
                                                                                        ErrorSeverity.Warning);
                                        }
                                        else if (inPort.ECUConnector.ID == authinPort.ECUConnector.ID && !tempResult)
                                        {
                                            // This in-port connector fallback can overwrite an
                                            // identifier found by the out-port connector fallback.
                                            usedCanId = GetCanMessageIdentifier(authFrame, (ICANFrameTriggering)authFrameTriggering, authFrame.ShortName, out isExtended, channelMetaInfo);
                                            sameInputPortsAndEcuConnector = true;
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                    }
                }

                // report only after all frame triggerings of the authentic PDU were searched, since a later one may match
                if (!tempResultOutPorts && !tempResult && authenticIpdu.IPDUTriggerings.Any(authIpduTriggering => authIpduTriggering.FrameTriggerings.Count > 0))
                {
                    // This is reported only after no port ID matched and the authentic PDU has
                    // frame triggerings. It is an error when not even an ECU connector matched, so
                    // usedCanId stays 0, and a warning when only a connector match supplied the
                    // identifier.
                    if (!sameSenderPortsAndEcuConnector && !sameInputPortsAndEcuConnector)
                    {
                        channelMetaInfo.AddFrameError(String.Format(ErrorMessages.EcuConnectorsDoNotMatchForAuthenticAndCryptographicPDU,
                                                                                authenticIpdu.ShortName, securedIpdu.ShortName),
                                                                                ErrorSeverity.Error);
                    }
                    else
                    {
                        channelMetaInfo.AddFrameError(String.Format(ErrorMessages.PortsDoNotMatchForAuthenticAndCryptographicPDU,
                                                                                authenticIpdu.ShortName, usedFrameTriggering.Frame.ShortName),
                                                                                ErrorSeverity.Warning);
                    }
                }
            }
            return usedCanId;
        }

        /// <summary>
        /// Returns the contained Message Identifier in case the authentic IPDU is carried in a secured IPDU
        /// </summary>
        /// <param name="authenticIpdu"></param>
        /// <param name="usedFrameTriggering"></param>
        /// <param name="securedIpdu"></param>
        /// <param name="virtualCanId"></param>
        /// <returns></returns>
        private long GetAuthenticIpduMessageIdentifier(IIPDU authenticIpdu, ISecuredIPDU securedIpdu, IIPDUInstance ipduInstance, ICANFrameTriggering canFrameTriggering, string messageName,
                                                        long FrameMessageIdentifier, ChannelMetaInfo channelMetaInfo)
        {
            long usedCanId = 0;
            if (securedIpdu.UseAsCryptographicIPdu_isSet && securedIpdu.UseAsCryptographicIPdu)
            {

                //e) Value 1 sets up a transfer of the cryptographic authenticator to the CPDU. 
                //The ldf of the MCPDU is modified to take into account the override necessary for the MCPDU. 
                //To set up such a transmission, the secured PDU must have a frame triggering in the same 
                //physical ECU (channel) as the authentic PDU. The ECU must have frame triggerings for CryptographicIPdu contained in 
                //the secured PDU. All Frame triggerings of the authentic Pdu must occur only once per signal in the 
                //C - Structure. Otherwise, the identifier cannot be assigned.

                foreach (IIPDUTriggering authIpduTriggering in authenticIpdu.IPDUTriggerings)
                {
                    // The first positive identifier from any IPDU triggering of the authentic PDU
                    // is returned. It is looked up against the given frame triggering and
                    // instance.
                    usedCanId = _mmData.GetContainedMessageIdentifier(authIpduTriggering, canFrameTriggering, ipduInstance);
                    if (usedCanId > 0)
                    {
                        return usedCanId;
                    }
                }

                // This fallback runs only when the first IPDU triggering references exactly one
                // container IPDU. Without triggerings the null-conditional yields null and the
                // comparison is false.
                if (authenticIpdu.IPDUTriggerings.FirstOrDefault()?.ContainerIPDUs.Count() == 1)
                {
                    foreach (IIPDUTriggering authIpduTriggering in authenticIpdu.IPDUTriggerings)
                    {
                        foreach (IContainerIPDU container in authIpduTriggering.ContainerIPDUs)
                        {
                            if (container.IPDUTriggerings != null)
                            {
                                IIPDUTriggering containerTriggering = container.IPDUTriggerings.FirstOrDefault();
                                if (containerTriggering != null)
                                {
                                    foreach (IFrameTriggering containedFrameTriggering in containerTriggering.FrameTriggerings)
                                    {
                                        IFrame containedFrame = containedFrameTriggering.Frame;
                                        if (containedFrameTriggering.IPDUTriggerings != null)
                                        {
                                            foreach (IIPDUInstance ipduinstance in containedFrame.IPDUInstances)
                                            {
                                                // Only the instance that carries the container
                                                // itself is used, so the lookup runs against the
                                                // frame that transports the container.
                                                if (ipduinstance.IPDU != null && ipduinstance.IPDU.ID == container.ID)
                                                {
                                                    usedCanId = _mmData.GetContainedMessageIdentifier(authIpduTriggering, containedFrameTriggering, ipduinstance);
                                                    if (usedCanId > 0)
                                                    {
                                                        return usedCanId;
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
            // Returns 0 when neither the direct lookup nor the container fallback found an
            // identifier.
            return usedCanId;
        }
        #endregion

        /// <summary>
        /// Always adds exactly one GTSData element to message. It is a filled structure when a time
        /// domain is given, otherwise an empty string cell array with that name.
        /// </summary>
        private void AddGtsDataForStandardIPDU(Structure message, long messageIdentifier, IGlobalTimeDomain glTimeDomain, ChannelMetaInfo channelMetaInfo)
        {
            bool result = false;

            if (glTimeDomain is not null)
            {
                // The as-casts turn a non-CAN master or non-CAN props into null, and those are
                // then treated as missing.
                IGlobalTimeCanMaster master = glTimeDomain.Master as IGlobalTimeCanMaster;
                ICanGlobalTimeDomainProps props = glTimeDomain.GlobalTimeDomainProps as ICanGlobalTimeDomainProps;

                // An unset domain ID is written as 0.
                uint domainId = (uint)(glTimeDomain.DomainId_isSet ? glTimeDomain.DomainId : 0);

                // Set default values for GTSData list element
                string masterName = "RTICANMM_dummy_master";
                // These defaults apply whenever the master or the domain leaves a value unset.
                // Times are in seconds.
                int txCrcSecured = 1;
                double syncTxPeriod = 0.5;       // 0.5 sec.
                double debounceTime = 0.04;      // 0.04 sec.

                Structure gtsData = factory.CreateStructure(StructureTypes.GTSData);
                if (master is not null)
                {
                    if (master.CommunicationConnector.ECU.ShortName_isSet)
                    {
                        masterName = master.CommunicationConnector.ECU.ShortName;
                    }

                    if (master.CrcSecured_isSet)
                    {
                        // The CrcSecured value is written as its integer value.
                        txCrcSecured = (int)master.CrcSecured;
                    }

                    if (master.SyncPeriod_isSet)
                    {
                        syncTxPeriod = master.SyncPeriod;
                    }

                    // DebounceTime precedence is the domain's DebounceTime, then the master's
                    // FollowUpOffset with an info note, then the 0.04 s default with a warning.
                    // Without a CAN master only the domain value applies and nothing is reported.
                    if (glTimeDomain.DebounceTime_isSet)
                    {
                        debounceTime = glTimeDomain.DebounceTime;
                    }
                    else if (master.FollowUpOffset_isSet)
                    {
                        debounceTime = master.FollowUpOffset;
                        channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.FollowUpOffsetObsolete, domainId.ToString()), ErrorSeverity.Info);
                    }
                    else
                    {
                        channelMetaInfo.AddFrameError(messageIdentifier, String.Format(ErrorMessages.DebounceTimeNotDefined, domainId.ToString(), debounceTime.ToString()), ErrorSeverity.Warning);
                    }
                }
                else if (glTimeDomain.DebounceTime_isSet)
                {
                    debounceTime = glTimeDomain.DebounceTime;
                }

                gtsData.AddElement(new IntAttribute("DomainID", domainId));
                gtsData.AddElement(new StringAttribute("MasterName", masterName));
                gtsData.AddElement(new IntAttribute("TxCrcSecured", txCrcSecured));
                gtsData.AddElement(new DoubleAttribute("SyncTxPeriod", syncTxPeriod));
                gtsData.AddElement(new DoubleAttribute("DebounceTime", debounceTime));

                if (props is not null)
                {
                    // A list is written only when it is set, non-null and non-empty. Otherwise the
                    // attribute is left out entirely.
                    if (props.SyncDataIdList_isSet && props.SyncDataIdList is not null && props.SyncDataIdList.Any())
                    {
                        IntegerCellArrayAttribute syncDataIdListAttribute = new IntegerCellArrayAttribute("SyncDataIDList");
                        foreach (uint itemId in props.SyncDataIdList)
                        {
                            // Each uint ID is widened to long for the integer cell array.
                            long listItem = itemId;
                            syncDataIdListAttribute.AddValue(listItem);
                        }

                        gtsData.AddElement(syncDataIdListAttribute);
                    }

                    if (props.FupDataIdList_isSet && props.FupDataIdList is not null && props.FupDataIdList.Any())
                    {
                        IntegerCellArrayAttribute fupDataIdListAttribute = new IntegerCellArrayAttribute("FupDataIDList");
                        foreach (uint itemId in props.FupDataIdList)
                        {
                            long listItem = itemId;
                            fupDataIdListAttribute.AddValue(listItem);
                        }

                        gtsData.AddElement(fupDataIdListAttribute);
                    }
                }

                // Falls back to 2.0 s when the domain leaves it unset.
                gtsData.AddElement(new DoubleAttribute("SyncLossTimeout", (glTimeDomain.SyncLossTimeout_isSet ? glTimeDomain.SyncLossTimeout : 2.0)));

                IList<IGlobalTimeSlave> slaves = glTimeDomain.Slaves;

                IEnumerable<double> query = from slave in slaves
                                            where slave.FollowUpTimeoutValue_isSet
                                            select slave.FollowUpTimeoutValue;

                double fupTimeout;

                if (query.Any())
                {
                    // Takes the largest timeout among slaves that set one, so 0.2 and 0.8 give
                    // 0.8. With none set the value is 0.5.
                    fupTimeout = query.Max();
                }
                else
                {
                    fupTimeout = 0.5;
                }

                gtsData.AddElement(new DoubleAttribute("FupTimeout", fupTimeout));

                // The explicit element type casts each slave, so a slave that is not a CAN slave
                // throws InvalidCastException here.
                foreach (IGlobalTimeCanSlave slave in slaves)
                {
                    Structure slaveStructure = factory.CreateStructure(StructureTypes.ECUSlave);
                    string slaveName = "RTICANMM_dummy_slave";

                    if (slave.CommunicationConnector.ECU.ShortName_isSet)
                    {
                        slaveName = slave.CommunicationConnector.ECU.ShortName;
                    }

                    slaveStructure.AddElement(new StringAttribute("Name", slaveName));
                    // Per-slave defaults when unset are CRC validation 1, jump width 5, healing
                    // count 1, future threshold 0.5 and past threshold 1.0.
                    slaveStructure.AddElement(new IntAttribute("RxCrcValidated", (long)(slave.CrcValidated_isSet ? (int)slave.CrcValidated : 1)));
                    slaveStructure.AddElement(new IntAttribute("SequenceCounterJumpWidth", slave.SequenceCounterJumpWidth_isSet ? slave.SequenceCounterJumpWidth : (uint)5));
                    slaveStructure.AddElement(new IntAttribute("ClearTimeleapCount", slave.TimeLeapHealingCounter_isSet ? slave.TimeLeapHealingCounter : (uint)1));
                    slaveStructure.AddElement(new DoubleAttribute("TimeLeapFutureThreshold", slave.TimeLeapFutureThreshold_isSet ? slave.TimeLeapFutureThreshold : 0.5));
                    slaveStructure.AddElement(new DoubleAttribute("TimeLeapPastThreshold", slave.TimeLeapPastThreshold_isSet ? slave.TimeLeapPastThreshold : 1.0));

                    gtsData.AddListElement(slaveStructure);
                }

                message.AddListElement(gtsData);
                result = true;
            }

            // This is reached only when glTimeDomain is null.
            if (!result)
            {
                message.AddListElement(new StringCellArrayAttribute("GTSData"));
            }
        }

        /// <summary>
        /// Adds a signal to represent the update bit.
        /// </summary>
        /// <param name="ipduInstance">The IPDU instance with the update bit.</param>
        /// <param name="message">The message where the signal will be added at the end of signal list.</param>
        /// <param name="usedCanId">The usedCanId of the current message.</param>
        private void AddUpdateBitSignal_IPDU(IIPDUInstance ipduInstance, Structure message, long usedCanId, ChannelMetaInfo channelMetaInfo, List<string> signalsAlreadyInMessage)
        {
            // When the instance has no IPDU, nothing is added, registered, exported or counted for
            // progress.
            if (ipduInstance.IPDU is not null)
            {

                Structure signal = factory.CreateStructure(StructureTypes.Signal);
                string ipduName = ipduInstance.IPDU.ShortName;
                string originalUpdateBitSignalName = ipduName + UPDATE_BIT_SUFFIX;
                string displayName = originalUpdateBitSignalName;
                string lastMessage = string.Empty;
                // Names over MAX_NAME_LENGTH are shortened with the suffix kept, and a warning
                // records both names. The display name keeps the unshortened form.
                if (originalUpdateBitSignalName.Length > MAX_NAME_LENGTH)
                {
                    originalUpdateBitSignalName = ShortenName(ipduName, string.Empty, UPDATE_BIT_SUFFIX, MAX_NAME_LENGTH);
                    lastMessage = "To prevent names longer than " + MAX_NAME_LENGTH + " characters the signal name was changed from {0} to {1}";
                    lastMessage = String.Format(lastMessage, ipduName + UPDATE_BIT_SUFFIX, originalUpdateBitSignalName);
                }

                // The name is made unique against the signals already in this message before it is
                // registered. The registered and exported name can therefore differ from the
                // shortened one.
                string updateBitSignalName = MakeSignalNameUnique(originalUpdateBitSignalName, signalsAlreadyInMessage, channelMetaInfo);
                channelMetaInfo.SignalAdded(updateBitSignalName);

                // Add a warning if the signal is not named as in the Database
                if (lastMessage != string.Empty)
                {
                    channelMetaInfo.AddSignalError(lastMessage, ErrorSeverity.Warning);
                }

                string comment = "Automatically generated signal";

                //// Set signal's calculated name.
                signal.AddElement(new StringAttribute("Name", updateBitSignalName));

                //// Set signal's display name.
                signal.AddElement(new StringAttribute("DisplayName", displayName));

                //// Set commment
                signal.AddElement(new StringAttribute("comment", comment));

                //// Set length.
                signal.AddElement(new IntAttribute("Length", 1));       // update bit length is 1

                //// Set endianess.
                EEndianness endianness = EEndianness.LittleEndian;
                signal.AddElement(GetEndianessAttribute(endianness));

                //// Set sign.
                signal.AddElement(new IntAttribute("Sign", 1)); // unsigned integer is used for update bit signal.

                //// Set unit.
                signal.AddElement(new StringAttribute("Unit", string.Empty));

                //// Set scale.
                signal.AddElement(new DoubleAttribute("Scale", 1));

                //// Set offset.
                signal.AddElement(new DoubleAttribute("Offset", 0));

                //// Set min value.
                signal.AddElement(new DoubleAttribute("MinValue", 0));

                //// Set max value.
                signal.AddElement(new DoubleAttribute("MaxValue", 1));

                //// Set start bit.
                signal.AddElement(new IntAttribute("StartBit", (int)ipduInstance.UpdateBitPosition));

                //// Set EVROLIA DbSignal.
                UpdateBitSignal upSignal = new UpdateBitSignal();
                // The exported update bit signal carries the same unique name and a length of 1,
                // matching the message entry.
                upSignal.ShortName = updateBitSignalName;
                upSignal.BitLength = 1;

                // Exported under usedCanId, which ties the update bit to this message's
                // identifier.
                exportedSignals.Add(new SignalDataStruct(updateBitSignalName, upSignal, usedCanId));

                //// Add the signal to the message list.
                message.AddListElement(signal);

                //// progress step
                AdvanceStatusBar(signal);
            }
        }
    }
}
