/*
 * One log entry holding its text, its severity and a time stamp.
 */
using System;

namespace MvaAppShared.Logging
{
    public class LogMessage
    {
        public LogMessage(string message, MessageSeverity severity)
        {
            Message = message;
            Severity = severity;
        }

        public string Message { get; }

        public MessageSeverity Severity { get; }

        /// <summary>
        /// Stamped with local time at construction and settable, so a caller can replace the stamp.
        /// </summary>
        public DateTime DateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// The line a log shows.
        /// </summary>
        public override string ToString() => $"{DateTime:yyyy-MM-dd HH:mm:ss.fff} [{Severity}] {Message}";
    }
}
