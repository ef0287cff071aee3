using System;
using System.Diagnostics;

namespace AutoMate.TaskBuilder.HelpersUI
{
    /// <summary>
    /// Measures how long a run has been going, for the elapsed time shown in the workspace.
    /// </summary>
    internal class ElapsedTimeHelper
    {
        private readonly Stopwatch m_Stopwatch = new Stopwatch();

        /// <summary>
        /// Starts measuring from zero; a second call starts over.
        /// </summary>
        public void Start()
        {
            m_Stopwatch.Restart();
        }

        /// <summary>
        /// Time since the last Start; zero before the first one.
        /// </summary>
        public TimeSpan TotalTime
        {
            get { return m_Stopwatch.Elapsed; }
        }
    }
}
