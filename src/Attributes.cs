/*
 * Declares the fixed set of attribute names as enum members.
 */
using System;

namespace SynoBex
{
    /**
     * Enum class of all attributes used in this script.
     */
    enum Attributes
    {
        /// <summary>
        /// The members have no explicit values, so each takes the next integer in declaration
        /// order: GenMsgCycleTime is 0 and ContainedIPduOffset is 25. Inserting or reordering
        /// members shifts every later value.
        /// </summary>
        GenMsgCycleTime       ,
        GenMsgCycleTimeActive ,
        GenMsgSendType        ,
        GenMsgUpdateTime      ,
        GenMsgStartValue      ,
        GenMsgDelayTime       , 
        GenMsgBaseTime        ,
        GenMsgUpdateNum       ,
        VFrameFormat          ,
        GenSigStartValue      ,
        GenSigErrorValue      ,
        CANFD_BRS             ,
        ContainerTimeout   ,
        ContainerIPduTrigger ,
        ContainerIPduHeaderType ,
        ContainerIPduThresholdSize ,
        ContainerIPduHeaderByteOrder   ,
        ContainedIPduCollectionSemantics ,
        dSPACEIsContainedIPdu ,
        dSPACEIsContainerIPdu ,
        ContainedIPduTimeout ,
        PduCollectionTrigger ,
        IPduContainerFrameMapping ,
        ContainerUnusedBitPattern ,
        ContainedIPduUpdateIndicationBitPosition ,
        ContainedIPduOffset     
    }
}
