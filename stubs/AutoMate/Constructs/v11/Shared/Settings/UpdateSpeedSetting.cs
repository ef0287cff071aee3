// Stand-in for the execution speed setting of the AutoMate.Constructs.v11 library: how many
// whole seconds a simulated run waits between steps.

namespace AutoMate.Constructs.v11.Shared.Settings
{
    /// <summary>
    /// The speed a task is run at, as the delay between steps.
    /// </summary>
    public class UpdateSpeedSetting
    {
        /// <summary>
        /// Whole seconds between two steps; 0 runs without delay.
        /// </summary>
        public int DelayInSeconds { get; set; }
    }
}
