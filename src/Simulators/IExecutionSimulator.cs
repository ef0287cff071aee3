using AutoMate.Constructs.v11.Shared.Settings;
using AutoMate.TaskBuilder.Execution;

namespace AutoMate.TaskBuilder.Simulators
{
    /// <summary>
    /// What the simulator side of ExecutionManager drives a run through: the manager attaches it
    /// to start, hands it the speed, and detaches it when the run stops.
    /// </summary>
    internal interface IExecutionSimulator
    {
        /// <summary>
        /// Whether sub-task popups are shown while the run goes on.
        /// </summary>
        bool DisplaySubTaskPopups { get; set; }

        /// <summary>
        /// Whether the simulator writes what it does to the debug output.
        /// </summary>
        bool Logging { get; set; }

        /// <summary>
        /// Starts driving the given manager's run.
        /// </summary>
        void AttachToApplication(ExecutionManager manager);

        /// <summary>
        /// Stops driving the run and lets go of the manager.
        /// </summary>
        void DetachFromApplication();

        /// <summary>
        /// Loads what the run needs before its first step.
        /// </summary>
        void LoadContext();

        /// <summary>
        /// Takes the speed to run at.
        /// </summary>
        void SetSpeed(UpdateSpeedSetting speed);
    }
}
