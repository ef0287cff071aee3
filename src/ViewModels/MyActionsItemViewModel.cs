/*
 * A node in the tree of stored actions shown in the task builder. Nodes are built as type roots
 * (favorites, snippets, recent, frequent), as folders, as snippets, or as favorite items. Each
 * node keeps its stored items (a folder's Items, or the root's list in Preferences.MyActionItems)
 * in step with its Children collection. It exposes a sorted view of Children for binding. A drag
 * first goes through IsValidDropData, which records the accepted data kind, and Drop then creates,
 * copies or moves nodes. Selection is reported upward to the root, and a double-click inserts the
 * node's steps into the selected task's current function.
 */
using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.Constructs;
using AutoMate.TaskBuilder.Helpers;
using AutoMate.TaskBuilder.HelpersUI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;

namespace AutoMate.TaskBuilder.ViewModels
{
    public class MyActionsItemViewModel : ViewModelBase, IDropable, IFocusable
    {
        /// <summary>
        /// Raised only on a root node. SetAsSelectedItem climbs from any node to the parentless
        /// root and raises it there, so listeners need only subscribe on roots.
        /// </summary>
        public delegate void SetSelectedItemDelegate(MyActionsItemViewModel selectedItem);
        public event SetSelectedItemDelegate SetSelectedItem;

        #region Private Members

        /// <summary>
        /// Its default collection view is exposed as SortedChildren. AddNewFolder, RemoveChildModel
        /// and Drop change this list and the stored items together.
        /// </summary>
        private readonly ObservableCollection<MyActionsItemViewModel> m_Children = new ObservableCollection<MyActionsItemViewModel>();
        /// <summary>
        /// Set down the whole subtree by the IsSortedByHeaderOnly setter. When true, children with
        /// equal OrderIndex are ordered by HeaderText.
        /// </summary>
        private bool m_IsSortedByHeaderOnly = false;
        private MyActionsItemViewModel m_Parent = null;
        /// <summary>
        /// A fresh Guid for each instance, not stored with the item. IsValidDropData and
        /// IsObjectParentOfCurrent compare nodes by it.
        /// </summary>
        private string m_ID = null;
        /// <summary>
        /// Null only on root nodes built by the workspace constructor. HeaderText, AddNewFolder,
        /// RemoveChildModel and IsValidDropData treat a null item as meaning "root".
        /// </summary>
        private MyActionItem m_Item = null;
        private bool m_IsEditing = false;
        private bool m_IsFocused = false;        
        private bool m_IsExpanded = false;
        /// <summary>
        /// Shown as the header only while m_Item is null, that is, on root nodes.
        /// </summary>
        private string m_BaseItemHeaderText = string.Empty;
        private IconBitmapDecoder m_ImageSource = null;
        private string m_ToolTipText = null;
        private bool m_IsActive = true;
        /// <summary>
        /// Written by IsValidDropData on each check and reset to null when the data is refused.
        /// </summary>
        private Type m_DropDataType = null;
        private MyActionType m_MyActionType;
        private WorkspaceViewModel m_Workspace = null;
        private RelayCommand m_ItemDoubleClickedCommand = null;

        #endregion

        #region Constructor
        
        /// <summary>
        /// Builds a favorite node that inherits workspace and list type from its parent, so parent
        /// must not be null. m_Item is assigned before the tooltip is read because HeaderText
        /// returns the item's name.
        /// </summary>
        public MyActionsItemViewModel(MyActionsItemViewModel parent, FavoriteItem item, IconBitmapDecoder ImageSource)
        {
            m_Workspace = parent.Workspace;
            m_Parent = parent;
            m_MyActionType = parent.MyActionType;
            m_ID = Guid.NewGuid().ToString();
            m_Item = item;            
            m_IsActive = item.Activity.IsActive;
            m_ImageSource = ImageSource;
            m_ToolTipText = HeaderText;
        }

