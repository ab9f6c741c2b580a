/*
 * Collects, for one bus channel, the nodes, frames with their signals, attributes and per-signal
 * value counts, plus error records attached to the channel, a node, a frame or a signal, and
 * renders them as MATLAB assignment text. Items are only appended, and several methods act on the
 * most recently added frame, signal or node, so a frame must be added before its signals and
 * before errors aimed at "the current" frame or signal. Every error passes through
 * CheckDiscardError, which reads static flags on BusDataAdapter, and its text is escaped by
 * ToMatlabString before it is stored. ToString emits size counts, while GenerateErrorData writes
 * global errors, then nodes, then frames, each MetaObject subclass writing its own fields and
 * handing error lines to ErrorObject.
 */
using System.Text;

namespace SynoBex
{
    /// <summary>
    /// Nothing in this class removes items except the three Current...Discarded methods, so an
    /// instance keeps everything added to it for as long as it lives.
    /// </summary>
    internal class ChannelMetaInfo
    {
        /// <summary>
        /// Order matters here: AddGlobalError appends and AddGlobalErrorAtStart inserts at position
        /// 0, and GenerateErrorData numbers the entries in list order.
        /// </summary>
        List<ErrorObject> m_GlobalErrors = new();
        List<NodeMetaObject> m_Nodes = new();
        List<FrameMetaObject> m_Frames = new();
        List<AttributeMetaObject> m_Attributes = new();
        /// <summary>
        /// One entry per SignalDataAdded call, independent of frames; ToString prints the count and
        /// the values themselves as SgnDataVNPCount.
        /// </summary>
        List<int> m_SignalDataList = new();

        public ChannelMetaInfo()
        {

        }
        /// <summary>
        /// Builds MATLAB lines indexed by busDataIdx, with frames numbered from 1. For busDataIdx 2
        /// and two frames holding 3 and 0 signals, the frame lines read
        /// "busDataSize(2).Frame(1).SignalCount = 3;" and "busDataSize(2).Frame(2).SignalCount =
        /// 0;". With no signal data the last value line is "busDataSize(2).SgnDataVNPCount = [ ];".
        /// </summary>
        public string ToString(int busDataIdx)
        {
            StringBuilder sb = new();
            sb.AppendLine("busDataSize(" + busDataIdx.ToString() + ").NodeCount = " + m_Nodes.Count.ToString() + ";");
            sb.AppendLine("busDataSize(" + busDataIdx.ToString() + ").FrameCount = " + m_Frames.Count.ToString() + ";");
            for (int frameIndex = 0; frameIndex < m_Frames.Count; ++frameIndex)
            {
                sb.AppendLine("busDataSize(" + busDataIdx.ToString() + ").Frame(" + (frameIndex + 1).ToString() + ").SignalCount = " + m_Frames[frameIndex].Signals.Count.ToString() + ";");
            }
            sb.AppendLine("busDataSize(" + busDataIdx.ToString() + ").AttrCount = " + m_Attributes.Count.ToString() + ";");
            sb.AppendLine("busDataSize(" + busDataIdx.ToString() + ").SgnDataCount = " + m_SignalDataList.Count.ToString() + ";");
            sb.Append("busDataSize(" + busDataIdx.ToString() + ").SgnDataVNPCount = [");
            for (int idx = 0; idx < m_SignalDataList.Count; idx++)
            {
                sb.Append(m_SignalDataList[idx].ToString() + " ");
                // After every tenth value a MATLAB continuation "..." plus a newline and
                // indentation is written; for 12 values, ten appear on the first line and two on
                // the next before " ];".
                if ((idx + 1) % 10 == 0)
                {
                    sb.AppendLine("...");
                    sb.Append("                                ");
                }
            }
            sb.AppendLine(" ];");
            sb.AppendLine();
            return sb.ToString();

        }
        public string GetErrorStruct()
        {
            StringBuilder sb = new();
            return sb.ToString();
        }

