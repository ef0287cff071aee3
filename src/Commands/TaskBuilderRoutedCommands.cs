/*
 * Provides the task builder's shared command objects and sets how standard WPF commands look on
 * the ribbon. RegisterUIProvidersForNonRibbonCommands gives each built-in ApplicationCommands
 * entry it handles a label and a large and small icon, and adds one keyboard gesture to SaveAs.
 * Every other public property builds one command on its first read, stores it in a private static
 * field and returns that same object on every later read. Because of this, bindings, handlers and
 * key gestures attached anywhere all land on one instance. Gestures are added inside the creation
 * branch, so each one is registered once however often the property is read. The properties do not
 * depend on each other or on the registration method, so they can be read in any order.
 */
using System.Windows;
using System.Windows.Input;
using AutoMate.Resources.TaskBuilder;
using ActiproSoftware.Windows.Controls.Ribbon.Input;

namespace AutoMate.TaskBuilder.Commands
{
    /// <summary>
    /// All members are static and the class holds no instance state. Each command property
    /// therefore behaves as a process-wide singleton, shared by every window, menu and control that
    /// reads it.
    /// </summary>
    public class TaskBuilderRoutedCommands
    {
        /// <summary>
        /// Registers a ribbon UI provider with the Actipro RibbonCommandUIManager for built-in WPF
        /// ApplicationCommands, which are not RibbonCommand instances. Each provider pairs a label
        /// from the R resource class with two image paths, which the file names mark as 32-pixel
        /// and 16-pixel. This step changes only appearance, except for the SaveAs gesture below. A
        /// second call would add another Ctrl+Shift+S gesture, because that collection belongs to
        /// the shared built-in SaveAs object.
        /// </summary>
        public static void RegisterUIProvidersForNonRibbonCommands()
        {
            // Task Commands
            RibbonCommandUIManager.Register(ApplicationCommands.New, new RibbonCommandUIProvider(R.CommonNew, "/TORREVAN;component/Resources/Icons/task_32.png", "/TORREVAN;component/Resources/Icons/task_16.png"));
            // The image paths are pack URIs into the TORREVAN assembly. The first path after the
            // label is the large 32-pixel image and the second the small 16-pixel one, the same
            // position order used by the RibbonCommand constructor calls further down.
            RibbonCommandUIManager.Register(ApplicationCommands.Open, new RibbonCommandUIProvider(R.CommonOpen, "/TORREVAN;component/Resources/Icons/open_32.png", "/TORREVAN;component/Resources/Icons/open_16.png"));
            // Close names its files close-32x32.png and close-16x16.png, unlike the _32/_16 suffix
            // used by its neighbours. Renaming or replacing the icon set has to cover both naming
            // schemes.
            RibbonCommandUIManager.Register(ApplicationCommands.Close, new RibbonCommandUIProvider(R.CommonClose, "/TORREVAN;component/Resources/Icons/close-32x32.png", "/TORREVAN;component/Resources/Icons/close-16x16.png"));

            // Edit Commands

            RibbonCommandUIManager.Register(ApplicationCommands.Copy,        new RibbonCommandUIProvider(R.CommonCopy,    "/TORREVAN;component/Resources/Icons/copy_32.png",   "/TORREVAN;component/Resources/Icons/copy_16.png"));
            // Cut, like the other edit commands registered here, keeps the default gestures the
            // built-in WPF command already carries, such as Ctrl+X. This registration supplies
            // only the label and the two images.
            RibbonCommandUIManager.Register(ApplicationCommands.Cut,         new RibbonCommandUIProvider(R.CommonCut,     "/TORREVAN;component/Resources/Icons/cut_32.png",    "/TORREVAN;component/Resources/Icons/cut_16.png"));
            RibbonCommandUIManager.Register(ApplicationCommands.Delete,      new RibbonCommandUIProvider(R.CommonDelete,  "/TORREVAN;component/Resources/Icons/delete_32.png", "/TORREVAN;component/Resources/Icons/delete_16.png"));
            RibbonCommandUIManager.Register(ApplicationCommands.Find,        new RibbonCommandUIProvider(R.CommonFind,    "/TORREVAN;component/Resources/Icons/find_32.png",   "/TORREVAN;component/Resources/Icons/find_16.png"));
            RibbonCommandUIManager.Register(ApplicationCommands.Replace,     new RibbonCommandUIProvider(R.CommonReplace, "/TORREVAN;component/Resources/Icons/replace_32.png", "/TORREVAN;component/Resources/Icons/replace_16.png"));
            RibbonCommandUIManager.Register(ApplicationCommands.Help,        new RibbonCommandUIProvider(R.CommonHelp,    "/TORREVAN;component/Resources/Icons/help_32.png",    "/TORREVAN;component/Resources/Icons/help_16.png"));
            RibbonCommandUIManager.Register(ApplicationCommands.Paste,       new RibbonCommandUIProvider(R.CommonPaste,   "/TORREVAN;component/Resources/Icons/paste_32.png",   "/TORREVAN;component/Resources/Icons/paste_16.png"));
            RibbonCommandUIManager.Register(ApplicationCommands.Redo,        new RibbonCommandUIProvider(R.CommonRedo,    "/TORREVAN;component/Resources/Icons/redo_32.png",    "/TORREVAN;component/Resources/Icons/redo_16.png"));
            RibbonCommandUIManager.Register(ApplicationCommands.Undo,        new RibbonCommandUIProvider(R.CommonUndo,    "/TORREVAN;component/Resources/Icons/undo_32.png",    "/TORREVAN;component/Resources/Icons/undo_16.png"));
            // Save keeps its built-in Ctrl+S gesture. SaveAs takes Ctrl+Shift+S and
            // SaveTaskAndClose takes Ctrl+Alt+S, so the three save variants are told apart only by
            // their modifiers.
            RibbonCommandUIManager.Register(ApplicationCommands.Save,        new RibbonCommandUIProvider(R.CommonSave,    "/TORREVAN;component/Resources/Icons/save_32.png",    "/TORREVAN;component/Resources/Icons/save_16.png"));
            // The gesture goes into the InputGestures collection of the shared
            // ApplicationCommands.SaveAs object. It therefore works wherever SaveAs has a
            // CommandBinding in the application, not only on the ribbon, and it is added before
            // the provider for SaveAs is registered.
            ApplicationCommands.SaveAs.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control | ModifierKeys.Shift));
            // This label comes from R.SaveCopyAsHint instead of a Common* resource entry like the
            // surrounding registrations. Changing the text shown for SaveAs means editing that
            // resource.
            RibbonCommandUIManager.Register(ApplicationCommands.SaveAs,      new RibbonCommandUIProvider(R.SaveCopyAsHint,"/TORREVAN;component/Resources/Icons/save_as_32.png", "/TORREVAN;component/Resources/Icons/save_as_16.png"));
            // SelectAll's image files are named select32.png and select16.png, with no underscore
            // before the size.
            RibbonCommandUIManager.Register(ApplicationCommands.SelectAll,   new RibbonCommandUIProvider(R.CommonSelectAll, "/TORREVAN;component/Resources/Icons/select32.png",  "/TORREVAN;component/Resources/Icons/select16.png"));
            // Print points at the same select32.png and select16.png files as SelectAll. Replacing
            // those files therefore changes the images of both entries.
            RibbonCommandUIManager.Register(ApplicationCommands.Print,   new RibbonCommandUIProvider(R.CommonPrint, "/TORREVAN;component/Resources/Icons/select32.png",  "/TORREVAN;component/Resources/Icons/select16.png"));
              
        }



        /// <summary>
        /// Backing field for ItemDoubleClick. It stays null until the property is first read, and
        /// only that getter assigns it.
        /// </summary>
        private static RoutedCommand m_ItemDoubleClick = null;

        /// <summary>
        /// Unlike every other property here, this returns a plain RoutedCommand, not a
        /// RibbonCommand, so it has no label, image or gesture. When raised it routes through the
        /// element tree like any WPF routed command. Only a CommandBinding that refers to this
        /// exact instance handles it.
        /// </summary>
        public static RoutedCommand ItemDoubleClick
        {
            get 
            {
                // The first read finds null and creates the command; every later read skips the
                // branch and returns the stored object.
                if (m_ItemDoubleClick == null)
                {
                    // The command is created with no name and no owner type, so its only identity
                    // is this object reference. Code that raises or binds it has to go through
                    // this property; a separately constructed RoutedCommand would be a different
                    // command.
                    m_ItemDoubleClick = new RoutedCommand();
                }
                return m_ItemDoubleClick;
            }
        }
        
        
        #region ApplicationList Commands

        /// <summary>
        /// Backing field for ShowAboutPanel. As with the other command fields in this class, null
        /// means the command has not been built yet, and only the matching getter writes it.
        /// </summary>
        private static RibbonCommand m_ShowAboutPanel = null;

        public static RibbonCommand ShowAboutPanel
        {
            get
            {
                if (m_ShowAboutPanel == null)
                {
                    // Every RibbonCommand in this class passes typeof(Ribbon) as its owner type
                    // together with its name. Here the label comes from R.CommonAbout, and the
                    // trailing null leaves the command without an image.
                    m_ShowAboutPanel = new RibbonCommand("ShowAboutPanel", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonAbout, null);
                }
                return m_ShowAboutPanel;
            }
        }

        private static RibbonCommand m_LaunchURL = null;
        public static RibbonCommand LaunchURL
        {
            get
            {
                if (m_LaunchURL == null)
                {
                    // LaunchURL is created with string.Empty as its label and null as its image,
                    // and it registers no keyboard gesture.
                    m_LaunchURL = new RibbonCommand("LaunchURL", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), string.Empty, null);
                }
                return m_LaunchURL;
            }
        }

        private static RibbonCommand m_ApplicationExit = null;
        /// <summary>
        /// Gets ApplicationExit command.
        /// </summary>
        public static RibbonCommand ApplicationExit
        {
            get
            {
                if (m_ApplicationExit == null)
                {
                    // ApplicationExit has a label but no image and no gesture. A shortcut for it
                    // would need to be added inside this null branch, so that it is registered
                    // only once.
                    m_ApplicationExit = new RibbonCommand("ApplicationExit", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonExit, null);
                }
                return m_ApplicationExit;
            }
        }

        private static RibbonCommand m_ApplicationOptions = null;
        /// <summary>
        /// Gets ApplicationOptions command.
        /// </summary>
        public static RibbonCommand ApplicationOptions
        {
            get
            {
                if (m_ApplicationOptions == null)
                {
                    // ApplicationOptions follows the same label-only shape as ApplicationExit,
                    // with no image and no gesture.
                    m_ApplicationOptions = new RibbonCommand("ApplicationOptions", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonOptions, null);
                }
                return m_ApplicationOptions;
            }
        }


        private static RibbonCommand m_CopyDescription = null;
        /// <summary>
        /// Gets CopyDescription command.
        /// </summary>
        public static RibbonCommand CopyDescription
        {
            get
            {
                if (m_CopyDescription == null)
                {
                    // CopyDescription uses the same copy_32/copy_16 image files as the built-in
                    // Copy registration above. The two buttons look the same and differ only in
                    // their labels.
                    m_CopyDescription = new RibbonCommand("CopyDescription", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CopyDescription, "/TORREVAN;component/Resources/Icons/copy_32.png", "/TORREVAN;component/Resources/Icons/copy_16.png");
                    // Ctrl+D is added after the field is assigned but still inside the null check.
                    // Repeated reads of the property therefore never append duplicate gestures to
                    // the command.
                    m_CopyDescription.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
                }
                return m_CopyDescription;
            }
        }

        private static RibbonCommand m_EncapsulateInRegion = null;
        /// <summary>
        /// Gets EncapsulateInRegion command.
        /// </summary>
        public static RibbonCommand EncapsulateInRegion
        {
            get
            {
                if (m_EncapsulateInRegion == null)
                {
                    // EncapsulateInRegion and CreateRegion below use the same create_region image
                    // files.
                    m_EncapsulateInRegion = new RibbonCommand("EncapsulateInRegion", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.EncapsulateInRegion, "/TORREVAN;component/Resources/Icons/create_region_32.png", "/TORREVAN;component/Resources/Icons/create_region_16.png");
                    // Ctrl+E. Ctrl+Shift+E belongs to ExpandRegions and Ctrl+Alt+E to
                    // EditRecording, so these three E combinations go to three different commands.
                    // Changing one modifier here means checking the other two.
                    m_EncapsulateInRegion.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));
                }
                return m_EncapsulateInRegion;
            }
        }

        private static RibbonCommand m_CreateRegion = null;
        /// <summary>
        /// Gets CreateRegion command.
        /// </summary>
        public static RibbonCommand CreateRegion
        {
            get
            {
                if (m_CreateRegion == null)
                {
                    // CreateRegion shares its images with EncapsulateInRegion. Its label, from
                    // R.CreateRegion, is the only visual difference between the two buttons.
                    m_CreateRegion = new RibbonCommand("CreateRegion", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CreateRegion, "/TORREVAN;component/Resources/Icons/create_region_32.png", "/TORREVAN;component/Resources/Icons/create_region_16.png");
                    // Ctrl+R. Ctrl+Shift+R is used by ReplaceSelection and Ctrl+Alt+R by
                    // StepRecorder, which keeps all three R combinations apart.
                    m_CreateRegion.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control));
                }
                return m_CreateRegion;
            }
        }

        private static RibbonCommand m_RenameRegion = null;
        /// <summary>
        /// Gets RenameRegion command.
        /// </summary>
        public static RibbonCommand RenameRegion
        {
            get
            {
                if (m_RenameRegion == null)
                {
                    // The three-argument constructor gives RenameRegion a label but no images, and
                    // no gesture is added.
                    m_RenameRegion = new RibbonCommand("RenameRegion", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.RenameRegion);
                }
                return m_RenameRegion;
            }
        }

        private static RibbonCommand m_ClearRegion = null;
        /// <summary>
        /// Gets ClearRegion command.
        /// </summary>
        public static RibbonCommand ClearRegion
        {
            get
            {
                if (m_ClearRegion == null)
                {
                    // ClearRegion is labeled from R.CommonClearRegion and ClearRegions below from
                    // R.CommonClearAllRegions. They are separate objects, so each needs its own
                    // CommandBinding.
                    m_ClearRegion = new RibbonCommand("ClearRegion", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonClearRegion);
                }
                return m_ClearRegion;
            }
        }

        private static RibbonCommand m_ClearRegions = null;
        /// <summary>
        /// Gets ClearRegions command.
        /// </summary>
        public static RibbonCommand ClearRegions
        {
            get
            {
                if (m_ClearRegions == null)
                {
                    // ClearRegions passes null as its image and has no gesture.
                    m_ClearRegions = new RibbonCommand("ClearRegions", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonClearAllRegions, null);
                }
                return m_ClearRegions;
            }
        }

        private static RibbonCommand m_ExpandRegions = null;
        /// <summary>
        /// Gets ExpandRegions command.
        /// </summary>
        public static RibbonCommand ExpandRegions
        {
            get
            {
                if (m_ExpandRegions == null)
                {
                    m_ExpandRegions = new RibbonCommand("ExpandRegions", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.ExpandRegions);
                    // ExpandRegions and CollapseRegions form a pair on Ctrl+Shift+E and
                    // Ctrl+Shift+C.
                    m_ExpandRegions.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control | ModifierKeys.Shift));
                }
                return m_ExpandRegions;
            }
        }

        private static RibbonCommand m_CollapseRegions = null;
        /// <summary>
        /// Gets CollapseRegions command.
        /// </summary>
        public static RibbonCommand CollapseRegions
        {
            get
            {
                if (m_CollapseRegions == null)
                {
                    m_CollapseRegions = new RibbonCommand("CollapseRegions", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CollapseRegions);
                    // Ctrl+Shift+C here and Ctrl+Alt+C on AddComment differ only in the second
                    // modifier.
                    m_CollapseRegions.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Control | ModifierKeys.Shift));
                }
                return m_CollapseRegions;
            }
        }

        private static RibbonCommand m_ToggleBookmark = null;
        /// <summary>
        /// Gets ToggleBookmark command.
        /// </summary>
        public static RibbonCommand ToggleBookmark
        {
            get
            {
                if (m_ToggleBookmark == null)
                {
                    // The four bookmark commands share the F3 key: Ctrl+F3 toggles, plain F3 goes
                    // to the next bookmark, Ctrl+Alt+F3 to the previous one and Ctrl+Shift+F3
                    // clears them. Any change to one modifier must keep the four combinations
                    // distinct.
                    m_ToggleBookmark = new RibbonCommand("ToggleBookmark", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonBookmark, "/TORREVAN;component/Resources/Icons/bookmark_32.png", "/TORREVAN;component/Resources/Icons/bookmark_16.png");
                    m_ToggleBookmark.InputGestures.Add(new KeyGesture(Key.F3, ModifierKeys.Control));
                }
                return m_ToggleBookmark;
            }
        }

        private static RibbonCommand m_GoToNextBookmark = null;
        /// <summary>
        /// Gets GoToNextBookmark command.
        /// </summary>
        public static RibbonCommand GoToNextBookmark
        {
            get
            {
                if (m_GoToNextBookmark == null)
                {
                    m_GoToNextBookmark = new RibbonCommand("GoToNextBookmark", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.NextBookmark, null);
                    // The single-argument KeyGesture works because F3 is a function key. WPF
                    // rejects a bare letter or digit key without a modifier, but accepts keys such
                    // as F3, F5 or Escape on their own.
                    m_GoToNextBookmark.InputGestures.Add(new KeyGesture(Key.F3));
                }
                return m_GoToNextBookmark;
            }
        }

        private static RibbonCommand m_GoToPreviousBookmark = null;
        /// <summary>
        /// Gets GoToPreviousBookmark command.
        /// </summary>
        public static RibbonCommand GoToPreviousBookmark
        {
            get
            {
                if (m_GoToPreviousBookmark == null)
                {
                    // GoToPreviousBookmark is built with the three-argument constructor, so it has
                    // a label from R.PreviousBookmark but no image.
                    m_GoToPreviousBookmark = new RibbonCommand("GoToPreviousBookmark", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.PreviousBookmark);
                    m_GoToPreviousBookmark.InputGestures.Add(new KeyGesture(Key.F3, ModifierKeys.Alt | ModifierKeys.Control));
                }
                return m_GoToPreviousBookmark;
            }
        }

        private static RibbonCommand m_ClearBookmarks = null;
        /// <summary>
        /// Gets ClearBookmarks command.
        /// </summary>
        public static RibbonCommand ClearBookmarks
        {
            get
            {
                if (m_ClearBookmarks == null)
                {
                    m_ClearBookmarks = new RibbonCommand("ClearBookmarks", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.ClearBookmarks, null);
                    // Ctrl+Shift+F3 clears all bookmarks. It sits next to Ctrl+F3 for toggling, so
                    // the two differ only by Shift.
                    m_ClearBookmarks.InputGestures.Add(new KeyGesture(Key.F3, ModifierKeys.Control | ModifierKeys.Shift));
                }
                return m_ClearBookmarks;
            }
        }

        private static RibbonCommand m_AddStep = null;
        /// <summary>
        /// Gets AddStep command.
        /// </summary>
        public static RibbonCommand AddStep
        {
            get
            {
                if (m_AddStep == null)
                {
                    // AddStep has a label and both images but no keyboard gesture. InsertStep
                    // below has the same shape.
                    m_AddStep = new RibbonCommand("AddStep", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonAddStep, "/TORREVAN;component/Resources/Icons/add_step_32.png", "/TORREVAN;component/Resources/Icons/add_step_16.png");
                }
                return m_AddStep;
            }
        }

        private static RibbonCommand m_InsertStep = null;
        /// <summary>
        /// Gets InsertStep command.
        /// </summary>
        public static RibbonCommand InsertStep
        {
            get
            {
                if (m_InsertStep == null)
                {
                    // InsertStep has its own insert_step images and R.InsertStep label, and no
                    // gesture.
                    m_InsertStep = new RibbonCommand("InsertStep", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.InsertStep, "/TORREVAN;component/Resources/Icons/insert_step_32.png", "/TORREVAN;component/Resources/Icons/insert_step_16.png");
                }
                return m_InsertStep;
            }
        }

        private static RibbonCommand m_IndentLeft = null;
        /// <summary>
        /// Gets IndentLeft command.
        /// </summary>
        public static RibbonCommand IndentLeft
        {
            get
            {
                if (m_IndentLeft == null)
                {
                    // IndentLeft is labeled from R.IndentDecrease and IndentRight from
                    // R.IndentIncrease. The property names and the label resources use different
                    // wording for the same actions.
                    m_IndentLeft = new RibbonCommand("IndentLeft", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.IndentDecrease, "/TORREVAN;component/Resources/Icons/arrow_left_32.png", "/TORREVAN;component/Resources/Icons/arrow_left_16.png");
                    // The four Ctrl+arrow gestures split the arrow keys: Left and Right change
                    // indentation (IndentLeft, IndentRight), and Up and Down reorder steps
                    // (MoveUp, MoveDown).
                    m_IndentLeft.InputGestures.Add(new KeyGesture(Key.Left, ModifierKeys.Control));
                }
                return m_IndentLeft;
            }
        }

        private static RibbonCommand m_IndentReset = null;
        /// <summary>
        /// Gets IndentReset command.
        /// </summary>
        public static RibbonCommand IndentReset
        {
            get
            {
                if (m_IndentReset == null)
                {
                    // IndentReset has no gesture. Its image files use the _32x32/_16x16 suffix
                    // instead of the _32/_16 suffix of the other indent icons.
                    m_IndentReset = new RibbonCommand("IndentReset", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.IndentReset, "/TORREVAN;component/Resources/Icons/IndentReset_32x32.png", "/TORREVAN;component/Resources/Icons/IndentReset_16x16.png");
                }
                return m_IndentReset;
            }
        }

        private static RibbonCommand m_IndentRight = null;
        /// <summary>
        /// Gets IndentRight command.
        /// </summary>
        public static RibbonCommand IndentRight
        {
            get
            {
                if (m_IndentRight == null)
                {
                    m_IndentRight = new RibbonCommand("IndentRight", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.IndentIncrease, "/TORREVAN;component/Resources/Icons/arrow_right_32.png", "/TORREVAN;component/Resources/Icons/arrow_right_16.png");
                    // Ctrl+Right mirrors the Ctrl+Left gesture of IndentLeft.
                    m_IndentRight.InputGestures.Add(new KeyGesture(Key.Right, ModifierKeys.Control));
                }
                return m_IndentRight;
            }
        }

        private static RibbonCommand m_MoveUp = null;
        /// <summary>
        /// Gets MoveUp command.
        /// </summary>
        public static RibbonCommand MoveUp
        {
            get
            {
                if (m_MoveUp == null)
                {
                    m_MoveUp = new RibbonCommand("MoveUp", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.MoveUp, "/TORREVAN;component/Resources/Icons/arrow_up_32.png", "/TORREVAN;component/Resources/Icons/arrow_up_16.png");
                    // Ctrl+Up moves a step up. MoveDown below uses Ctrl+Down with the matching
                    // arrow_down images.
                    m_MoveUp.InputGestures.Add(new KeyGesture(Key.Up, ModifierKeys.Control));
                }
                return m_MoveUp;
            }
        }

        private static RibbonCommand m_MoveDown = null;
        /// <summary>
        /// Gets MoveDown command.
        /// </summary>
        public static RibbonCommand MoveDown
        {
            get
            {
                if (m_MoveDown == null)
                {
                    m_MoveDown = new RibbonCommand("MoveDown", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.MoveDown, "/TORREVAN;component/Resources/Icons/arrow_down_32.png", "/TORREVAN;component/Resources/Icons/arrow_down_16.png");
                    m_MoveDown.InputGestures.Add(new KeyGesture(Key.Down, ModifierKeys.Control));
                }
                return m_MoveDown;
            }
        }

        private static RibbonCommand m_SelectStepNumber = null;
        /// <summary>
        /// Gets SelectStepNumber command.
        /// </summary>
        public static RibbonCommand SelectStepNumber
        {
            get
            {
                if (m_SelectStepNumber == null)
                {
                    m_SelectStepNumber = new RibbonCommand("SelectStepNumber", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.SelectStepNumber, null);
                    // Ctrl+G goes to SelectStepNumber and Ctrl+L to SelectLabel below. Both
                    // commands pass null as their image.
                    m_SelectStepNumber.InputGestures.Add(new KeyGesture(Key.G, ModifierKeys.Control));
                }
                return m_SelectStepNumber;
            }
        }

        private static RibbonCommand m_SelectLabel = null;
        /// <summary>
        /// Gets SelectLabel command.
        /// </summary>
        public static RibbonCommand SelectLabel
        {
            get
            {
                if (m_SelectLabel == null)
                {
                    m_SelectLabel = new RibbonCommand("SelectLabel", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.SelectLabel, null);
                    m_SelectLabel.InputGestures.Add(new KeyGesture(Key.L, ModifierKeys.Control));
                }
                return m_SelectLabel;
            }
        }

        private static RibbonCommand m_DeselectSteps = null;
        /// <summary>
        /// Gets DeselectSteps command.
        /// </summary>
        public static RibbonCommand DeselectSteps
        {
            get
            {
                if (m_DeselectSteps == null)
                {
                    // DeselectSteps has string.Empty as its label and null as its image.
                    m_DeselectSteps = new RibbonCommand("DeselectSteps", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), string.Empty, null);
                    // Escape is a key WPF accepts without modifiers. Any element that handles this
                    // gesture first stops it from reaching this command.
                    m_DeselectSteps.InputGestures.Add(new KeyGesture(Key.Escape));
                }
                return m_DeselectSteps;
            }
        }

        private static RibbonCommand m_EditStep = null;
        /// <summary>
        /// Gets EditStep command.
        /// </summary>
        public static RibbonCommand EditStep
        {
            get
            {
                if (m_EditStep == null)
                {
                    // EditStep is labeled from the generic R.CommonEdit resource and has no
                    // gesture.
                    m_EditStep = new RibbonCommand("EditStep", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonEdit, "/TORREVAN;component/Resources/Icons/edit_action_32.png", "/TORREVAN;component/Resources/Icons/edit_action_16.png");
                }
                return m_EditStep;
            }
        }

        private static RibbonCommand m_AddToWatchList = null;
        /// <summary>
        /// Gets AddToWatchList command.
        /// </summary>
        public static RibbonCommand AddToWatchList
        {
            get
            {
                if (m_AddToWatchList == null)
                {
                    // AddToWatchList uses the three-argument constructor, so it has a label only,
                    // with no images and no gesture.
                    m_AddToWatchList = new RibbonCommand("AddToWatchList", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.AddToWatchList);
                }
                return m_AddToWatchList;
            }
        }

        private static RibbonCommand m_AddAsSnippet = null;
        /// <summary>
        /// Gets AddAsSnippet command.
        /// </summary>
        public static RibbonCommand AddAsSnippet
        {
            get
            {
                if (m_AddAsSnippet == null)
                {
                    // This is the one command here that passes null for the large image and a .ico
                    // file for the small one. Only a small image is defined for it.
                    m_AddAsSnippet = new RibbonCommand("AddAsSnippet", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.AddAsSnippet, null, "/TORREVAN;component/Resources/Icons/list_bullet_16.ico");
                }
                return m_AddAsSnippet;
            }
        }

        private static RibbonCommand m_AddComment = null;
        /// <summary>
        /// Gets AddComment command.
        /// </summary>
        public static RibbonCommand AddComment
        {
            get
            {
                if (m_AddComment == null)
                {
                    m_AddComment = new RibbonCommand("AddComment", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonAddComment, "/TORREVAN;component/Resources/Icons/quote_left_32.png", "/TORREVAN;component/Resources/Icons/quote_left_16.png");
                    // Ctrl+Alt+C. Ctrl+Shift+C already belongs to CollapseRegions.
                    m_AddComment.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Alt | ModifierKeys.Control));
                }
                return m_AddComment;
            }
        }

        private static RibbonCommand m_AddLabel = null;
        /// <summary>
        /// Gets AddLabel command.
        /// </summary>
        public static RibbonCommand AddLabel
        {
            get
            {
                if (m_AddLabel == null)
                {
                    // AddLabel has label_add images and no gesture.
                    m_AddLabel = new RibbonCommand("AddLabel", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonAddLabel, "/TORREVAN;component/Resources/Icons/label_add_32.png", "/TORREVAN;component/Resources/Icons/label_add_16.png");
                }
                return m_AddLabel;
            }
        }

        private static RibbonCommand m_AddVariable = null;
        /// <summary>
        /// Gets AddVariable command.
        /// </summary>
        public static RibbonCommand AddVariable
        {
            get
            {
                if (m_AddVariable == null)
                {
                    m_AddVariable = new RibbonCommand("AddVariable", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonAddVariable, "/TORREVAN;component/Resources/Icons/variable_add_32.png", "/TORREVAN;component/Resources/Icons/variable_add_16.png");
                    // Ctrl+Alt+V. The variable_add image files used here are also used by
                    // LaunchExpressionBuilder.
                    m_AddVariable.InputGestures.Add(new KeyGesture(Key.V, ModifierKeys.Alt | ModifierKeys.Control));
                }
                return m_AddVariable;
            }
        }

        private static RibbonCommand m_AddAttachment = null;
        /// <summary>
        /// Gets AddAttachment command.
        /// </summary>
        public static RibbonCommand AddAttachment
        {
            get
            {
                if (m_AddAttachment == null)
                {
                    // AddAttachment has its own images and no gesture.
                    m_AddAttachment = new RibbonCommand("AddAttachment", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonAddAttachment, "/TORREVAN;component/Resources/Icons/attachment_add_32.png", "/TORREVAN;component/Resources/Icons/attachment_add_16.png");
                }
                return m_AddAttachment;
            }
        }

        /// <summary>
        /// Backing field for DisableStep. The field and property names do not match the name string
        /// given to the command.
        /// </summary>
        private static RibbonCommand m_DisableStep = null;
        /// <summary>
        /// Gets ToggleEnabled command.
        /// </summary>
        public static RibbonCommand DisableStep
        {
            get
            {
                if (m_DisableStep == null)
                {
                    // The command's Name is "ToggleEnabled", not "DisableStep", and its label
                    // comes from R.CommonDisable. Anything that reads the command's Name sees
                    // ToggleEnabled.
                    m_DisableStep = new RibbonCommand("ToggleEnabled", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonDisable, "/TORREVAN;component/Resources/Icons/disable_32.png", "/TORREVAN;component/Resources/Icons/disable_16.png");
                }
                return m_DisableStep;
            }
        }

        private static RibbonCommand m_ToggleBreakPoint = null;
        /// <summary>
        /// Gets ToggleBreakPoint command.
        /// </summary>
        public static RibbonCommand ToggleBreakPoint
        {
            get
            {
                if (m_ToggleBreakPoint == null)
                {
                    m_ToggleBreakPoint = new RibbonCommand("ToggleBreakPoint", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonBreakpoint, "/TORREVAN;component/Resources/Icons/breakpoint_32.png", "/TORREVAN;component/Resources/Icons/breakpoint_16.png");
                    // F8 is a bare function-key gesture, so no modifier is needed.
                    m_ToggleBreakPoint.InputGestures.Add(new KeyGesture(Key.F8));
                }
                return m_ToggleBreakPoint;
            }
        }


        #endregion


        #region View Commands

        private static RibbonCommand m_ShowAMLView = null;
        /// <summary>
        /// Gets ShowAMLView command.
        /// </summary>
        public static RibbonCommand ShowAMLView
        {
            get
            {
                if (m_ShowAMLView == null)
                {
                    // ShowAMLView passes null as its label, view-aml.png as its large image and
                    // string.Empty in the small-image position. It uses no size-suffixed image
                    // pair.
                    m_ShowAMLView = new RibbonCommand("ShowAMLView", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), null, "/TORREVAN;component/Resources/Icons/view-aml.png", string.Empty);
                }
                return m_ShowAMLView;
            }
        }

        private static RibbonCommand m_ShowVisualView = null;
        /// <summary>
        /// Gets ShowVisualView command.
        /// </summary>
        public static RibbonCommand ShowVisualView
        {
            get
            {
                if (m_ShowVisualView == null)
                {
                    // ShowVisualView passes the same view-visual.png file for both image sizes
                    // and, like ShowAMLView, a null label.
                    m_ShowVisualView = new RibbonCommand("ShowVisualView", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), null, "/TORREVAN;component/Resources/Icons/view-visual.png", "/TORREVAN;component/Resources/Icons/view-visual.png");
                }
                return m_ShowVisualView;
            }
        }

        private static RibbonCommand m_ToggleWordWrap = null;
        /// <summary>
        /// Gets ToggleWordWrap command.
        /// </summary>
        public static RibbonCommand ToggleWordWrap
        {
            get
            {
                if (m_ToggleWordWrap == null)
                {
                    // ToggleWordWrap has a label and images from the word_wrap pair, and no
                    // gesture.
                    m_ToggleWordWrap = new RibbonCommand("ToggleWordWrap", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.Wordwrap, "/TORREVAN;component/Resources/Icons/word_wrap_32.png", "/TORREVAN;component/Resources/Icons/word_wrap_16.png");
                }
                return m_ToggleWordWrap;
            }
        }

        private static RibbonCommand m_ToggleStepNumbers = null;
        /// <summary>
        /// Gets ToggleStepNumbers command.
        /// </summary>
        public static RibbonCommand ToggleStepNumbers
        {
            get
            {
                if (m_ToggleStepNumbers == null)
                {
                    // ToggleStepNumbers follows the same label-and-images shape without a gesture.
                    m_ToggleStepNumbers = new RibbonCommand("ToggleStepNumbers", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.StepNumbers, "/TORREVAN;component/Resources/Icons/step_numbers_32.png", "/TORREVAN;component/Resources/Icons/step_numbers_16.png");
                }
                return m_ToggleStepNumbers;
            }
        }

        private static RibbonCommand m_TogglePanels = null;
        /// <summary>
        /// Gets TogglePanels command.
        /// </summary>
        public static RibbonCommand TogglePanels
        {
            get
            {
                if (m_TogglePanels == null)
                {
                    // TogglePanels passes null as its image and has no gesture.
                    m_TogglePanels = new RibbonCommand("TogglePanels", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.TogglePanels, null);
                }
                return m_TogglePanels;
            }
        }


        #endregion


        #region FindAndReplace Commands

        private static RibbonCommand m_FindNext = null;
        /// <summary>
        /// Gets FindNext command.
        /// </summary>
        public static RibbonCommand FindNext
        {
            get
            {
                if (m_FindNext == null)
                {
                    // The first argument, the command's Name, is the R.CommonFindNext resource
                    // string itself instead of a fixed literal, so the Name follows that
                    // resource's value. FindPrevious and ReplaceSelection name themselves from
                    // resources in the same way.
                    m_FindNext = new RibbonCommand(R.CommonFindNext, typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonFindNext, "/TORREVAN;component/Resources/Icons/find_32.png", "/TORREVAN;component/Resources/Icons/find_16.png");
                    // F11 finds the next match and F12 the previous one. Both are bare function
                    // keys.
                    m_FindNext.InputGestures.Add(new KeyGesture(Key.F11));
                }
                return m_FindNext;
            }
        }

        private static RibbonCommand m_FindPrevious = null;
        /// <summary>
        /// Gets FindPrevious command.
        /// </summary>
        public static RibbonCommand FindPrevious
        {
            get
            {
                if (m_FindPrevious == null)
                {
                    // FindPrevious uses the same find_32/find_16 images as FindNext and the
                    // built-in Find registration.
                    m_FindPrevious = new RibbonCommand(R.CommonFindPrevious, typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonFindPrevious, "/TORREVAN;component/Resources/Icons/find_32.png", "/TORREVAN;component/Resources/Icons/find_16.png");
                    m_FindPrevious.InputGestures.Add(new KeyGesture(Key.F12));
                }
                return m_FindPrevious;
            }
        }

        private static RibbonCommand m_ReplaceSelection = null;
        /// <summary>
        /// Gets ReplaceSelection command.
        /// </summary>
        public static RibbonCommand ReplaceSelection
        {
            get
            {
                if (m_ReplaceSelection == null)
                {
                    // The Name and label both come from R.CommonReplaceNext, and the images are
                    // the same files used for the built-in Replace command.
                    m_ReplaceSelection = new RibbonCommand(R.CommonReplaceNext, typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonReplaceNext, "/TORREVAN;component/Resources/Icons/replace_32.png", "/TORREVAN;component/Resources/Icons/replace_16.png");
                    // Ctrl+Shift+R. Ctrl+R is taken by CreateRegion and Ctrl+Alt+R by
                    // StepRecorder.
                    m_ReplaceSelection.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control | ModifierKeys.Shift));
                }
                return m_ReplaceSelection;
            }
        }


        #endregion


        #region ExecutionCommands Commands

        private static RibbonCommand m_RunTask = null;
        /// <summary>
        /// Gets RunTask command.
        /// </summary>
        public static RibbonCommand RunTask
        {
            get
            {
                if (m_RunTask == null)
                {
                    m_RunTask = new RibbonCommand("RunTask", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonRun, "/TORREVAN;component/Resources/Icons/run_32.png", "/TORREVAN;component/Resources/Icons/run_16.png");
                    // The run commands share F5: plain F5 runs the task, Ctrl+F5 runs the
                    // selection and Ctrl+Shift+F5 runs from the current position. The two variants
                    // below must keep distinct modifiers.
                    m_RunTask.InputGestures.Add(new KeyGesture(Key.F5));
                }
                return m_RunTask;
            }
        }

        private static RibbonCommand m_RunSelected = null;
        /// <summary>
        /// Gets RunSelected command.
        /// </summary>
        public static RibbonCommand RunSelected
        {
            get
            {
                if (m_RunSelected == null)
                {
                    m_RunSelected = new RibbonCommand("RunSelected", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.RunSelected, "/TORREVAN;component/Resources/Icons/run_selected_32.png", "/TORREVAN;component/Resources/Icons/run_selected_16.png");
                    // Ctrl+F5 is the middle of the F5 family.
                    m_RunSelected.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.Control));
                }
                return m_RunSelected;
            }
        }

        private static RibbonCommand m_RunFromHere = null;
        /// <summary>
        /// Gets RunFromHere command.
        /// </summary>
        public static RibbonCommand RunFromHere
        {
            get
            {
                if (m_RunFromHere == null)
                {
                    m_RunFromHere = new RibbonCommand("RunFromHere", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.RunFromHere, "/TORREVAN;component/Resources/Icons/run_from_here_32.png", "/TORREVAN;component/Resources/Icons/run_from_here_16.png");
                    // Ctrl+Shift+F5 completes the F5 family.
                    m_RunFromHere.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.Control | ModifierKeys.Shift));
                }
                return m_RunFromHere;
            }
        }

        private static RibbonCommand m_StepThrough = null;
        /// <summary>
        /// Gets StepThrough command.
        /// </summary>
        public static RibbonCommand StepThrough
        {
            get
            {
                if (m_StepThrough == null)
                {
                    m_StepThrough = new RibbonCommand("StepThrough", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonStep, "/TORREVAN;component/Resources/Icons/step_32.png", "/TORREVAN;component/Resources/Icons/step_16.png");
                    // F9 is the step gesture. StepDebugger uses the same label and images but is
                    // built without a gesture.
                    m_StepThrough.InputGestures.Add(new KeyGesture(Key.F9));
                }
                return m_StepThrough;
            }
        }

        private static RibbonCommand m_PauseExecution = null;
        /// <summary>
        /// Gets PauseExecution command.
        /// </summary>
        public static RibbonCommand PauseExecution
        {
            get
            {
                if (m_PauseExecution == null)
                {
                    m_PauseExecution = new RibbonCommand("PauseExecution", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonPause, "/TORREVAN;component/Resources/Icons/pause_32x32.png", "/TORREVAN;component/Resources/Icons/pause_16x16.png");
                    // F6 pauses. PauseDebugger shares this label and these images but has no
                    // gesture.
                    m_PauseExecution.InputGestures.Add(new KeyGesture(Key.F6));
                }
                return m_PauseExecution;
            }
        }

        private static RibbonCommand m_StopExecution = null;
        /// <summary>
        /// Gets StopExecution command.
        /// </summary>
        public static RibbonCommand StopExecution
        {
            get
            {
                if (m_StopExecution == null)
                {
                    m_StopExecution = new RibbonCommand("StopExecution", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonStop, "/TORREVAN;component/Resources/Icons/stop_32x32.png", "/TORREVAN;component/Resources/Icons/stop_16x16.png");
                    // Ctrl+F2 stops execution. StopDebugger uses the same label and images and has
                    // no gesture.
                    m_StopExecution.InputGestures.Add(new KeyGesture(Key.F2, ModifierKeys.Control));
                }
                return m_StopExecution;
            }
        }



        #endregion


        #region TabCommands Commands

        private static RibbonCommand m_SaveAllTasks = null;
        /// <summary>
        /// Gets SaveAllTasks command.
        /// </summary>
        public static RibbonCommand SaveAllTasks
        {
            get
            {
                if (m_SaveAllTasks == null)
                {
                    // SaveAllTasks has a label and images but no gesture.
                    m_SaveAllTasks = new RibbonCommand("SaveAllTasks", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonSaveAll, "/TORREVAN;component/Resources/Icons/save_all_32.png", "/TORREVAN;component/Resources/Icons/save_all_16.png");
                }
                return m_SaveAllTasks;
            }
        }

        private static RibbonCommand m_SaveTaskAndClose = null;
        /// <summary>
        /// Gets SaveTaskAndClose command.
        /// </summary>
        public static RibbonCommand SaveTaskAndClose
        {
            get
            {
                if (m_SaveTaskAndClose == null)
                {
                    m_SaveTaskAndClose = new RibbonCommand("SaveTaskAndClose", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.SaveAndClose, "/TORREVAN;component/Resources/Icons/save_close_32.png", "/TORREVAN;component/Resources/Icons/save_close_16.png");
                    // Ctrl+Alt+S. It sits alongside Ctrl+S on the built-in Save and Ctrl+Shift+S
                    // on SaveAs.
                    m_SaveTaskAndClose.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Alt | ModifierKeys.Control));
                }
                return m_SaveTaskAndClose;
            }
        }

        private static RibbonCommand m_CloseAllTasks = null;
        /// <summary>
        /// Gets CloseAllTasks command.
        /// </summary>
        public static RibbonCommand CloseAllTasks
        {
            get
            {
                if (m_CloseAllTasks == null)
                {
                    // CloseAllTasks passes null as its image and has no gesture.
                    m_CloseAllTasks = new RibbonCommand("CloseAllTasks", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonCloseAll, null);
                }
                return m_CloseAllTasks;
            }
        }


        #endregion



        #region StepRecording Commands

        /// <summary>
        /// Backing field for StepRecorder. It uses an underscore name instead of the m_ prefix, but
        /// it follows the same null-means-not-built rule.
        /// </summary>
        private static RibbonCommand _recorder = null;   
        /// <summary>
        /// Gets the StepRecorder ribbon command.
        /// </summary>
        public static RibbonCommand StepRecorder
        {
            get
            {
                if (_recorder == null)
                {
                    // The Name "New Recording" contains a space and differs from the property
                    // name. SplitRecording and EditRecording also use spaced names.
                    _recorder = new RibbonCommand("New Recording", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.RecordingNew, "/TORREVAN;component/Resources/Icons/recorder_32.png", "/TORREVAN;component/Resources/Icons/recorder_16.png");
                    // Ctrl+Alt+R. The recording commands share the Ctrl+Alt modifier, with R, T
                    // and E as their keys.
                    _recorder.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control | ModifierKeys.Alt));
                }
                return _recorder;
            }
        }


        /// <summary>
        /// Backing field for SplitRecording, named with the same underscore style as _recorder.
        /// </summary>
        private static RibbonCommand _split = null;  
        /// <summary>
        /// Gets the SplitRecording ribbon command.
        /// </summary>
        public static RibbonCommand SplitRecording
        {
            get
            {
                if (_split == null)
                {
                    _split = new RibbonCommand("Split Recording", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.RecordingSplit, "/TORREVAN;component/Resources/Icons/recorder_split_32.png", "/TORREVAN;component/Resources/Icons/recorder_split_16.png");
                    // Ctrl+Alt+T splits a recording.
                    _split.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control | ModifierKeys.Alt));
                }
                return _split;
            }
        }


        private static RibbonCommand m_EditRecording = null;
        /// <summary>
        /// Gets the EditRecording ribbon command.
        /// </summary>
        public static RibbonCommand EditRecording
        {
            get
            {
                if (m_EditRecording == null)
                {
                    m_EditRecording = new RibbonCommand("Edit Recording", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.RecordingEdit, "/TORREVAN;component/Resources/Icons/recorder_edit_32.png", "/TORREVAN;component/Resources/Icons/recorder_edit_16.png");
                    // Ctrl+Alt+E. Ctrl+E belongs to EncapsulateInRegion and Ctrl+Shift+E to
                    // ExpandRegions.
                    m_EditRecording.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control | ModifierKeys.Alt));
                }
                return m_EditRecording;
            }
        }


        #endregion



        #region Debug Commands

        /// <summary>
        /// None of the four debug commands below adds a gesture. The function-key shortcuts for
        /// stop, pause, step and run are attached to the execution commands, which are separate
        /// objects.
        /// </summary>
        private static RibbonCommand m_StopDebugger = null;
        /// <summary>
        /// Gets the StopDebugger ribbon command.
        /// </summary>
        public static RibbonCommand StopDebugger
        {
            get
            {
                if (m_StopDebugger == null)
                {
                    // StopDebugger has the same label and images as StopExecution but is a
                    // different instance. A CommandBinding for one does not handle the other, and
                    // Ctrl+F2 reaches only StopExecution.
                    m_StopDebugger = new RibbonCommand("StopDebugger", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonStop, "/TORREVAN;component/Resources/Icons/stop_32x32.png", "/TORREVAN;component/Resources/Icons/stop_16x16.png");
                }
                return m_StopDebugger;
            }
        }

        private static RibbonCommand m_PauseDebugger = null;
        /// <summary>
        /// Gets the PauseDebugger ribbon command.
        /// </summary>
        public static RibbonCommand PauseDebugger
        {
            get
            {
                if (m_PauseDebugger == null)
                {
                    // PauseDebugger matches PauseExecution in label and images only. F6 stays
                    // bound to PauseExecution.
                    m_PauseDebugger = new RibbonCommand("PauseDebugger", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonPause, "/TORREVAN;component/Resources/Icons/pause_32x32.png", "/TORREVAN;component/Resources/Icons/pause_16x16.png");
                }
                return m_PauseDebugger;
            }
        }

        private static RibbonCommand m_StepDebugger = null;
        /// <summary>
        /// Gets the StepDebugger ribbon command.
        /// </summary>
        public static RibbonCommand StepDebugger
        {
            get
            {
                if (m_StepDebugger == null)
                {
                    // StepDebugger shares its label and step images with StepThrough. F9 invokes
                    // StepThrough, not this command.
                    m_StepDebugger = new RibbonCommand("StepDebugger", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonStep, "/TORREVAN;component/Resources/Icons/step_32.png", "/TORREVAN;component/Resources/Icons/step_16.png");
                }
                return m_StepDebugger;
            }
        }

        private static RibbonCommand m_RunDebugger = null;
        /// <summary>
        /// Gets the RunDebugger ribbon command.
        /// </summary>
        public static RibbonCommand RunDebugger
        {
            get
            {
                if (m_RunDebugger == null)
                {
                    // RunDebugger shares its label and run images with RunTask. F5 invokes
                    // RunTask, not this command.
                    m_RunDebugger = new RibbonCommand("RunDebugger", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonRun, "/TORREVAN;component/Resources/Icons/run_32.png", "/TORREVAN;component/Resources/Icons/run_16.png");
                }
                return m_RunDebugger;
            }
        }

        #endregion



        #region MyActions Commands

        private static RibbonCommand m_AddStepToFavorites = null;
        /// <summary>
        /// Gets AddStepToFavorites command.
        /// </summary>
        public static RibbonCommand AddStepToFavorites
        {
            get
            {
                if (m_AddStepToFavorites == null)
                {
                    // AddStepToFavorites takes its label from R.AddToFavorites and uses the
                    // favorite images, with no gesture.
                    m_AddStepToFavorites = new RibbonCommand("AddStepToFavorites", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.AddToFavorites, "/TORREVAN;component/Resources/Icons/favorite_32.png", "/TORREVAN;component/Resources/Icons/favorite_16.png");
                }
                return m_AddStepToFavorites;
            }
        }

        private static RibbonCommand m_ClearMyActionsFolder = null;
        /// <summary>
        /// Gets ClearMyActionsFolder command.
        /// </summary>
        public static RibbonCommand ClearMyActionsFolder
        {
            get
            {
                if (m_ClearMyActionsFolder == null)
                {
                    // ClearMyActionsFolder is labeled from the generic R.CommonClearAll and has no
                    // image.
                    m_ClearMyActionsFolder = new RibbonCommand("ClearMyActionsFolder", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonClearAll, null);
                }
                return m_ClearMyActionsFolder;
            }
        }

        private static RibbonCommand m_CreateMyActionsFolder = null;
        /// <summary>
        /// Gets CreateMyActionsFolder command.
        /// </summary>
        public static RibbonCommand CreateMyActionsFolder
        {
            get
            {
                if (m_CreateMyActionsFolder == null)
                {
                    // CreateMyActionsFolder uses R.CreateFolder as its label and null as its
                    // image.
                    m_CreateMyActionsFolder = new RibbonCommand("CreateMyActionsFolder", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CreateFolder, null);
                }
                return m_CreateMyActionsFolder;
            }
        }

        private static RibbonCommand m_ActionExpandCollapse = null;
        /// <summary>
        /// Gets ActionExpandCollapse command.
        /// </summary>
        public static RibbonCommand ActionExpandCollapse
        {
            get
            {
                if (m_ActionExpandCollapse == null)
                {
                    // The label is fixed at creation to R.CommonExpandAll, with the
                    // steps_expand_all images, even though the command's name covers both
                    // expanding and collapsing.
                    m_ActionExpandCollapse = new RibbonCommand("ActionExpandCollapse", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonExpandAll, "/TORREVAN;component/Resources/Icons/steps_expand_all_32.png", "/TORREVAN;component/Resources/Icons/steps_expand_all_16.png");
                }
                return m_ActionExpandCollapse;
            }
        }

        private static RibbonCommand m_ActionSort = null;
        /// <summary>
        /// Gets ActionSort command.
        /// </summary>
        public static RibbonCommand ActionSort
        {
            get
            {
                if (m_ActionSort == null)
                {
                    // The two-argument constructor gives ActionSort only a name and owner type,
                    // with no label, image or gesture.
                    m_ActionSort = new RibbonCommand("ActionSort", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon));
                }
                return m_ActionSort;
            }
        }

        private static RibbonCommand m_ActionAddRemoveGrouping = null;
        /// <summary>
        /// Gets ActionAddRemoveGrouping command.
        /// </summary>
        public static RibbonCommand ActionAddRemoveGrouping
        {
            get
            {
                if (m_ActionAddRemoveGrouping == null)
                {
                    // The Name is "ActionAddRemoveGroup", which differs from the property name
                    // ActionAddRemoveGrouping.
                    m_ActionAddRemoveGrouping = new RibbonCommand("ActionAddRemoveGroup", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonCategories, "/TORREVAN;component/Resources/Icons/category_32.png", "/TORREVAN;component/Resources/Icons/category_16.png");
                }
                return m_ActionAddRemoveGrouping;
            }
        }

        private static RibbonCommand m_RemoveMyActionsItem = null;
        /// <summary>
        /// Gets RemoveMyActionsItem command.
        /// </summary>
        public static RibbonCommand RemoveMyActionsItem
        {
            get
            {
                if (m_RemoveMyActionsItem == null)
                {
                    // RemoveMyActionsItem has a label and a null image.
                    m_RemoveMyActionsItem = new RibbonCommand("RemoveMyActionsItem", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.RemoveMyActionsItem, null);
                }
                return m_RemoveMyActionsItem;
            }
        }


        private static RibbonCommand m_FocusActionsSearch = null;
        /// <summary>
        /// Gets FocusActionsSearch command.
        /// </summary>
        public static RibbonCommand FocusActionsSearch
        {
            get
            {
                if (m_FocusActionsSearch == null)
                {
                    m_FocusActionsSearch = new RibbonCommand("FocusActionsSearch", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), string.Empty, null);
                    // Ctrl+Shift+F focuses the actions search. The label is string.Empty and the
                    // image null.
                    m_FocusActionsSearch.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control | ModifierKeys.Shift));
                }
                return m_FocusActionsSearch;
            }
        }

        #endregion


        private static RibbonCommand m_Email = null;
        /// <summary>
        /// Gets Email command.
        /// </summary>
        public static RibbonCommand Email
        {
            get
            {
                if (m_Email == null)
                {
                    // Email has a label from R.Email and mail images, with no gesture.
                    m_Email = new RibbonCommand("Email", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.Email, "/TORREVAN;component/Resources/Icons/mail_32.png", "/TORREVAN;component/Resources/Icons/mail_16.png");
                }
                return m_Email;
            }
        }


        private static RibbonCommand m_LaunchExpressionBuilder = null;
        /// <summary>
        /// Gets LaunchExpressionBuilder command.
        /// </summary>
        public static RibbonCommand LaunchExpressionBuilder
        {
            get
            {
                if (m_LaunchExpressionBuilder == null)
                {
                    // LaunchExpressionBuilder reuses the variable_add image files of AddVariable,
                    // so the two buttons share an icon.
                    m_LaunchExpressionBuilder = new RibbonCommand("LaunchExpressionBuilder", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.LaunchExpressionBuilder, "/TORREVAN;component/Resources/Icons/variable_add_32.png", "/TORREVAN;component/Resources/Icons/variable_add_16.png");
                }
                return m_LaunchExpressionBuilder;
            }
        }

        private static RibbonCommand m_ImportSteps = null;
        /// <summary>
        /// Gets the ImportSteps ribbon command.
        /// </summary>
        public static RibbonCommand ImportSteps
        {
            get
            {
                if (m_ImportSteps == null)
                {
                    // ImportSteps has a label from R.CommonImportSteps and the import_steps image
                    // pair, with no gesture.
                    m_ImportSteps = new RibbonCommand("ImportSteps", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), R.CommonImportSteps, 
                        "/TORREVAN;component/Resources/Icons/import_steps_32.png",
                        "/TORREVAN;component/Resources/Icons/import_steps_16.png"
                        );
                }
                return m_ImportSteps;
            }
        }


        private static RibbonCommand m_PrintEnded = null;
        /// <summary>
        /// Gets PrintEnded command.
        /// </summary>
        public static RibbonCommand PrintEnded
        {
            get
            {
                if (m_PrintEnded == null)
                {
                    // The label is the literal "PrintEnded" instead of an R resource, and the
                    // three-argument constructor gives it no images.
                    m_PrintEnded = new RibbonCommand("PrintEnded", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), "PrintEnded");
                }
                return m_PrintEnded;
            }
        }


        private static RibbonCommand m_DeveloperDebuggerCommand = null;
        /// <summary>
        /// Gets DeveloperDebuggerCommand command.
        /// </summary>
        public static RibbonCommand DeveloperDebuggerCommand
        {
            get
            {
                if (m_DeveloperDebuggerCommand == null)
                {
                    // The label is the literal "Developer" instead of an R resource, and the
                    // images are the AM_32/AM_16 pair.
                    m_DeveloperDebuggerCommand = new RibbonCommand("DeveloperDebuggerCommand", typeof(ActiproSoftware.Windows.Controls.Ribbon.Ribbon), 
                        "Developer", "/TORREVAN;component/Resources/Icons/AM_32.png", 
                        "/TORREVAN;component/Resources/Icons/AM_16.png"
                        );
                }
                return m_DeveloperDebuggerCommand;
            }
        }

    }
}
