namespace AutoMate.Resources.TaskBuilder
{
    /// <summary>
    /// The Task Builder's strings. The texts read at run time come from RText.resx, whose class
    /// (RText) the build generates and R inherits, so R.Key reads them. The texts that Description
    /// attributes name (TaskBuilder.cs) must be compile-time constants, so they stand here.
    /// </summary>
    public class R : RText
    {
        #region Constants for attribute arguments

        /// <summary>
        /// Text of VariablesSortOrder.Declaration.
        /// </summary>
        public const string WizardTaskBuilderVariabelDeclarationOrderDescription = "Declaration order";

        /// <summary>
        /// Text of VariablesSortOrder.Ascending.
        /// </summary>
        public const string WizardTaskBuilderSortVariablesAscendingDescription = "Ascending";

        /// <summary>
        /// Text of VariablesSortOrder.Descending.
        /// </summary>
        public const string WizardTaskBuilderSortVariablesDescendingDescription = "Descending";

        /// <summary>
        /// Text of DebuggerScreenLocation.Do_not_show.
        /// </summary>
        public const string WizardTaskBuilderDebuggerDoNotShow = "Do not show";

        /// <summary>
        /// Text of DebuggerScreenLocation.Top_Left.
        /// </summary>
        public const string WizardTaskBuilderDebuggerTopLeft = "Top left";

        /// <summary>
        /// Text of DebuggerScreenLocation.Top_Right.
        /// </summary>
        public const string WizardTaskBuilderDebuggerTopRight = "Top right";

        /// <summary>
        /// Text of DebuggerScreenLocation.Bottom_Left.
        /// </summary>
        public const string WizardTaskBuilderDebuggerBottomLeft = "Bottom left";

        /// <summary>
        /// Text of DebuggerScreenLocation.Bottom_Right.
        /// </summary>
        public const string WizardTaskBuilderDebuggerBottomRight = "Bottom right";

        /// <summary>
        /// Text of SoundOnError.Never.
        /// </summary>
        public const string WizardTaskBuilderSoundOnErrorNever = "Never";

        /// <summary>
        /// Text of SoundOnError.Default.
        /// </summary>
        public const string WizardTaskBuilderSoundOnErrorDefault = "Default sound";

        /// <summary>
        /// Text of SoundOnError.Custom.
        /// </summary>
        public const string WizardTaskBuilderSoundOnErrorCustom = "Custom sound";

        /// <summary>
        /// Text of IncludeErrorDescriptions.Always.
        /// </summary>
        public const string WizardTaskBuilderIncludeErrorDescriptions_Always = "Always";

        /// <summary>
        /// Text of IncludeErrorDescriptions.WhenDifferent.
        /// </summary>
        public const string WizardTaskBuilderIncludeErrorDescriptions_WhenDifferent = "When different";

        /// <summary>
        /// Text of IncludeErrorDescriptions.Never.
        /// </summary>
        public const string WizardTaskBuilderIncludeErrorDescriptions_Never = "Never";

        #endregion
    }
}
