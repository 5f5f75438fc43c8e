// Stand-in for the SaciLog logging library, which no registry serves: only the members that src/ calls.
// Logger writes each entry as one line on the console's error stream.
using System;
using System.Collections.Generic;

namespace SaciLog {
    public enum TraceEventType { Verbose = 16 }

    public class LogEntry {
        public LogEntry(object message, string category, int priority, int eventId, TraceEventType severity, string title, IDictionary<string, object> properties) {
            Message = message;
            Severity = severity;
            Title = title;
        }

        public object Message { get; private set; }
        public TraceEventType Severity { get; private set; }
        public string Title { get; private set; }
    }

    public static class Logger {
        public static void Write(LogEntry entry) {
            Console.Error.WriteLine(entry.Severity + " [" + entry.Title + "] " + entry.Message);
        }

        public static void WriteError(string message) {
            Console.Error.WriteLine("Error: " + message);
        }
    }
}