        /// <summary>
        /// The newly appended frame becomes the target of SignalAdded, the two-argument
        /// AddFrameError, the two-argument AddSignalError and CurrentFrameDiscarded.
        /// </summary>
        internal void FrameAdded(string name, long msgIndex, long msgId)
        {
            m_Frames.Add(new FrameMetaObject(name, msgIndex, msgId));
        }
        /// <summary>
        /// Renames only the first frame whose MsgId matches; if none matches, nothing changes.
        /// </summary>
        internal void FrameUpdateName(string name, long msgId)
        {
            foreach (FrameMetaObject frameMeta in m_Frames)
            {
                if (frameMeta.MsgId == msgId)
                {
                    frameMeta.Name = name;
                    break;
                }
            }
        }

        /// <summary>
        /// Attaches to the last frame; with no frames the index is -1 and List indexing throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal void SignalAdded(string name)
        {
            m_Frames[m_Frames.Count - 1].Signals.Add(new SignalMetaObject(name));

        }
        internal void AttributeAdded(string name)
        {
            m_Attributes.Add(new AttributeMetaObject(name));
        }
        internal void SignalDataAdded(int numOfValues)
        {
            m_SignalDataList.Add(numOfValues);
        }
        internal void NodeAdded(string name)
        {
            m_Nodes.Add(new NodeMetaObject(name));
        }

        /// <summary>
        /// The discard check comes first, so a suppressed severity never touches the frame list;
        /// otherwise Last() throws InvalidOperationException when no frame exists.
        /// </summary>
        internal void AddFrameError(string text, ErrorSeverity errorSeverity)
        {

            if (CheckDiscardError(errorSeverity))
            {
                return;
            }

            ErrorObject errorObj = new()
            {
                Description = ToMatlabString(text),
                ErrorSeverity = errorSeverity
            };
            m_Frames.Last().Errors.Add(errorObj);

        }
        /// <summary>
        /// frameIndex is a zero-based position in insertion order, not a MsgIdx or MsgId, and must
        /// be in range.
        /// </summary>
        internal void AddFrameError(string text, ErrorSeverity errorSeverity, int frameIndex)
        {
            if (CheckDiscardError(errorSeverity))
            {
                return;
            }

            ErrorObject errorObj = new()
            {
                Description = ToMatlabString(text),
                ErrorSeverity = errorSeverity
            };
            m_Frames[frameIndex].Errors.Add(errorObj);
        }
        /// <summary>
        /// Every frame with this MsgId gets its own ErrorObject instance; if no frame matches, the
        /// error is silently dropped.
        /// </summary>
        internal void AddFrameError(long messageId, string text, ErrorSeverity severity)
        {
            if (CheckDiscardError(severity))
            {
                return;
            }
            IEnumerable<FrameMetaObject> frames = m_Frames.Where(frame => frame.MsgId == messageId);
            foreach (FrameMetaObject frameMeta in frames)
            {
                ErrorObject errorObj = new()
                {
                    Description = ToMatlabString(text),
                    ErrorSeverity = severity
                };
                frameMeta.Errors.Add(errorObj);
            }
        }
        /// <summary>
        /// Targets the last signal of the last frame; Last() throws if either list is empty.
        /// </summary>
        internal void AddSignalError(string text, ErrorSeverity errorSeverity)
        {
            if (CheckDiscardError(errorSeverity))
            {
                return;
            }

            ErrorObject errorObj = new()
            {
                Description = ToMatlabString(text),
                ErrorSeverity = errorSeverity
            };
            m_Frames.Last().Signals.Last().Errors.Add(errorObj);
        }
        /// <summary>
        /// The signal name comparison is string.Equals, so it is ordinal and case-sensitive; every
        /// matching signal in every frame with this MsgId gets its own error, and no match means
        /// nothing is recorded.
        /// </summary>
        internal void AddSignalError(long messageId, string signalName, string text, ErrorSeverity severity)
        {
            if (CheckDiscardError(severity))
            {
                return;
            }

            IEnumerable<FrameMetaObject> frames = m_Frames.Where(frame => frame.MsgId == messageId);
            foreach (FrameMetaObject frameMeta in frames)
            {
                foreach (SignalMetaObject signalMeta in frameMeta.Signals.Where(signal => signal.Name.Equals(signalName)))
                {
                    ErrorObject errorObj = new()
                    {
                        Description = ToMatlabString(text),
                        ErrorSeverity = severity
                    };
                    signalMeta.Errors.Add(errorObj);
                }
            }
        }
        /// <summary>
        /// Targets the last added node; with no nodes Last() throws InvalidOperationException.
        /// </summary>
        internal void AddNodeError(string text, ErrorSeverity errorSeverity)
        {
            if (CheckDiscardError(errorSeverity))
            {
                return;
            }

            ErrorObject errorObj = new()
            {
                Description = ToMatlabString(text),
                ErrorSeverity = errorSeverity
            };
            m_Nodes.Last().Errors.Add(errorObj);
        }
        internal void AddGlobalError(string text, ErrorSeverity errorSeverity)
        {
            if (CheckDiscardError(errorSeverity))
            {
                return;
            }
            ErrorObject errorObj = new()
            {
                Description = ToMatlabString(text),
                ErrorSeverity = errorSeverity
            };
            m_GlobalErrors.Add(errorObj);
        }
        /// <summary>
        /// Putting the entry at position 0 makes it Error(1) in GenerateErrorData, shifting the
        /// earlier global errors up by one.
        /// </summary>
        internal void AddGlobalErrorAtStart(string text, ErrorSeverity errorSeverity)
        {
            if (CheckDiscardError(errorSeverity))
            {
                return;
            }
            ErrorObject errorObj = new ErrorObject()
            {
                Description = ToMatlabString(text),
                ErrorSeverity = errorSeverity
            };
            m_GlobalErrors.Insert(0, errorObj);
        }

