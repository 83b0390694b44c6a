using System.Diagnostics;
using System.Text;
using log4net;
using log4net.Core;

namespace DorroZa.Gui.UI.Services
{
    /// <summary>
    /// Trace listener for the WPF presentation trace sources: each traced line goes to the log at
    /// the level matching its event type; the options given choose the extra lines (call stack,
    /// time, process and thread) the base listener writes after each event.
    /// </summary>
    public class WpfTraceLogger : TraceListener
    {
        private static readonly ILog s_log = LogManager.GetLogger("WpfTrace");

        private readonly StringBuilder m_line = new StringBuilder();
        private Level m_level = Level.Info;

        public WpfTraceLogger(TraceOptions traceOutputOptions)
        {
            TraceOutputOptions = traceOutputOptions;
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            m_level = ToLevel(eventType);
            base.TraceEvent(eventCache, source, eventType, id, message);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            m_level = ToLevel(eventType);
            base.TraceEvent(eventCache, source, eventType, id, format, args);
        }

        public override void Write(string message)
        {
            lock (m_line)
                m_line.Append(message);
        }

        public override void WriteLine(string message)
        {
            string line;
            lock (m_line)
            {
                line = m_line.Append(message).ToString();
                m_line.Clear();
            }
            s_log.Logger.Log(typeof(WpfTraceLogger), m_level, line, null);
        }

        private static Level ToLevel(TraceEventType eventType)
        {
            switch (eventType)
            {
                case TraceEventType.Critical: return Level.Fatal;
                case TraceEventType.Error: return Level.Error;
                case TraceEventType.Warning: return Level.Warn;
                case TraceEventType.Information: return Level.Info;
                default: return Level.Debug;
            }
        }
    }
}
