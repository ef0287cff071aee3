using System.Windows.Media.Imaging;

namespace AutoMate.TaskBuilder.ViewModels
{
    public class ActivityViewModel : StepViewModelBase
    {
        public ActivityViewModel(FunctionViewModel function, StepModelBase model)
            : base(function, model)
        {
        }

        #region Public Properties

        public ActivityStepModel ActivityStepModel
        {
            get { return this.Model as ActivityStepModel; }
        }

        /// <summary>
        /// When no plugin activity is attached this is false, not an exception.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return (ActivityStepModel.PluginActivityModel != null) ? ActivityStepModel.PluginActivityModel.IsActive : false;
            }
        }

        public bool IsAvailable
        {
            get
            {
                return (ActivityStepModel.PluginActivityModel != null) ? ActivityStepModel.PluginActivityModel.IsAvailable : false;
            }
        }

        /// <summary>
        /// Gets or sets whether this ActivityStepModel is disabled for execution by the interpreter.
        /// </summary>
        public override bool IsDisabled
        {
            get
            {
                return this.ActivityStepModel.IsDisabled;
            }
            set
            {
                if (this.ActivityStepModel.IsDisabled != value)
                {
                    Model.SendPropertyEdited(Function, "IsDisabled", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the description for this ActivityStepModel.
        /// </summary>
        public string Description
        {
            get { return this.ActivityStepModel.Description; }
            set
            {
                if (this.ActivityStepModel.Description != value)
                {
                    Model.SendPropertyEdited(Function, "Description", value);
                }
            }
        }

        /// <summary>
        /// Gets the HTML formatted description for this ActivityStepModel.
        /// </summary>
        public string FormattedDescription
        {
            get { return this.ActivityStepModel.FormattedDescription; }
        }

        /// <summary>
        /// Gets or sets a custom description for this ActivityStepModel.
        /// </summary>
        public string CustomDescription
        {
            get { return this.ActivityStepModel.CustomDescription; }
            set
            {
                if (this.ActivityStepModel.CustomDescription != value)
                {
                    Model.SendPropertyEdited(Function, "CustomDescription", value);
                }
            }
        }

        /// <summary>
        /// Like IsActive, this is false when no plugin activity is attached.
        /// </summary>
        public bool HasCustomDescription
        {
            get { return (this.IsActive && !string.IsNullOrEmpty(this.ActivityStepModel.CustomDescription)); }
        }

        /// <summary>
        /// Gets an image for this ActivityStepModel if available.
        /// </summary>
        public IconBitmapDecoder ImageSource
        {
            get { return this.ActivityStepModel.ImageSource; }
        }

        /// <summary>
        /// Gets the friendly name of the activity this ActivityStepModel represents.
        /// </summary>
        public string ActivityName
        {
            get { return this.ActivityStepModel.ActivityName; }
        }

        /// <summary>
        /// Gets the name of the action method based on the PluginActivityModel.
        /// </summary>
        public string ActionName
        {
            get { return this.ActivityStepModel.ActionName; }
        }

        public bool IsStepEditable
        {
            get
            {
                return this.ActivityStepModel.IsStepEditable();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The null-conditional leaves the name blank when no plugin activity is attached.
        /// </summary>
        public override string ToString()
        {
            return string.Format("StepModel ({0})", ActivityStepModel.PluginActivityModel?.Name);
        }

        #endregion
    }
}
