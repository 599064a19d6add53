/*
 * Writes messages to a Windows event log, filtered by a level string read through Configuration
 * when the object is built. A source name must be set, by the constructor or EventLogName, before
 * WriteLogEntry writes anything. Setting it registers the source if needed and binds it to the
 * shared EventLog instance. WriteLogEntry reports success as a bool and turns every failure into
 * false instead of throwing.
 */
using System;
using System.Diagnostics;

namespace Project.LanteRia.SAP
{
    public class EventLogging
    {
        private EventLog _EventLog;
        private string _EventLogName = string.Empty;
        private string _EventLogLevel = string.Empty;


        /// <summary>
        /// Leaves the name empty, so WriteLogEntry returns false until EventLogName is assigned.
        /// </summary>
        public EventLogging()
        {
            _EventLog = new EventLog();
            Configuration config = new Configuration();

            config.Reload();
            _EventLogLevel = config.GetConfigLoggingLevel();

        }

        public EventLogging(string EventlogName)
        {

            _EventLog = new EventLog();

            Configuration config = new Configuration();

            config.Reload();
            _EventLogLevel = config.GetConfigLoggingLevel();

            _EventLogName = EventlogName;

            if (_EventLogName != string.Empty)
            {
                // Registers the name as both the source and the log name, so entries go to a log
                // with the same name.
                if (!EventLog.SourceExists(_EventLogName))
                    EventLog.CreateEventSource(_EventLogName, _EventLogName);

                _EventLog.Source = _EventLogName;
            }

        }

        public string EventLogName
        {

            get
            { return _EventLogName; }

            set
            {
                // An empty value is ignored, so the previous name and source stay in place.
                if (value != string.Empty)
                {
                    _EventLogName = value;

                    if (!EventLog.SourceExists(_EventLogName))
                        EventLog.CreateEventSource(_EventLogName, _EventLogName);

                    _EventLog.Source = _EventLogName;
                }
            }
        }
        public string EventLogLevel
        {
            get { return _EventLogLevel; }
            // Changes filtering for later writes without rereading configuration.
            set { _EventLogLevel = value; }
        }

        public bool WriteLogEntry(string Message, EventLogEntryType EventLogType)
        {

            bool blnEventEntry = false;

            try
            {

                if (_EventLogName.Equals(string.Empty))
                    throw new Exception("Eventlog name not set.");


                // The level works as a threshold. "none" blocks everything, "error" passes only
                // errors, "warning" passes errors and warnings, and any other value passes all
                // three. For example, "Warning" lowercases to "warning", so an Information entry
                // is dropped.
                switch (EventLogType)
                {
                    case EventLogEntryType.Error:
                        if (_EventLogLevel.ToLower() != "none")
                            blnEventEntry = true;

                        break;

                    case EventLogEntryType.Warning:
                        if (_EventLogLevel.ToLower() != "none" & _EventLogLevel.ToLower() != "error")
                            blnEventEntry = true;

                        break;

                    case EventLogEntryType.Information:
                        if (_EventLogLevel.ToLower() != "none" & _EventLogLevel.ToLower() != "error" & _EventLogLevel.ToLower() != "warning")
                            blnEventEntry = true;

                        break;

                    // Audit entry types are never written.
                    default:
                        blnEventEntry = false;
                        break;
                }

                if (blnEventEntry && _EventLog != null)
                {

                    _EventLog.WriteEntry(Message, EventLogType);

                    return true;
                }

                return false;
            }

            catch (System.Exception)
            {
                // Also covers a null level and failures from WriteEntry, so callers only ever see
                // false.
                return false;
            }

        }

    }//end of class eventlogging
}
