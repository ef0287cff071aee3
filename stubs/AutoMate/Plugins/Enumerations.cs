// Stand-in for the enumerations of the action plug-in host (AutoMate.Plugins): the toolbox
// categories of the actions, the block kind of an activity and the product suites an activity
// may be limited to.

namespace AutoMate.Plugins
{
    /// <summary>
    /// The toolbox category an action is listed under.
    /// </summary>
    public enum ActionCategory
    {
        /// <summary>Flow control: labels, conditions, loops, variables.</summary>
        Control,
        /// <summary>Desktop and window automation.</summary>
        GUIAutomation,
        /// <summary>Programming interfaces.</summary>
        API,
        /// <summary>Files and folders.</summary>
        File,
        /// <summary>Other applications.</summary>
        Integration,
        /// <summary>The operating system.</summary>
        System,
        /// <summary>Cloud services.</summary>
        Cloud,
        /// <summary>The web and browsers.</summary>
        Web
    }

    /// <summary>
    /// The kind of step an activity makes; For and If activities open a block.
    /// </summary>
    public enum ActivityType
    {
        /// <summary>A plain step.</summary>
        Command,
        /// <summary>A step that opens a loop block.</summary>
        For,
        /// <summary>A step that opens a condition block.</summary>
        If
    }

    /// <summary>
    /// The product suites; an activity's metadata names the suite it is limited to, or General.
    /// </summary>
    public enum AppSuite
    {
        /// <summary>Available in every suite.</summary>
        General,
        /// <summary>The desktop suite.</summary>
        AutoMateADesk,
        /// <summary>The enterprise edition of the desktop suite.</summary>
        AutoMateEnterprise,
        /// <summary>The process automation studio.</summary>
        BPAStudio,
        /// <summary>The enterprise server.</summary>
        Enterprise,
        /// <summary>The orchestrator, which keeps versioned tasks.</summary>
        Orchestrator,
        /// <summary>The OEM edition.</summary>
        Tangent
    }
}
