/*
 * Abstract base for entries in the toolbox tree. It holds a display name, an icon and an expanded
 * flag. Each subclass must filter itself by keyword, expand or collapse, and convert itself to a
 * step model. Subclasses keep the current filter text in m_KeywordFilter.
 */
using System.Windows.Media.Imaging;
namespace AutoMate.TaskBuilder.ViewModels
{
    public abstract class ToolboxBaseViewModel : ViewModelBase, IConvertibleToStepModel
    {
        #region Constructors

        public ToolboxBaseViewModel()
        {
        }

        #endregion Constructors

        #region Properties

        public string Name { get; set; }

        private bool m_IsExpanded;

        /// <summary>
        /// Gets or sets the expanded.
        /// </summary>
        /// <value>The expanded.</value>
        public bool IsExpanded
        {
            get { return m_IsExpanded; }
            set
            {
                //Prevents circular reference/endless loop.
                if (m_IsExpanded != value)
                {
                    m_IsExpanded = value;
                    base.RaisePropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Gets or sets the image source.
        /// </summary>
        /// <value>The image source.</value>
        public IconBitmapDecoder ImageSource { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Written by RefreshFilter in subclasses. ToolboxCategoryViewModel's view filter treats
        /// null or whitespace here as no filter.
        /// </summary>
        protected string m_KeywordFilter;

        public abstract void RefreshFilter(string partialKeyword);

        public abstract void ToggleExpandedCollapse(bool expand);

        public abstract StepModelBase ToStepModel();

        #endregion Methods        
    }
}
