using System.Collections.Generic;
using AutoMate.TaskBuilder.Constructs;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder
{
    /// <summary>
    /// Static access to the user preferences that App loaded at start-up (App.Instance.Preferences),
    /// for code that has no view model at hand.
    /// </summary>
    public static class Preferences
    {
        #region Public Properties
        /// <summary>
        /// The My Actions lists (favorites, snippets, recent, frequent) of the loaded preferences.
        /// </summary>
        public static Dictionary<MyActionType, List<MyActionItem>> MyActionItems
        {
            get { return App.Instance.Preferences.MyActionItems; }
        }

        /// <summary>
        /// The order in which the variables panel lists variables.
        /// </summary>
        public static VariablesSortOrder VariablesSortBy
        {
            get { return App.Instance.Preferences.VariablesSortBy; }
            set { App.Instance.Preferences.VariablesSortBy = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Writes the loaded preferences back to their file.
        /// </summary>
        public static void Save()
        {
            App.Instance.Preferences.Save();
        }
        #endregion
    }
}
