// Stand-in for the task document model of the AutoMate.Tasks library: an entry of the output
// log that a task run writes.
using System;
using System.Globalization;

namespace AutoMate.Tasks
{
    /// <summary>
    /// One line of the output log: what happened, where (function and 1-based step number, 0 for
    /// the task itself) and when.
    /// </summary>
    public class OutputLogEvent
    {
        /// <summary>
        /// Creates a log entry stamped with the current time.
        /// </summary>
        public OutputLogEvent(OutputLogEventType type, string functionName, int stepIndex, string text)
        {
            Type = type;
            FunctionName = functionName;
            StepIndex = stepIndex;
            Text = text ?? string.Empty;
            Time = DateTime.Now;
        }

        /// <summary>The kind of entry.</summary>
        public OutputLogEventType Type { get; private set; }

        /// <summary>The function that wrote the entry.</summary>
        public string FunctionName { get; private set; }

        /// <summary>The 1-based step number, 0 when the entry is about the task.</summary>
        public int StepIndex { get; private set; }

        /// <summary>The message.</summary>
        public string Text { get; private set; }

        /// <summary>When the entry was made.</summary>
        public DateTime Time { get; private set; }

        /// <summary>
        /// The entry as a log-file line: time, type, function and step, then the text.
        /// </summary>
        public string GetLogFileEntry()
        {
            string location = string.IsNullOrEmpty(FunctionName)
                ? string.Empty
                : (StepIndex > 0 ? string.Format(CultureInfo.InvariantCulture, " {0}:{1}", FunctionName, StepIndex) : " " + FunctionName);
            return string.Format(CultureInfo.InvariantCulture, "[{0:yyyy-MM-dd HH:mm:ss}] [{1}]{2} {3}", Time, Type, location, Text);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return GetLogFileEntry();
        }
    }
}