        /// <summary>
        /// Builds a snippet node that is always typed Snippets, whatever the parent's type. Its
        /// tooltip shows the snippet's markup instead of its name.
        /// </summary>
        public MyActionsItemViewModel(MyActionsItemViewModel parent, SnippetItem item)
        {
            m_Workspace = parent.Workspace;
            m_MyActionType = MyActionType.Snippets;
            m_ID = Guid.NewGuid().ToString();
            m_Parent = parent;
            m_Item = item;
            using (Stream stream = Application.GetResourceStream(new Uri("pack://application:,,,/TORREVAN;component/Resources/Icons/list_bullet_16.ico")).Stream)
            {
                m_ImageSource = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None) as IconBitmapDecoder;
            }
            m_ToolTipText = item.AmlMarkup;
        }

        /// <summary>
        /// Builds a folder node that starts expanded, but IsExpanded still reports false until it
        /// has children. The tooltip is formatted from the list type and the folder name.
        /// </summary>
        public MyActionsItemViewModel(MyActionsItemViewModel parent, MyActionFolder item)
        {
            m_Workspace = parent.Workspace;
            m_Parent = parent;
            m_MyActionType = parent.MyActionType;
            m_IsExpanded = true;
            m_ID = Guid.NewGuid().ToString();
            m_Item = item;
            using (Stream stream = Application.GetResourceStream(new Uri("pack://application:,,,/TORREVAN;component/Resources/Icons/folder_16.ico")).Stream)
            {
                m_ImageSource = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None) as IconBitmapDecoder;
            }
            m_ToolTipText = string.Format(R.MyActionFolderTooltipStringFormat, m_MyActionType, HeaderText);
        }

        /// <summary>
        /// Builds a parentless root node for one list type. Any value not matched by a case falls
        /// through to the favorites header and icon.
        /// </summary>
        public MyActionsItemViewModel(WorkspaceViewModel WorkSpace, MyActionType myActionType)
        {            
            m_Workspace = WorkSpace;
            m_MyActionType = myActionType;
            m_IsExpanded = true;
            var imageName = string.Empty;
            // Reads the property, which already returns the value assigned just above.
            switch(MyActionType)
            {
                case MyActionType.Snippets:
                    m_BaseItemHeaderText = R.MyActionSnippets;
                    imageName = "pack://application:,,,/TORREVAN;component/Resources/Icons/snippet_16.ico";
                    break;
                case MyActionType.Recent:
                    m_BaseItemHeaderText = R.MyActionRecent;
                    imageName = "pack://application:,,,/TORREVAN;component/Resources/Icons/history_16.ico";
                    break;
                case MyActionType.Frequent:
                    m_BaseItemHeaderText = R.MyActionFrequent;
                    imageName = "pack://application:,,,/TORREVAN;component/Resources/Icons/frequent_16.ico";
                    break;
                case MyActionType.Favorites:
                default:
                    m_BaseItemHeaderText = R.MyActionFavorites;
                    imageName = "pack://application:,,,/TORREVAN;component/Resources/Icons/favorite_16.ico";
                    break;
            }
            m_ID = Guid.NewGuid().ToString();
            m_Parent = null;
            m_Item = null;
            using (Stream stream = Application.GetResourceStream(new Uri(imageName)).Stream)
            {
                m_ImageSource = BitmapDecoder.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None) as IconBitmapDecoder;
            }
            m_ToolTipText = HeaderText;
        }

        #endregion

        #region Public Properties

        public ObservableCollection<MyActionsItemViewModel> Children
        {
            get
            {
                return m_Children;
            }
        }

        /// <summary>
        /// GetDefaultView hands back the same shared view for the same collection. The sort
        /// descriptions set in SetChildrenSortOrder therefore stay on it and apply to every binding
        /// of Children that uses the default view.
        /// </summary>
        public ICollectionView SortedChildren
        {
            get
            {
                return CollectionViewSource.GetDefaultView(m_Children);
            }
        }

        public bool IsSortedByHeaderOnly
        {
            get
            {
                return m_IsSortedByHeaderOnly;
            }
            set
            {
                // Each child has its editing cancelled, gets the flag recursively and refreshes
                // its own view. Setting this on a root therefore re-sorts every level below it.
                m_IsSortedByHeaderOnly = value;
                foreach (var child in m_Children)
                {
                    child.IsEditing = false;
                    child.IsSortedByHeaderOnly = value;
                    child.SortedChildren.Refresh();
                }
                SetChildrenSortOrder();
                RaisePropertyChanged("IsSortedByHeaderOnly");
            }
        }

        /// <summary>
        /// On root nodes this returns the fixed header. On every other node it returns the stored
        /// item's name.
        /// </summary>
        public string HeaderText
        {
            get
            {                
                if (m_Item == null)
                {
                    return m_BaseItemHeaderText;
                }
                return m_Item.Name;
            }
            set
            {
                // Setting the same name does nothing. A different name is checked by the parent
                // against siblings of the same kind (folder or not). Example: siblings "A" and
                // "B", renaming "A" to "B" makes CheckAndGetName return "B (1)", so the rename is
                // refused, a message is shown and edit mode reopens. An empty value is also
                // refused, because it is replaced by a default name that differs from it.
                if (!m_Item.Name.Equals(value))
                {
                    var newName = m_Parent.CheckAndGetName(value, m_Item is MyActionFolder);
                    if (newName.Equals(value))
                    {
                        m_Item.Name = value;
                        RaisePropertyChanged("HeaderText");
                        // Preferences are saved only for folders and snippets. A favorite renamed
                        // here changes only the in-memory name.
                        if (HeaderIsEditable)
                        {
                            AutoMate.TaskBuilder.Preferences.Save();
                        }
                    }
                    else
                    {
                        MessageBoxHelper.ShowMessageBox(R.DialogNameAlreadyExists);
                        SetToEditMode();
                    }
                }
            }
        }

        public MyActionsItemViewModel Parent
        {
            get
            {
                return m_Parent;
            }
        }

        public string ID
        {
            get
            {
                return m_ID;
            }
        }

        public MyActionItem Item
        {
            get
            {
                return m_Item;
            }
        }

        public bool HeaderIsEditable
        {
            get
            {
                // True only for folders and snippets. Root, favorite, recent and frequent nodes
                // keep their headers.
                return m_Item is MyActionFolder || m_Item is SnippetItem;
            }
        }

        public bool IsEditing
        {
            get
            {
                return m_IsEditing;
            }
            set
            {
                m_IsEditing = value;
                RaisePropertyChanged("IsEditing");
            }
        }

        public bool IsFocused
        {
            get
            {
                return m_IsFocused;
            }
            set
            {
                m_IsFocused = value;
                RaisePropertyChanged("IsFocused");
            }
        }
        
        public bool IsActive
        {
            get
            {
                return m_IsActive;
            }
            set
            {
                if (!m_IsActive.Equals(value))
                {
                    m_IsActive = value;
                    RaisePropertyChanged("IsActive");
                }
            }
        }

        public bool IsExpanded
        {
            get
            {
                // A childless node always reports collapsed. The stored flag is kept, so the node
                // shows its earlier state once children are added.
                if (Children.Count > 0)
                    return m_IsExpanded;
                else
                    return false;
            }
            set
            {
                m_IsExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }

        public IconBitmapDecoder ImageSource
        {
            get
            {
                return m_ImageSource;
            }
        }

        /// <summary>
        /// Children are sorted by this value in descending order. Within favorites and snippets,
        /// folders (1) come before items (0). Frequent items are ordered by use count, so counts 5
        /// and 2 list the 5 first. Recent items are ordered by timestamp ticks, so the newest comes
        /// first.
        /// </summary>
        public long OrderIndex
        {
            get
            {
                if (m_Item is MyActionFolder)
                    return 1;
                if (m_Item is FrequentItem)
                    return ((FrequentItem)m_Item).Count;
                if (m_Item is RecentItem)
                    return ((RecentItem)m_Item).TimeStamp.Ticks;
                return 0;
            }
        }

        public string ToolTipText
        {
            get
            {
                return m_ToolTipText;
            }
        }

        public Type DropDataType
        {
            get
            {
                return m_DropDataType;
            }
        }

        public MyActionType MyActionType
        {
            get
            {
                return m_MyActionType;
            }
        }

        public WorkspaceViewModel Workspace
        {
            get
            {
                return m_Workspace;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Only children of the same kind count as clashes, so a folder and a snippet may share a
        /// name. The lambda captures newName, so each loop pass tests the latest candidate.
        /// Suffixes always build on baseName: with "X" and "X (1)" present, the result is "X (2)".
        /// Comparison is an ordinal, case-sensitive Equals.
        /// </summary>
        private string CheckAndGetName(string baseName, bool isFolder = false)
        {
            if (String.IsNullOrEmpty(baseName))
            {
                // A null or empty name is replaced by the default new-snippet or new-folder text
                // before numbering.
                baseName = GetBaseName(isFolder);
            }

            int x = 1;
            var newName = baseName;
            while (Children.Where(h=>newName.Equals(h.HeaderText) && (((h.Item is MyActionFolder) && isFolder)  || (!(h.Item is MyActionFolder) && !isFolder ))).Count() > 0)
            {
                newName = string.Format("{0} ({1})", baseName, x);
                x++;
            }
            return newName;
        }

        private bool NameIsAccepted(MyActionsItemViewModel model,string newName)
        {
            return true;
        }

        private string GetBaseName(bool isFolder)
        {
            var name = R.NewSnippet;
            if (isFolder)
            {
                name = R.NewFolder;
            }
            return name;
        }

        /// <summary>
        /// Walks from this node's parent up to the root and reports whether any ancestor has the
        /// given ID. This node's own ID is not checked.
        /// </summary>
        private bool IsObjectParentOfCurrent(string folderID)
        {
            MyActionsItemViewModel current = Parent;
            while (current != null)
            {                
                if (current.ID == folderID)
                {
                    return true;
                }
                current = current.Parent;
            }
            return false;
        }
        #endregion

        #region Public Methods
        
        /// <summary>
        /// The folder is added to the stored items first and appended there even when index is
        /// given; index only places the view model in Children. Selecting the new node and opening
        /// edit mode lets the user rename the generated name at once.
        /// </summary>
        public void AddNewFolder(int index=-1)
        {
            var folder = new MyActionFolder();
            folder.Name = CheckAndGetName(null, true);
            if (Item is MyActionFolder)
            {
                ((MyActionFolder)Item).Items.Add(folder);
            }
            else
            {
                TaskBuilder.Preferences.MyActionItems[MyActionType].Add(folder);
            }
            MyActionsItemViewModel newModel = new MyActionsItemViewModel(this, folder);
            if (index >= 0)
            {
                Children.Insert(index, newModel);
            }
            else
            {
                Children.Add(newModel);
            }
            IsExpanded = true;
            newModel.SetAsSelectedItem();
            newModel.SetToEditMode();
        }

        /// <summary>
        /// A root removes from the stored list of its type; any other parent is treated as a
        /// folder.
        /// </summary>
        public void RemoveChildModel(MyActionsItemViewModel child)
        {
            Children.Remove(child);
            if (Item == null)
            {
                AutoMate.TaskBuilder.Preferences.MyActionItems[MyActionType].Remove(child.Item);
            }
            else
            {
                ((MyActionFolder)Item).Items.Remove(child.Item);
            }
        }

        /// <summary>
        /// Needs a parent, so it applies only to non-root nodes.
        /// </summary>
        public void RemoveFromParent()
        {
            Parent.RemoveChildModel(this);
        }

        /// <summary>
        /// A recent item takes the current time and a frequent item's count grows by one, which
        /// moves them up in the descending OrderIndex sort. Other item kinds are left unchanged.
        /// </summary>
        public void SetOrderIndex()
        {
            if (m_Item is RecentItem)
            {
                ((RecentItem)m_Item).TimeStamp = DateTime.Now;
                RaisePropertyChanged("OrderIndex");
            }
            else if(m_Item is FrequentItem)
            {
                ((FrequentItem)m_Item).Count++;
                RaisePropertyChanged("OrderIndex");
            }
        }

        /// <summary>
        /// Clears before adding, so repeated calls never stack duplicate sort descriptions.
        /// OrderIndex is always the first key, and HeaderText is added as a tie-break only while
        /// m_IsSortedByHeaderOnly is set.
        /// </summary>
        internal void SetChildrenSortOrder()
        {
            SortedChildren.SortDescriptions.Clear();
            SortedChildren.SortDescriptions.Add(new SortDescription("OrderIndex", ListSortDirection.Descending));

            if (m_IsSortedByHeaderOnly)
            {
                SortedChildren.SortDescriptions.Add(new SortDescription("HeaderText", ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// Changes only the back reference; Children of the old and new parents are not touched.
        /// Drop calls it after the node has been removed from its old parent.
        /// </summary>
        public void SetParent(MyActionsItemViewModel parent)
        {
            m_Parent = parent;
        }

        /// <summary>
        /// The climb starts at Parent, so calling this on a root raises nothing. For a direct child
        /// of a root, the first pass finds the root and raises the event with this node.
        /// </summary>
        public void SetAsSelectedItem()
        {
            MyActionsItemViewModel itemToSet = Parent;
            while (itemToSet != null)
            {
                if (itemToSet.Parent == null)
                {
                    itemToSet.RaiseSetSelectedItem(this);
                    break;
                }
                itemToSet = itemToSet.Parent;
            }
        }

        /// <summary>
        /// The setter notifies even without a change, so going false then true makes listeners see
        /// a fresh switch to true even when editing was already on.
        /// </summary>
        internal void SetToEditMode()
        {
            IsEditing = false;
            IsEditing = true;
        }

        /// <summary>
        /// Sends false then true for the same reason as SetToEditMode, so a focus request repeats
        /// even when the flag is already set.
        /// </summary>
        internal void Focus()
        {
            IsFocused = false;
            IsFocused = true;
        }

        private void RaiseSetSelectedItem(MyActionsItemViewModel selectedItem)
        {
            if (SetSelectedItem != null)
                SetSelectedItem(selectedItem);
        }

        #endregion
        #region Double Clicked Command
        public ICommand ItemDoubleClickedCommand
        {
            get
            {
                // Created once on first read and reused afterwards.
                if (m_ItemDoubleClickedCommand == null)
                {
                    m_ItemDoubleClickedCommand = new RelayCommand(param => this.ItemDoubleClickedCommandExecuted(param), param => this.ItemDoubleClickedCommandCanExecute(param));
                }
                return m_ItemDoubleClickedCommand;
            }
        }

        private void ItemDoubleClickedCommandExecuted(object parameter)
        {
            // Acts only when this node is the current selection of the workspace's MyActions.
            // Folders and roots are ignored.
            if (Workspace.MyActions.SelectedItem == this && Item != null && !(Item is MyActionFolder))
            {                
                if (Item is SnippetItem)
                {
                    var snippet = (SnippetItem)Item;                    
                    // Snippet markup is parsed into steps and added to the current function as a
                    // batch.
                    var steps = ClipboardHelper.GetStepsFromString(snippet.AmlMarkup);
                    Workspace.SelectedTask.CurrentFunction.AddSteps(steps,-1, false);
                }
                else
                {
                    FavoriteItem item = Item as FavoriteItem;
                    // Any other item is read as a favorite, and its activity is converted to one
                    // new step model.
                    var step = (IConvertibleToStepModel)item.Activity;
                    Workspace.SelectedTask.CurrentFunction.RequestInsertNewStep(step.ToStepModel(),-1, false);
                }
            }
        }
        private bool ItemDoubleClickedCommandCanExecute(object parameter)
        {
            try
            {
                // Allowed only when no run is in progress, a task is selected with its flowchart
                // panel shown, and this node holds a non-folder item. Any exception during the
                // check counts as not allowed.
                return !Workspace.IsRunningState() && Workspace.SelectedTask != null && Workspace.SelectedTask.SelectedPanel == TaskPanel.Flowchart && Item != null && !(Item is MyActionFolder);
            }
            catch { return false; }
        }
        #endregion
        #region Interface Implementation

        #region IDropable Interface

        /// <summary>
        /// This records which kind of data was accepted in m_DropDataType, the format in which the
        /// drop behaviour then takes the data for Drop.
        /// </summary>
        public bool IsValidDropData(IDataObject dataObject)
        {
            bool isValid = false;
            m_DropDataType = null;
            // Only folders and roots of the favorites and snippets lists accept drops; recent and
            // frequent lists refuse every drop.
            if ((Item is MyActionFolder || Item == null) && (MyActionType == MyActionType.Favorites || MyActionType == MyActionType.Snippets))
            {
                if (dataObject.GetDataPresent(typeof(IConvertibleToStepModel)))
                {
                    object data = dataObject.GetData(typeof(IConvertibleToStepModel));
                    // Snippets take a collection of steps or a single step view model. Favorites
                    // take one step only, and not a region, end-region or comment.
                    if (m_MyActionType == MyActionType.Snippets && (data is IEnumerable || data is StepViewModelBase))
                    {
                        isValid = true;
                        m_DropDataType = typeof(IConvertibleToStepModel);
                    }
                    else if (m_MyActionType == MyActionType.Favorites && !(data is IEnumerable) &&
                        !(data is RegionViewModel) && !(data is CommentViewModel) && !(data is EndRegionViewModel)
                      )
                    {
                        isValid = true;
                        m_DropDataType = typeof(IConvertibleToStepModel);
                    }
                }
                else if (dataObject.GetDataPresent(typeof(MyActionsItemViewModel)))
                {
                    MyActionsItemViewModel data = (MyActionsItemViewModel)dataObject.GetData(typeof(MyActionsItemViewModel));
                    // A node dropped on itself, or a root being dragged (no parent), is refused.
                    if (data != this && data.Parent != null)
                    {
                        // Recent and frequent items may go into any favorites folder or root as a
                        // copy.
                        if ((MyActionType == MyActionType.Favorites) && (data.MyActionType == MyActionType.Frequent || data.MyActionType == MyActionType.Recent))
                        {
                            isValid = true;
                            m_DropDataType = typeof(MyActionsItemViewModel);
                        }
                        else if (data.MyActionType == MyActionType && data.Parent.ID.Equals(ID) == false && (!(data.Item is MyActionFolder) || !IsObjectParentOfCurrent(data.ID)))
                        {
                            isValid = true;
                            m_DropDataType = typeof(MyActionsItemViewModel);
                        }
                    }
                }
            }
            return isValid;
        }

        public void Drop(object data, int index = -1)
        {
            MyActionsItemViewModel newModel;
            MyActionItem newItem;
            bool setParent = false;
            bool nameWasChanged = false;
            // The dropped data tells its kind, so a direct call (Add to favorites, Create snippet)
            // is not taken for the kind that an earlier drag recorded.
            if (data is MyActionsItemViewModel)
            {
                MyActionsItemViewModel _data = (MyActionsItemViewModel)data;
                // The dragged name is checked against this node's children of the same kind.
                // nameWasChanged later decides whether the drop is cancelled or edit mode opens.
                var newName = CheckAndGetName(_data.Item.Name, _data.Item is MyActionFolder);
                nameWasChanged = !newName.Equals(_data.Item.Name);
                if (_data.Item is MyActionFolder)
                {
                    // A folder moves as the same view model, so its children come along. Only its
                    // name is adjusted when it clashes.
                    newModel = _data;
                    newItem = _data.Item;
                    newItem.Name = newName;
                    setParent = true;
                }
                else
                {
                    if(MyActionType == MyActionType.Snippets)
                    {
                        // A snippet is copied with the free name. Example: dropping "A" where "A"
                        // exists gives a copy named "A (1)", which opens in edit mode.
                        var oldItem = (SnippetItem)_data.Item;
                        var item = new SnippetItem() { Name = newName, AmlMarkup = oldItem.AmlMarkup };                        
                        newModel = new MyActionsItemViewModel(this, item);
                        newItem = item;
                    }
                    else
                    {
                        // A favorite that clashes by name is not added. The method returns before
                        // the source is removed, so nothing changes.
                        if(nameWasChanged)
                        {
                            return;
                        }
                        var oldItem = (FavoriteItem)_data.Item;
                        var item = new FavoriteItem() { Name = oldItem.Name, AmlTagname = oldItem.AmlTagname, AmlActivity = oldItem.AmlActivity };                        
                        newModel = Workspace.MyActions.GetMyActionItem(this, item);                        
                        newItem = item;
                    }
                }
                // Dragging out of favorites or snippets is a move, so the source node is removed.
                // Items from recent and frequent stay where they are, which makes the drop a copy.
                if (_data.MyActionType == MyActionType.Favorites || _data.MyActionType == MyActionType.Snippets)
                {
                    // Must run before SetParent, because RemoveFromParent removes from the node's
                    // current Parent. Reversing the order would remove the folder from this node
                    // instead.
                    _data.RemoveFromParent();
                    if (setParent)
                    {
                        _data.SetParent(this);

                    }
                }
            }
            else if(MyActionType == MyActionType.Snippets)
            {
                StringBuilder sb = new StringBuilder();
                if (data is IEnumerable)
                {                    
                    // Each step's markup is written on its own line in selection order.
                    foreach(IConvertibleToStepModel step in ((IEnumerable)data))
                    {
                        var stepViewModel = (StepViewModelBase)step;
                        if(step is CommentViewModel)
                        {
                            XmlDocument doc = new XmlDocument();
                            // XML comment text may not contain "--" or end with "-", so every
                            // hyphen is replaced before the comment node is created.
                            var txt = stepViewModel.AmlMarkup.Replace("-","&#45;");
                            var txtElement = doc.CreateComment(txt);
                            sb.AppendLine(txtElement.OuterXml);
                        }
                        else
                        {
                            sb.AppendLine(stepViewModel.AmlMarkup);
                        }
                    }                    
                }
                else
                {
                    var stepViewModel = (StepViewModelBase)data;
                    if (data is CommentViewModel)
                    {
                        XmlDocument doc = new XmlDocument();
                        var txtElement = doc.CreateComment(stepViewModel.AmlMarkup.Replace("-","&#45;"));
                        sb.AppendLine(txtElement.OuterXml);
                    }
                    else
                    {
                        sb.AppendLine(stepViewModel.AmlMarkup);
                    }
                    
                }
                // The new snippet gets a default numbered name. Trailing newline characters are
                // trimmed, so two steps "<a/>" and "<b/>" give "<a/>" and "<b/>" joined by one
                // newline.
                var item = new SnippetItem() { Name = CheckAndGetName(null, false), AmlMarkup = sb.ToString().TrimEnd(Environment.NewLine.ToCharArray()) };
                newModel = new MyActionsItemViewModel(this, item);
                newItem = item;
            }
            else
            {
                var step = (ActivityStepModel)((IConvertibleToStepModel)data).ToStepModel();
                // Favorites are named from activity and action. Example: activity "File" with
                // action "Copy" gives "File (Copy)". A non-folder child with that exact name makes
                // the drop do nothing.
                var name = string.Format("{0} ({1})", step.ActivityName, step.ActionName);
                if (Children.Where(h => !(h.Item is MyActionFolder) && h.HeaderText == name).Count() > 0)
                {
                    return;
                }
                var item = new FavoriteItem() { Name = name, AmlTagname = step.Aml.ActionTag, AmlActivity = step.Aml.ActivityId };
                newModel = Workspace.MyActions.GetMyActionItem(this, item);
                // A step whose activity isn't available gives no item, and nothing is added.
                if (newModel == null)
                {
                    return;
                }
                newItem = item;
            }
            // The stored item goes into this folder's Items, or into the list of this type when
            // this node is a root.
            if (Item is MyActionFolder)
            {
                ((MyActionFolder)Item).Items.Add(newItem);
            }
            else
            {
                AutoMate.TaskBuilder.Preferences.MyActionItems[MyActionType].Add(newItem);
            }
            // The new node is always appended and selected. With && binding tighter than ||, edit
            // mode opens when the name was changed or when a snippet was made from dropped steps.
            // Otherwise only command states are re-queried, so ItemDoubleClickedCommand and other
            // commands can update.
            Children.Add(newModel);
            IsExpanded = true;
            newModel.SetAsSelectedItem();
            if (nameWasChanged || (newModel.Item is MyActionFolder && !setParent) || newModel.Item is SnippetItem && !(data is MyActionsItemViewModel) )
            {
                newModel.SetToEditMode();
            }
            else
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }
        #endregion
        #endregion
    }
}
