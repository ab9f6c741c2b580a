using dSPACE.Common.BusData.Model.Interfaces;

namespace SynoBex
{
    /// <summary>
    /// Maps a frame to a frame triggering and a ipdu instance.
    /// </summary>
    /// <remarks>The ipdu instance can be <c>null</c> if the mapping is used for a can cluster.</remarks>
    internal class FrameToFrameTriggeringMapping
    {
        private IFrame m_Frame;
        private ICANFrameTriggering m_FrameTriggering;
        private IIPDUInstance m_IpduInstance;
        private string m_messageName;

        public IFrame Frame
        {
            get { return m_Frame; }
            set { m_Frame = value; }
        }

        public ICANFrameTriggering FrameTriggering
        {
            get { return m_FrameTriggering; }
            set { m_FrameTriggering = value; }
        }

        public IIPDUInstance IpduInstance
        {
            get { return m_IpduInstance; }
            set { m_IpduInstance = value; }
        }

        public string MessageName
        {
            get { return m_messageName; }
            set { m_messageName = value; }
        }

        /// <summary>
        /// Arguments are stored as given, with no null checks.
        /// </summary>
        public FrameToFrameTriggeringMapping(IFrame frame, ICANFrameTriggering frameTriggering, IIPDUInstance ipduInstance, string MessageName)
        {
            this.m_Frame = frame;
            this.m_FrameTriggering = frameTriggering;
            this.m_IpduInstance = ipduInstance;
            // Inside the constructor, MessageName means the parameter rather than the property, so
            // this line stores the caller's value; renaming only the parameter would turn it into
            // a self-assignment that leaves the field null.
            this.m_messageName = MessageName;
        }
    }
}