        /// <summary>
        /// Output order is global errors, then every node, then every frame, all under
        /// EVROLIAData.can.ErrorData. Node and frame subscripts are positions plus one, so they
        /// stay contiguous even after discards.
        /// </summary>
        internal string GenerateErrorData()
        {
            StringBuilder sb = new();
            string assignment = "EVROLIAData.can.ErrorData.";

            // Generate lines for global errors
            int errorCount = 1;
            // Global errors are numbered from 1, e.g. two errors give Error(1). and Error(2).
            // prefixes; with none, a single "Error = [];" assignment keeps the field defined.
            if (m_GlobalErrors.Count > 0)
            {
                foreach (ErrorObject errorObj in m_GlobalErrors)
                {
                    string errorCounter = assignment + "Error(" + errorCount.ToString() + ").";
                    sb.Append(errorObj.GenerateErrorString(errorCounter));
                    errorCount++;
                }
            }
            else
            {
                sb.Append(assignment);
                sb.Append("Error = [];");
            }

            // Generate lines for node errors
            for (int nodeIdx = 0; nodeIdx < m_Nodes.Count; ++nodeIdx)
            {
                // IndexInList is refreshed from the current position immediately before rendering,
                // so the NodeIdx line written by NodeMetaObject (IndexInList + 1) equals the
                // Node(n) subscript.
                m_Nodes[nodeIdx].IndexInList = nodeIdx;
            }
            assignment = "EVROLIAData.can.ErrorData.Node";
            for (int nodeIdx = 0; nodeIdx < m_Nodes.Count; nodeIdx++)
            {
                string strNodeIndex = "(" + (nodeIdx + 1).ToString() + ").";
                sb.Append(m_Nodes[nodeIdx].GenerateErrorString(assignment + strNodeIndex));
                sb.Append(Environment.NewLine);
            }

            //append lines for message errors 
            assignment = "EVROLIAData.can.ErrorData.Message";
            // Frames appear as Message(1), Message(2) and so on by list position; the MsgIdx given
            // to FrameAdded is written separately inside each entry.
            for (int messageIdx = 0; messageIdx < m_Frames.Count; messageIdx++)
            {
                string strMessageIndex = "(" + (messageIdx + 1).ToString() + ").";
                sb.Append(m_Frames[messageIdx].GenerateErrorString(assignment + strMessageIndex));
            }
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// Acts only on channel-level errors: Error entries become Warning, Warning and Info are
        /// kept, and node, frame and signal errors are left alone.
        /// </summary>
        public void ChangeSchemaValidationErrorLevelToWarnings()
        {
            foreach (var err in m_GlobalErrors)
            {
                if (err.ErrorSeverity == ErrorSeverity.Error)
                {
                    err.ErrorSeverity = ErrorSeverity.Warning;
                }
            }
        }

        /// <summary>
        /// Removing the frame also drops its signals and any errors attached to them; with no
        /// frames this does nothing.
        /// </summary>
        internal void CurrentFrameDiscarded()
        {
            if (m_Frames.Count > 0)
            {
                var currentFrame = m_Frames.Last();
                if (currentFrame != null)
                {
                    m_Frames.Remove(currentFrame);
                }
            }
        }

        /// <summary>
        /// Removes only the last signal of the last frame; with no frame or no signals it does
        /// nothing.
        /// </summary>
        internal void CurrentSignalDiscarded()
        {
            if (m_Frames.Count > 0)
            {
                var currentFrame = m_Frames.Last();
                if (currentFrame != null && currentFrame.Signals.Count > 0)
                {
                    var currentSignal = currentFrame.Signals.Last();
                    currentFrame.Signals.Remove(currentSignal);
                }
            }
        }

        internal void CurrentNodeDiscarded()
        {
            if (m_Nodes.Count > 0)
            {
                var currentNode = m_Nodes.Last();
                if (currentNode != null)
                {
                    m_Nodes.Remove(currentNode);
                }
            }
        }

        /// <summary>
        /// Returns true if errors of the given severity are to be discarded. 
        /// </summary>
        public static bool CheckDiscardError(ErrorSeverity errorSeverity)
        {
            // Each flag suppresses only its own severity; any other ErrorSeverity value falls
            // through to false and is kept.
            if (BusDataAdapter.disableWarnings && (errorSeverity == ErrorSeverity.Warning))
            {
                return true;
            }

            if (BusDataAdapter.disableErrors && (errorSeverity == ErrorSeverity.Error))
            {
                return true;
            }

            if (BusDataAdapter.disableInfos && (errorSeverity == ErrorSeverity.Info))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the text as the content of a MATLAB string: single quotes doubled, line breaks written as spaces.
        /// </summary>
        private static string ToMatlabString(string text)
        {
            // Replacement order matters: quotes are doubled first, then "\r" is removed before
            // "\n" becomes a space, so "it's\r\nok" turns into "it''s ok" with one space rather
            // than two.
            return text.Replace("'", "''").Replace("\r", string.Empty).Replace("\n", " ");
        }
    }
    /// <summary>
    /// Base for nodes, frames, signals and attributes: a name plus a list of errors that the
    /// subclasses render under their own field names.
    /// </summary>
    internal class MetaObject
    {
        string m_Name;
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public List<ErrorObject> Errors
        {
            get { return m_Errors; }
            set { m_Errors = value; }
        }
        List<ErrorObject> m_Errors = new();

        public MetaObject(string name)
        {
            m_Name = name;
        }
        /// <summary>
        /// For base "X(1)." and name "A" this writes "X(1).Name = 'A';" and then X(1).Error(n).
        /// entries numbered from 1, or "X(1).Error = [];" when the list is empty. The name is
        /// written as stored, without ToMatlabString.
        /// </summary>
        public virtual string GenerateErrorString(string baseString)
        {
            StringBuilder sb = new();
            int errorCount = 1;
            sb.Append(baseString);
            sb.Append("Name = '");
            sb.Append(Name);
            sb.Append("';");
            sb.Append(Environment.NewLine);
            if (Errors.Count > 0)
            {
                foreach (ErrorObject errorObj in Errors)
                {
                    string errorCounter = baseString + "Error(" + errorCount.ToString() + ").";
                    sb.Append(errorObj.GenerateErrorString(errorCounter));
                    errorCount++;
                }
            }
            else
            {
                sb.Append(baseString);
                sb.Append("Error = [];");
            }
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }
    }
    internal class NodeMetaObject : MetaObject
    {
        int m_IndexInList;
        public int IndexInList
        {
            get { return m_IndexInList; }
            set { m_IndexInList = value; }
        }
        public NodeMetaObject(string name) : base(name)
        {

        }

        /// <summary>
        /// Appends a NodeIdx line after the base output; it reads IndexInList, so GenerateErrorData
        /// must have assigned it first.
        /// </summary>
        public override string GenerateErrorString(string baseString)
        {
            StringBuilder sb = new();
            sb.Append(base.GenerateErrorString(baseString));
            sb.Append(baseString);
            sb.Append("NodeIdx = ");
            sb.Append(IndexInList + 1);
            sb.Append(";");

            sb.Append(Environment.NewLine);
            return sb.ToString();
        }
    }
    /// <summary>
    /// Adds the message index and identifier given at creation, plus the signals attached by
    /// SignalAdded.
    /// </summary>
    internal class FrameMetaObject : MetaObject
    {
        long m_MsgIdx;
        long m_MsgId;
        List<SignalMetaObject> m_Signals = new();
        internal List<SignalMetaObject> Signals
        {
            get { return m_Signals; }
            set { m_Signals = value; }
        }
        public long MsgIdx
        {
            get { return m_MsgIdx; }
            set { m_MsgIdx = value; }
        }
        public long MsgId
        {
            get { return m_MsgId; }
            set { m_MsgId = value; }
        }
        public FrameMetaObject(string name, long msgIndex, long msgId) : base(name)
        {
            m_MsgIdx = msgIndex;
            m_MsgId = msgId;
        }

        /// <summary>
        /// AllErrors sums the frame's own errors and every signal's errors, e.g. two frame errors
        /// with signals holding 1 and 0 errors give "AllErrors = 3;". FatalErrors and ErrorCode are
        /// always written as 0. Frame errors come next, then each signal under Signal(n).
        /// </summary>
        public override string GenerateErrorString(string baseString)
        {
            StringBuilder sb = new();
            int errorCount = Errors.Count;
            for (int signalIndex = 0; signalIndex < m_Signals.Count; signalIndex++)
            {
                // Signal indices are 1-based and set here before the rendering loop below, because
                // SignalMetaObject writes IndexInList directly as SgnIdx.
                m_Signals[signalIndex].IndexInList = signalIndex + 1;
                errorCount += m_Signals[signalIndex].Errors.Count;
            }
            // Create lines 
            sb.Append(baseString);
            sb.Append("AllErrors = ");
            sb.Append(errorCount.ToString());
            sb.Append(";");
            sb.Append(Environment.NewLine);
            sb.Append(baseString);
            sb.Append("FatalErrors = 0");
            sb.Append(";");
            sb.Append(Environment.NewLine);
            sb.Append(baseString);
            sb.Append("MsgName = '");
            sb.Append(Name);
            sb.Append("';");
            sb.Append(Environment.NewLine);
            sb.Append(baseString);
            sb.Append("MsgIdx = ");
            sb.Append(MsgIdx.ToString());
            sb.Append(";");
            sb.Append(Environment.NewLine);
            sb.Append(baseString);
            sb.Append("ErrorCode = 0");
            sb.Append(";");
            sb.Append(Environment.NewLine);
            int messageErrorCount = 1;
            foreach (ErrorObject errorObj in Errors)
            {
                string messageErrorCounter = baseString + "Error(" + messageErrorCount.ToString() + ").";
                sb.Append(errorObj.GenerateErrorString(messageErrorCounter));
                messageErrorCount++;
            }
            // Writes a placeholder so the Error field exists even for a frame without errors;
            // AppendLine ends it with a newline.
            if (!Errors.Any())
            {
                sb.AppendLine(baseString + "Error = [];");
            }
            sb.Append(Environment.NewLine);
            for (int signalIndex = 0; signalIndex < m_Signals.Count; ++signalIndex)
            {
                // The Signal(n) subscript and the SgnIdx value assigned above both come from the
                // same position, so they agree.
                string assignment = baseString + "Signal(" + (signalIndex + 1).ToString() + ").";
                string errorStringFromSignal = m_Signals[signalIndex].GenerateErrorString(assignment);
                sb.Append(errorStringFromSignal);
            }
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }
    }

    internal class SignalMetaObject : MetaObject
    {
        int m_IndexInList;
        public int IndexInList
        {
            get { return m_IndexInList; }
            set { m_IndexInList = value; }
        }
        public SignalMetaObject(string name) : base(name)
        {

        }
        /// <summary>
        /// Writes SgnName, SgnIdx, the signal's errors (or an "Error = [];" placeholder) and
        /// finally an Errors count, followed by a blank line.
        /// </summary>
        public override string GenerateErrorString(string baseString)
        {
            StringBuilder sb = new();
            sb.Append(baseString);
            sb.Append("SgnName = '");
            sb.Append(Name);
            sb.Append("';");
            sb.Append(Environment.NewLine);
            sb.Append(baseString);
            sb.Append("SgnIdx = ");
            sb.Append(IndexInList.ToString());
            sb.Append(";");
            sb.Append(Environment.NewLine);
            int errorCount = 1;
            if (Errors.Count > 0)
            {
                foreach (ErrorObject errorObj in Errors)
                {
                    string errorCounter = baseString + "Error(" + errorCount.ToString() + ").";
                    sb.Append(errorObj.GenerateErrorString(errorCounter));
                    errorCount++;
                }
            }
            else
            {
                sb.Append(baseString);
                sb.Append("Error = [];");
                sb.Append(Environment.NewLine);
            }
            sb.Append(baseString);
            sb.Append("Errors = ");
            sb.Append(Errors.Count);
            sb.Append(";");

            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Carries only a name; attributes appear in ToString's AttrCount and are not written by
    /// GenerateErrorData.
    /// </summary>
    internal class AttributeMetaObject : MetaObject
    {
        public AttributeMetaObject(string name) : base(name)
        {

        }
    }
    /// <summary>
    /// One recorded message with its severity; ChannelMetaInfo stores Description already escaped
    /// for MATLAB.
    /// </summary>
    internal class ErrorObject
    {
        ErrorSeverity m_ErrorSeverity;
        string m_Description = string.Empty;
        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }
        public ErrorSeverity ErrorSeverity
        {
            get { return m_ErrorSeverity; }
            set { m_ErrorSeverity = value; }
        }

        /// <summary>
        /// Maps severities to "error", "warn" and "info"; any other value gives an empty string, so
        /// ErrorType is written as ''.
        /// </summary>
        public string GetErrorSeverityString()
        {
            switch (this.ErrorSeverity)
            {
                case ErrorSeverity.Error:
                    return "error";
                case ErrorSeverity.Warning:
                    return "warn";
                case ErrorSeverity.Info:
                    return "info";
                default:
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// For base "M(2).Error(1)." and a Warning "x" this writes "M(2).Error(1).ErrorType =
        /// 'warn';" and "M(2).Error(1).Desc = 'x';". Description is inserted as is, so text set
        /// outside ChannelMetaInfo is not escaped.
        /// </summary>
        public string GenerateErrorString(string baseString)
        {
            StringBuilder sb = new();
            sb.Append(baseString);
            sb.Append("ErrorType = '");
            sb.Append(GetErrorSeverityString());
            sb.Append("';");
            sb.Append(Environment.NewLine);
            sb.Append(baseString);
            sb.Append("Desc = '");
            sb.Append(Description);
            sb.Append("';");
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }
    }
}
