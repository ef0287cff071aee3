using System;
using System.Diagnostics;
using System.Threading;

namespace AutoMate.TaskBuilder.HelpersUI
{
    /// <summary>
    /// Waits a set time and then raises DelayEndedEvent once. The wait can be paused and continued
    /// with the time left. The event is raised on the synchronization context that was current at
    /// SetDelay (the UI thread when called from it), otherwise on a pool thread.
    /// </summary>
    internal class DelayHelper
    {
        #region Private Fields

        private readonly object m_Lock = new object();
        private Timer m_Timer;
        private SynchronizationContext m_Context;
        private readonly Stopwatch m_Stopwatch = new Stopwatch();
        private int m_RemainingMilliseconds;
        private bool m_IsPaused;

        #endregion

        #region Events

        /// <summary>
        /// Raised when a delay has run out.
        /// </summary>
        public event EventHandler DelayEndedEvent;

        #endregion

        #region Public Properties

        /// <summary>
        /// True from SetDelay until the delay ends, also while paused.
        /// </summary>
        public bool IsStarted { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts a delay of the given milliseconds, replacing any delay still pending. Zero or
        /// less ends it at once (still through the timer, so the caller returns first).
        /// </summary>
        public void SetDelay(int milliseconds)
        {
            lock (m_Lock)
            {
                m_Context = SynchronizationContext.Current;
                m_RemainingMilliseconds = Math.Max(0, milliseconds);
                m_IsPaused = false;
                IsStarted = true;
                StartTimer();
            }
        }

        /// <summary>
        /// Stops the clock of a running delay and keeps the time left.
        /// </summary>
        public void Pause()
        {
            lock (m_Lock)
            {
                if (!IsStarted || m_IsPaused)
                {
                    return;
                }

                m_Timer.Change(Timeout.Infinite, Timeout.Infinite);
                m_RemainingMilliseconds = Math.Max(0, m_RemainingMilliseconds - (int)m_Stopwatch.ElapsedMilliseconds);
                m_IsPaused = true;
            }
        }

        /// <summary>
        /// Runs a paused delay on with the time it had left.
        /// </summary>
        public void Continue()
        {
            lock (m_Lock)
            {
                if (!IsStarted || !m_IsPaused)
                {
                    return;
                }

                m_IsPaused = false;
                StartTimer();
            }
        }

        #endregion

        #region Private Methods

        private void StartTimer()
        {
            if (m_Timer == null)
            {
                m_Timer = new Timer(TimerFired, null, Timeout.Infinite, Timeout.Infinite);
            }

            m_Stopwatch.Restart();
            m_Timer.Change(m_RemainingMilliseconds, Timeout.Infinite);
        }

        private void TimerFired(object state)
        {
            SynchronizationContext context;
            lock (m_Lock)
            {
                if (!IsStarted || m_IsPaused)
                {
                    return;
                }

                IsStarted = false;
                context = m_Context;
            }

            if (context != null)
            {
                context.Post(s => RaiseDelayEnded(), null);
            }
            else
            {
                RaiseDelayEnded();
            }
        }

        private void RaiseDelayEnded()
        {
            EventHandler handler = DelayEndedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
