using System;

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// Carries the expression builder data that the workspace asks its listeners to merge.
    /// </summary>
    public class DataMergeEventArgs : EventArgs
    {
        #region Public Properties
        /// <summary>
        /// The data to merge, as XML text.
        /// </summary>
        public string Data { get; set; }
        #endregion
    }
}
