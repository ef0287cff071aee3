// Stand-in for the task document model of the AutoMate.Tasks library: the step recorder's data
// kept with a recorded step.
using System;

namespace AutoMate.Tasks.Constructs
{
    /// <summary>
    /// The step recorder's data of a step, held in its markup as
    /// AM_RECORDERPROPERTIES="RecordID=...,StepID=...,StepLabel=...".
    /// </summary>
    public class RecorderStepConstruct
    {
        /// <summary>
        /// Creates empty recorder data.
        /// </summary>
        public RecorderStepConstruct()
        {
        }

        /// <summary>
        /// Reads recorder data from the AM_RECORDERPROPERTIES text (comma-separated key=value
        /// pairs in the order ToString writes them; the label, last, keeps its commas; unknown
        /// keys are ignored).
        /// </summary>
        public RecorderStepConstruct(string recorderProperties)
        {
            if (string.IsNullOrEmpty(recorderProperties))
            {
                return;
            }
            foreach (string pair in recorderProperties.Split(new[] { ',' }, 3))
            {
                int equals = pair.IndexOf('=');
                if (equals <= 0)
                {
                    continue;
                }
                string key = pair.Substring(0, equals).Trim();
                string value = pair.Substring(equals + 1);
                if (string.Equals(key, "RecordID", StringComparison.OrdinalIgnoreCase))
                {
                    RecordID = value;
                }
                else if (string.Equals(key, "StepID", StringComparison.OrdinalIgnoreCase))
                {
                    StepID = value;
                }
                else if (string.Equals(key, "StepLabel", StringComparison.OrdinalIgnoreCase))
                {
                    StepLabel = value;
                }
            }
        }

        /// <summary>The recording the step came from.</summary>
        public string RecordID { get; set; }

        /// <summary>The recorded action the step belongs to (shared by its steps).</summary>
        public string StepID { get; set; }

        /// <summary>The label the recorder gave the step.</summary>
        public string StepLabel { get; set; }

        /// <summary>
        /// The data as AM_RECORDERPROPERTIES text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("RecordID={0},StepID={1},StepLabel={2}", RecordID, StepID, StepLabel);
        }
    }
}
