/*
 * Code-behind for the attachment list, a CollectionViewBase that sets its display language from
 * the user's culture before it builds its XAML.
 */
using System.Windows.Controls;
using System.Windows;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.TaskBuilder.HelpersUI;

namespace AutoMate.TaskBuilder.Views
{
    /// <summary>
    /// Interaction logic for AttachmentCollectionView.xaml
    /// </summary>
    public partial class AttachmentCollectionView : CollectionViewBase
    {
        #region Constructors
        public AttachmentCollectionView()
        {
            // This runs before InitializeComponent so the elements created from XAML inherit it,
            // because WPF otherwise formats bound dates and numbers as en-US.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag);
            InitializeComponent();
        } 
        #endregion //Constructors
    }
}
