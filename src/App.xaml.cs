/*
 * Starts the task-builder application. The constructor applies process-wide networking, theme,
 * menu and language settings, creates the execution manager and plugin factory, and loads user
 * preferences with retries. The Startup handler then reads the command-line arguments and decides
 * licensing. When licensed, it loads the action catalog and opens the main window at a clamped
 * saved position; otherwise it opens a no-access window. InitializeActionModels fills the shared
 * maps that the lookup methods and the plugin-coordinator members read later, and those lookups
 * return null rather than throwing for unknown types or tags.
 */
using ActiproSoftware.Windows.Themes;
using AutoMate.Constructs.v11.Licensing;
using AutoMate.Importing;
using AutoMate.Licensing;
using AutoMate.Plugins;
using AutoMate.Plugins.UI;
using AutoMate.PluginsFactory.UI;
using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.Constructs;
using BelveNex.TaskBuilder.Constructs;
using AutoMate.TaskBuilder.Execution;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.TaskBuilder.Stubs;
using AutoMate.TaskBuilder.ViewModels;
using AutoMate.Utilities.v11;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using AM11 = AutoMate.Utilities.v11;
namespace AutoMate.TaskBuilder
{
    public partial class App : Application, AutoMate.Tasks.IPluginCoordinator
    {
        /// <summary>
        /// Starts as an empty key. App_Startup fills it through the COM wrapper in one suite, and
        /// LoadLicense fills it from a /license file; License exposes this same instance.
        /// </summary>
        private LicenseKeyInfo m_License = new LicenseKeyInfo();
        /// <summary>
        /// Maps each activity info type to the one PluginActivityModel built for it. It is filled
        /// only by InitializeActionModels and read by GetActivityModel.
        /// </summary>
        private readonly Dictionary<Type, PluginActivityModel> m_ActivityModelMap = new Dictionary<Type, PluginActivityModel>();
        /// <summary>
        /// Cached native handle of the main window; zero means not yet resolved (see
        /// MainWindowHandle).
        /// </summary>
        private IntPtr m_MainWindowHandle = IntPtr.Zero;
        //Starup
        public App()
        {
          

            // The marker file is looked for beside the executable. The ten-second pause comes
            // before any setting below is applied, so a debugger attached during it sees the whole
            // startup.
            if (File.Exists(System.IO.Path.Combine(AM11.InfoManager.GetExePath(), "TORREVAN_Debug_WaitForDebugger.xml")))
            {
                //Sleeping for debugging purposes
                Thread.Sleep(10000);
            }

            //Ensure full protocol support, including TLS 1.2:
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

            // Theme settings are applied in the constructor, before any window exists, so every
            // window created later picks them up.
            ThemeManager.AreNativeThemesEnabled = true;
            ThemeManager.CurrentTheme = ThemeName.Versioned.ToString();

            // A true MenuDropAlignment makes menus open right-aligned to their item. Its private
            // static backing field is overwritten with false through reflection, so later reads
            // return false and menus open in the default direction whatever the system setting.
            if (SystemParameters.MenuDropAlignment == true)
            {
                Type t = typeof(SystemParameters);
                System.Reflection.FieldInfo field = t.GetField("_menuDropAlignment", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                field.SetValue(null, false);
                var result = SystemParameters.MenuDropAlignment;
            }

            StringManager.ReadLanguageSettingFile();

            // Overriding the default of FrameworkElement.LanguageProperty makes bindings and
            // string formats in every element use the current UI culture instead of the en-US
            // default WPF otherwise applies.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentUICulture.IetfLanguageTag)));

            // ExecutionManager reads App.Preferences in its constructor, but Preferences is not
            // assigned until further down, so the manager's preference-driven setup is skipped
            // here.
            ExecutionManager = new ExecutionManager();
            ActionModels = new List<PluginActionModel>();
            ActionTypeMap = new Dictionary<Type, ActionInfo>();
            ActivityTypeMap = new Dictionary<Type, ActivityInfo>();
            ActionPresentations = new Dictionary<ActionInfo, ActionPresentation>();
            // The plugin factory is created first because ActionTags is parsed from its
            // comma-separated tag string.
            AppPluginsFactoryUI = new PluginsFactoryUI();

            //Get all varieties of tag
            if (!string.IsNullOrWhiteSpace(AppPluginsFactoryUI.ActionTags))
            {
                // Split does not trim or drop empties, so "a,,b" gives an empty middle tag and
                // spaces around commas stay in the tags; each tag is later passed to
                // GetActionData.
                ActionTags = AppPluginsFactoryUI.ActionTags.Split(',').ToList();
            }
            else
            {
                // With no tags, InitializeActionModels loads no actions.
                ActionTags = new List<string>();
            }

            Preferences = new UserPreferences();

            // The preferences file is tried up to ten times with 100 ms pauses, so a briefly
            // locked file can still be read within about a second. The loop stops at the first
            // successful Load.
            bool prefsRead = false;
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    this.Preferences.Load(TORREVANUserPreferencesPath, "TORREVAN Preferences.xml");
                    prefsRead = true;
                    break;
                }
                catch (Exception)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }

            // After ten failures the error goes to ExceptionManager. Preferences still holds the
            // UserPreferences created above, with whatever Load left in it.
            if (!prefsRead)
            {
                ExceptionManager.HandleException("Automate Task Builder 2022", new System.Exception(R.PreferencesFileReadErrorMessage), true);
            }
     
            

            // Check to see if we are running elevated or not.
            this.IsRanElevated = PInvokeMethods.IsUserAnAdmin();

            // The rest of startup runs in App_Startup, once WPF raises Startup with the
            // command-line arguments.
            Startup += App_Startup;
        }

        //Startup Event Handler
        private void App_Startup(object sender, StartupEventArgs e)
        {
            // Unsubscribing first makes the handler run at most once.
            Startup -= App_Startup;
            // The splash path is relative and built from the suite's enum name. Show(true, true)
            // closes the splash automatically once loading finishes and keeps it topmost.
            string splashImage = String.Format(@"Resources\Icons\{0}-Splash.png", this.AppSuite);
            SplashScreen splash = new SplashScreen(splashImage);
            splash.Show(true, true);

            #region Parameter parser

            if ((e.Args.Length == 2))
            {
                if (e.Args[0] == "/paramsfilename")
                {
                    try
                    {
                        // In the params file, the first line is the task URI and each later line
                        // is a switch; some switches take the following line as their value.
                        var lines = AM11.FileUtilities.ReadAllLines(e.Args[1]);
                        if (lines.Length > 0)
                        {
                            Gtc = new GuardedTaskConstruct();
                            Gtc.TaskUri = new Uri(lines[0]);

                            // Example: for lines [uri, "/cmtaskname", "Daily", "/read"], at i=1
                            // the label switch advances i to 2 and takes "Daily", then i=3 sets
                            // IsReadOnly. A value switch on the last line makes lines[i] throw,
                            // and unrecognized lines are skipped.
                            for (var i = 1; i < lines.Length; i++)
                            {
                                string paramName = lines[i];

                                switch (paramName)
                                {
                                    case "/cm":
                                        CommandLineTaskUri = null;
                                        break;
                                    case "/cmtaskname":
                                        i++;
                                        Gtc.TaskLabel = lines[i];
                                        break;

                                    case "/amtahandle":
                                        i++;
                                        // The value is a decimal integer wrapped as a native
                                        // handle; a non-numeric line throws and is reported by the
                                        // catch below.
                                        Gtc.AMTAHandle = new IntPtr(int.Parse(lines[i]));
                                        break;

                                    case "/remotehostname":
                                        i++;
                                        Gtc.RemoteHostName = lines[i];
                                        break;

                                    case "/remotetaskguid":
                                        i++;
                                        Gtc.RemoteTaskID = lines[i];
                                        break;

                                    case "/serverbin":
                                        i++;
                                        Gtc.LoadServerBinaries(lines[i]);
                                        break;

                                    case "/sharedvars":
                                        i++;
                                        Gtc.LoadSharedVariables(lines[i]);
                                        break;

                                    case "/license":
                                        i++;
                                        this.LicensePath = lines[i];
                                        // LoadLicense rethrows read errors, and this catch reports
                                        // them. A license loaded here is the one the validity
                                        // check below inspects, unless the COM wrapper overwrites
                                        // m_License afterwards.
                                        LoadLicense();
                                        break;

                                    case "/jumpto":
                                        i++;
                                        Gtc.JumpTo = lines[i];
                                        break;

                                    case "/instanceguid":
                                        i++;
                                        Gtc.InstanceID = lines[i];
                                        break;
                                    case "/versioned":
                                        Gtc.IsVersioned = true;
                                        break;

                                    case "/read":
                                        Gtc.IsReadOnly = true;
                                        break;

                                    case "/run":
                                        Gtc.IsRunRestricted = true;
                                        break;

                                    case "/credentialusers":
                                        i++;
                                        Gtc.CredentialUsers = lines[i];
                                        break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure stops parsing, including a missing value line or a bad URI.
                        // Gtc keeps whatever was set before the failure, and startup continues.
                        MessageBoxHelper.ShowMessageBox("There was an issue with commandline parameters", this.AppTitle, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
                    }
                }
            }
            else if ((e.Args.Length == 1))
            {

                try
                {
                    // A single argument must parse as an absolute URI; a full file path also
                    // parses. Otherwise a message is shown and CommandLineTaskUri stays null.
                    CommandLineTaskUri = new Uri(e.Args[0]);
                }
                catch (Exception ex)
                {
                    MessageBoxHelper.ShowMessageBox(string.Format("{0} is not a valid commandline parameter", e.Args[0]), this.AppTitle, MessageBoxHelperButton.OK, MessageBoxHelperImage.Exclamation);
                }
            }
            #endregion

            // Only this suite asks the COM wrapper for license data. The other suite uses whatever
            // /license loaded, or the empty default.
            if (AppSuite == AppSuite.AutoMateADesk)
            {
                // This call will read all the attributes the EXE file is decorated with...
                LicensingManagerCOMWrapper wrapper = new LicensingManagerCOMWrapper();
                wrapper.GetLicenseKeyInfo(ref m_License);
            }

            IsLicensed = false;
            // Exactly three statuses count as valid. Any other status leaves IsLicensed false and
            // leads to the no-access window.
            bool isValid = m_License.StatusFlag == LicenseKeyStatusFlag.Valid ||
                           m_License.StatusFlag == LicenseKeyStatusFlag.UserValidationPending ||
                           m_License.StatusFlag == LicenseKeyStatusFlag.ValidationBypassed;


            //Check License for Actions
            if (isValid)
            {
                if (AppSuite == AppSuite.AutoMateADesk)
                {
                    // Make sure the "local admin plugin" aren't included.
                    IsLicensed = License.LocalAdministrationEnabled;
                    // An OEM value of 2 grants access even when local administration is not
                    // enabled.
                    if (m_License.OEM == 2) IsLicensed = true;
                }
                else if (License.BPA_Dev > 0)
                {
                    // In the other suite, any positive BPA_Dev count grants access.
                    IsLicensed = true;
                }
            }

            Window window;
            if (IsLicensed)
            {
                // Browser drivers are refreshed before the action catalog is built.
                AutoMate.Plugins.Dissection.Shelob.Cores.Selenium.BrowserSelenium.UpdateBrowserDriversSilently();
                // Action models are built before MainWindow is constructed, so the maps and models
                // are filled by the time the window and its view models exist.
                InitializeActionModels();
                window = new MainWindow();

                // The saved size and position are clamped to the primary screen's maximized area.
                // With 1920×1040, a NaN height becomes 780 and a NaN top becomes (1040-780)/2 =
                // 130. A saved height of 1200 becomes 940, and a saved left of 1950 becomes 1900.
                var maxWidth = System.Windows.SystemParameters.MaximizedPrimaryScreenWidth;
                var maxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
                //Height
                if (double.IsNaN(Preferences.TaskBuilderHeight))
                {
                    Preferences.TaskBuilderHeight = maxHeight * .75;
                }
                else if (Preferences.TaskBuilderHeight > maxHeight)
                {
                    Preferences.TaskBuilderHeight = maxHeight - 100;
                }

                //Width
                if (double.IsNaN(Preferences.TaskBuilderWidth))
                {
                    Preferences.TaskBuilderWidth = maxWidth * .75;
                }
                else if (Preferences.TaskBuilderWidth > maxWidth)
                {
                    Preferences.TaskBuilderWidth = maxWidth - 20;
                }

                //Top
                if (double.IsNaN(Preferences.TaskBuilderTop))
                {
                    // Top is derived from the already adjusted height, so the height must be
                    // settled first.
                    Preferences.TaskBuilderTop = (maxHeight - Preferences.TaskBuilderHeight) / 2;
                }
                else if (Preferences.TaskBuilderTop < 0)
                {
                    Preferences.TaskBuilderTop = 0;
                }
                else if (Preferences.TaskBuilderTop > (maxHeight - 100))
                {
                    Preferences.TaskBuilderTop = (maxHeight - 100);
                }


                //Left
                if (double.IsNaN(Preferences.TaskBuilderLeft))
                {
                    // Left likewise depends on the width settled just above.
                    Preferences.TaskBuilderLeft = (maxWidth - Preferences.TaskBuilderWidth) / 2;
                }
                else if ((Preferences.TaskBuilderLeft) < 0)
                {
                    Preferences.TaskBuilderLeft = 0;
                }
                else if ((Preferences.TaskBuilderLeft) > (maxWidth - 20))
                {
                    Preferences.TaskBuilderLeft = (maxWidth - 20);
                }

                window.Top = Preferences.TaskBuilderTop;
                window.Left = Preferences.TaskBuilderLeft;
                window.Height = Preferences.TaskBuilderHeight;
                window.Width = Preferences.TaskBuilderWidth;
                window.WindowState = Preferences.TaskBuilderWindowState;
                // MainWorkSpace goes through MainWindow.DataContext. WPF makes the first Window
                // created the Application.MainWindow, which here is the window built above.
                this.MainWorkSpace.LoadSystemParameters();


            }
            else
            {
                // Unlicensed users get a window without the action catalog. InitializeActionModels
                // never runs, so all the maps stay empty.
                window = new Views.NoAccessWindow();
            }
            window.Show();

        }

        #region Initialization

        /// <summary>
        /// The suite is decided only by InfoManager.IsBPA, which is read on each access.
        /// </summary>
        internal AutoMate.Plugins.AppSuite AppSuite
        {
            get
            {
                if (AM11.InfoManager.IsBPA)
                {
                    return AutoMate.Plugins.AppSuite.BPAStudio;
                }
                else
                {
                    return AutoMate.Plugins.AppSuite.AutoMateADesk;
                }
            }
        }
        internal string AppTitle
        {
            get
            {
                if (AM11.InfoManager.IsBPA)
                {
                    return R.AppBPATitle;
                }
                else
                {
                    return R.AppAutoMateTitle;
                }
            }
        }
        internal bool IsRanElevated { get; set; }

        internal bool IsLicensed { get; set; }

        /// <summary>
        /// Each suite value selects a different default preferences folder.
        /// </summary>
        internal string TORREVANUserPreferencesPath
        {
            get
            {
                if (AppSuite == AutoMate.Plugins.AppSuite.AutoMateADesk)
                {
                    return AM11.InfoManager.GetDefaultAMTADesktopUserPrefsPath();
                }
                else
                {
                    return AM11.InfoManager.GetDefaultAMADesktopUserPrefsPath();
                }
            }
        }

        /// <summary>
        /// Set only from a single command-line argument; it stays null for the params-file form.
        /// </summary>
        internal Uri CommandLineTaskUri { get; private set; }

        /// <summary>
        /// Non-null only when started with /paramsfilename; ExecutionManager.ToggleBreakpoint does
        /// nothing while it is set.
        /// </summary>
        internal GuardedTaskConstruct Gtc { get; private set; }

        internal LicenseKeyInfo License
        {
            get { return m_License; }
        }
        internal string LicensePath { get; private set; }

        /// <summary>
        /// Swallows any failure and returns null, so callers must check for null. Failures include
        /// no main window yet, or a DataContext that is not a TaskBuilderViewModel.
        /// </summary>
        internal ViewModels.WorkspaceViewModel MainWorkSpace
        {
            get
            {
                try
                {
                    return ((TaskBuilderViewModel)MainWindow.DataContext).MainWorkspace;
                }
                catch { }
                return null;
            }
        }

        // Executor
        internal ExecutionManager ExecutionManager { get; private set; }

        /// <summary>
        /// These nine properties are set by InitializeActionModels when a loaded activity's full
        /// type name matches. They stay null if that activity is not loaded or the user is
        /// unlicensed.
        /// </summary>
        internal PluginActivityModel LabelPluginActivityModel { get; private set; }
        internal PluginActivityModel EndIfPluginActivityModel { get; private set; }
        internal PluginActivityModel EndLoopPluginActivityModel { get; private set; }
        internal PluginActivityModel EndSelectPluginActivityModel { get; private set; }
        internal PluginActivityModel BeginCasePluginActivityModel { get; private set; }
        internal PluginActivityModel EndCasePluginActivityModel { get; private set; }
        internal PluginActivityModel CreateVariablePluginActivityModel { get; private set; }
        internal PluginActivityModel CreateArrayPluginActivityModel { get; private set; }
        internal PluginActivityModel CreateDatasetPluginActivityModel { get; private set; }


        /// <summary>
        /// Only the activity's Info is placed in the ContextStub.
        /// </summary>
        public IGuiContext CreateGuiContext(PluginActivityModel activity)
        {
            return new ContextStub { Info = activity.Info };
        }

        public UserPreferences Preferences
        {
            get;
            private set;
        }

        internal PluginsFactoryUI AppPluginsFactoryUI
        {
            get;
            private set;
        }

        

        #endregion

       

        /// <summary>
        /// Null when Application.Current is not an App.
        /// </summary>
        internal static App Instance
        {
            get { return Application.Current as App; }
        }


        /// <summary>
        /// The cast is unchecked, so it throws when the main window is the no-access window; this
        /// is valid only on the licensed path.
        /// </summary>
        internal static MainWindow TaskBuilderWindow
        {
            get
            {
                MainWindow window = (MainWindow)Instance.MainWindow;
                return window;
            }
        }

        /// <summary>
        /// Turns an offset from the main window's top-left into a screen point; a window at (100,
        /// 50) with offset (10, 20) gives (110, 70).
        /// </summary>
        internal static Point GetMainWindowOffsetLocation(double xOffset, double yOffset)
        {
            return new Point(TaskBuilderWindow.Left + xOffset, TaskBuilderWindow.Top + yOffset);
        }

        internal IntPtr MainWindowHandle
        {
            get
            {
                // WindowInteropHelper.Handle is zero until the native window exists. Nothing is
                // cached in that case, so the lookup repeats on later calls until a real handle is
                // obtained.
                if (m_MainWindowHandle == System.IntPtr.Zero)
                {
                    WindowInteropHelper helper = new WindowInteropHelper(TaskBuilderWindow);
                    m_MainWindowHandle = helper.Handle;
                }

                return m_MainWindowHandle;
            }
        }
        internal List<PluginActionModel> ActionModels { get; private set; }

        internal List<string> ActionTags { get; private set; }

        internal Dictionary<Type, ActionInfo> ActionTypeMap { get; private set; }

        internal Dictionary<Type, ActivityInfo> ActivityTypeMap { get; set; }

        internal Dictionary<ActionInfo, ActionPresentation> ActionPresentations { get; private set; }

        internal PluginActivityModel GetActivityModel(Type t)
        {
            // Returns null for any type InitializeActionModels did not register, which is every
            // type when unlicensed.
            if (!m_ActivityModelMap.ContainsKey(t)) return null;
            return m_ActivityModelMap[t];
        }

        internal string GetImportUtilLastPassword()
        {
            return TaskImporter.LastPasswordUsed;
        }
        internal AML3ConversionResult GetUpgradeResultFor(string inputPath, string outputPath)
        {
            return TaskImporter.UpgradeAmlFormat(inputPath, outputPath);
        }

        internal ActivityInfo GetActivityInfo(string actionName, string activityName)
        {
            // Examples: ("amelse", x) looks up activity "amelse" of AMIF. ("amcase", "c2") keeps
            // "c2" under AMSELECTCASE, while an empty case id becomes "amcase". Every other action
            // name passes through unchanged.
            if (string.Equals(actionName, "amelse", StringComparison.InvariantCultureIgnoreCase))
            {
                //Else activity is owned by IF action!
                actionName = "AMIF";
                activityName = "amelse";
            }
            else if (string.Equals(actionName, "amcase", StringComparison.InvariantCultureIgnoreCase))
            {
                //Case activity is owned by Select Case action!
                actionName = "AMSELECTCASE";
                if (string.IsNullOrEmpty(activityName))
                {
                    activityName = "amcase";
                }
            }
            else if (string.Equals(actionName, "ambreak", StringComparison.InvariantCultureIgnoreCase))
            {
                //Break activity is owned by Loop action!
                actionName = "AMLOOP";
                activityName = "ambreak";
            }

            ActivityInfo aInfo = null;
            // Only the first action whose Tag matches, ignoring case, is searched. An empty id
            // takes the default activity, which is replaced if some activity's Id matches. No
            // matching tag, or a non-empty id that no activity has, returns null.
            foreach (ActionInfo action in ActionTypeMap.Values)
            {
                if (string.Equals(action.Tag, actionName, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (string.IsNullOrEmpty(activityName))
                    {
                        aInfo = action.DefaultActivity;
                    }
                    foreach (ActivityInfo activity in action.Activities)
                    {
                        if (string.Equals(activity.Id, activityName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            aInfo = activity;
                            break;
                        }
                    }
                    break;
                }
            }



            return aInfo;
        }

        private void AddTypeMap(ActionInfo actionInfo)
        {
            // Entries are keyed by runtime type, so a second instance of an already mapped action
            // type adds nothing.
            Type actionInfoType = actionInfo.GetType();
            if (ActionTypeMap.ContainsKey(actionInfoType))
                return;


            // Add all activities that are not mapped yet
            foreach (ActivityInfo activityInfo in actionInfo.Activities)
            {
                Type activityInfoType = activityInfo.GetType();
                // An activity type already mapped by an earlier action keeps that first instance.
                if (ActivityTypeMap.ContainsKey(activityInfoType))
                    continue;

                ActivityTypeMap.Add(activityInfoType, activityInfo);

                // ActionPresentations must already hold actionInfo, or this indexer throws
                // KeyNotFoundException; InitializeActionModels adds the presentation just before
                // calling here.
                Type editorType = ActionPresentations[actionInfo].GetEditor(activityInfo);
                ActivityPresentationAttribute presentationAttribute =
                    editorType.GetCustomAttributes(typeof(AutoMate.Plugins.UI.ActivityPresentationAttribute), false).
                        FirstOrDefault() as ActivityPresentationAttribute;
                if (presentationAttribute == null)
                {
                    continue;
                }

                Type presentsType = presentationAttribute.Presents;
                ActivityAttribute activityAttribute =
                    presentsType.GetCustomAttributes(typeof (ActivityAttribute), false).FirstOrDefault() as
                        ActivityAttribute;
                if (activityAttribute == null)
                {
                    continue;
                }

                Type activityType = activityAttribute.BelongsTo;
                if (activityType == null)
                {
                    continue;
                }

                if (!ActivityTypeMap.ContainsKey(presentsType))
                {
                    // We don't include actions from some suites in others,
                    // even though we may include presentations for them.
                    continue;
                }
            }

            // The action is registered only after its activity loop completes, so any type in
            // ActionTypeMap has its activity types mapped too.
            ActionTypeMap.Add(actionInfoType, actionInfo);
        }

        /// <summary>
        /// Runs once, on the licensed startup path. For each tag it fetches the action info and
        /// presentation from the plugin factory and registers them. It then builds one
        /// PluginActionModel holding one PluginActivityModel per activity, in GetOrderedActivities
        /// order.
        /// </summary>
        private void InitializeActionModels()
        {
            foreach (string actionTag in this.ActionTags)
            {

                // Check All PresentationLibraries and retrieve information for each action
                var data = this.AppPluginsFactoryUI.GetActionData(actionTag);
                // A tag with no data is skipped with only a debug message.
                if (data == null)
                {
                    Debug.WriteLine("Couldnt load action data for {0}", actionTag);
                    continue;
                }

                // Create action models from action info
                ActionInfo actionInfo = data.Item1;
                ActionPresentation actionPresentation = data.Item2;
                // An action type already loaded under another tag, as the same or another
                // instance, is skipped.
                if (ActionTypeMap.ContainsKey(actionInfo.GetType()))
                {
                    continue;
                }
                // This must come before AddTypeMap, which looks up this presentation.
                ActionPresentations.Add(actionInfo, actionPresentation);
                AddTypeMap(actionInfo);
                ActionMetadataAttribute metaDataAttribute = actionInfo.GetMetadata();
                // An action is active when the license enables its LicenseId, and each of its
                // activities copies that flag.
                PluginActionModel actionModel =
                    new PluginActionModel
                    {
                        Name = actionInfo.Name ?? String.Empty,
                        ImageIcon = actionPresentation.ActionIconCombo,
                        HelpID = metaDataAttribute.HelpId,
                        IsActive = License.IsComponentActive(metaDataAttribute.LicenseId),
                        Category = metaDataAttribute.Category
                    };

               
                // Now create activity models
                foreach (ActivityInfo activityInfo in actionInfo.GetOrderedActivities())
                {

                    ActivityMetadataAttribute activityMetadataAttribute = activityInfo.GetMetadata();

                    // IsAvailable is false only when SupportedSuite names the other suite. An
                    // activity marked BPAStudio is unavailable in AutoMateADesk and vice versa;
                    // any other SupportedSuite value is available in both.
                    PluginActivityModel activityModel =
                        new PluginActivityModel
                        {
                            Name = activityInfo.Label ?? String.Empty,
                            Action = actionModel,
                            Info = activityInfo,
                            IsActive = actionModel.IsActive,
                            IsAvailable = (activityMetadataAttribute.SupportedSuite != AppSuite.AutoMateADesk || (AppSuite == AppSuite.AutoMateADesk))
                            && (activityMetadataAttribute.SupportedSuite != AppSuite.BPAStudio || (AppSuite == AppSuite.BPAStudio))
                        };

                    // Known core activities are matched by full type name so other code can reach
                    // them through the properties above. A type with a different name leaves its
                    // property null.
                    string Fullname = activityModel.Info.GetType().FullName;
                    if (String.Equals(Fullname, "AutoMate.Plugins.Core.Activities.Label.LabelActivity"))
                    {
                        LabelPluginActivityModel = activityModel;

                    }
                    else if (String.Equals(Fullname, "AutoMate.Plugins.Core.Activities.If.IfEndActivity"))
                    {
                        EndIfPluginActivityModel = activityModel;
                    }
                    else if (String.Equals(Fullname, "AutoMate.Plugins.Core.Activities.Loop.LoopEndActivity"))
                    {
                        EndLoopPluginActivityModel = activityModel;
                    }
                    else if (String.Equals(Fullname, "AutoMate.Plugins.Core.Activities.Select.SelectEndActivity"))
                    {
                        EndSelectPluginActivityModel = activityModel;
                    }
                    else if (String.Equals(Fullname, "AutoMate.Plugins.Core.Activities.Select.CaseEndActivity"))
                    {
                        EndCasePluginActivityModel = activityModel;
                    }
                    else if (String.Equals(Fullname, "AutoMate.Plugins.Core.Activities.Select.CaseActivity"))
                    {
                        BeginCasePluginActivityModel = activityModel;
                    }
                    else if (String.Equals(Fullname, "AutoMate.Plugins.Core.Activities.Variable.CreateVariableActivity"))
                    {
                        CreateVariablePluginActivityModel = activityModel;
                    }
                    else if (String.Equals(Fullname, "AutoMate.Plugins.Core.Activities.Array.CreateArrayActivity"))
                    {
                        CreateArrayPluginActivityModel = activityModel;
                    }
                    else if (String.Equals(Fullname, "AutoMate.Plugins.Core.Activities.Dataset.CreateDatasetActivity"))
                    {
                        CreateDatasetPluginActivityModel = activityModel;
                    }
                   

                    actionModel.Activities.Add(activityModel);
                    // Each activity type can be registered once, because Dictionary.Add throws on
                    // a repeated key.
                    m_ActivityModelMap.Add(activityInfo.GetType(), activityModel);
                    // This is a reference comparison against the instance the action reports as
                    // its default.
                    if (activityInfo == actionInfo.DefaultActivity) actionModel.DefaultActivity = activityModel;
                }
                
                // Update the availability
                actionModel.IsAvailable = actionModel.Activities.Any(a => a.IsAvailable);

                // Add to list
                ActionModels.Add(actionModel);
            }
        }

        internal void ToggleBusyState(bool showBusy)
        {
           
            // Does nothing before a main window exists. Dispatcher.Invoke applies the change
            // synchronously on the UI thread, so callers on worker threads wait for it, and the
            // override cursor applies to the whole application.
            if (this.MainWindow != null)
            {
                this.MainWindow.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate ()
                {
                    if (showBusy)
                    {
                        //This will tell the OS to turn your cursor into the standard Busy cursor.
                        Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    }
                    else
                    {
                        //This tells the OS that you no longer need the wait cursor, and it can revert to normal.
                        Mouse.OverrideCursor = null;
                    }
                }
        ));
            }
            

        }

        private void LoadLicense()
        {
            try
            {
                // An empty or whitespace-only file leaves the current license untouched. Read or
                // parse errors are rethrown to the caller, which in App_Startup shows the
                // command-line message.
                string xml = FileUtilities.ReadAllText(LicensePath);
                if (!string.IsNullOrWhiteSpace(xml))
                {
                    m_License.DeserializeFromXmlToThis(xml);
                }
            }
            catch (Exception)
            {
                
                throw;
            }

        }

        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            COMException comEx = e.Exception as COMException;
            // Only this one COM error code is marked handled; every other exception keeps the
            // default unhandled behavior.
            if (comEx != null && comEx.ErrorCode == -2147221040)
            {
                // Suppress this error message. Caused by GRI.
                e.Handled = true;
            }
        }

        
        #region IPluggableAppCoordinator Members

        /// <summary>
        /// Returns null, rather than throwing, for unregistered types.
        /// </summary>
        public ActionInfo GetActionInstance(Type actionInfoType)
        {
            if (ActionTypeMap.ContainsKey(actionInfoType)) return ActionTypeMap[actionInfoType];
            return null;
        }

        public IEnumerable<ActionInfo> GetActionInstances()
        {
            // The iterator runs lazily, so enumerating it while ActionTypeMap changes throws
            // InvalidOperationException.
            foreach (ActionInfo action in ActionTypeMap.Values)
                yield return action;
        }

        public ActivityInfo GetActivityInstance(Type activityInfoType)
        {
            if (ActivityTypeMap.ContainsKey(activityInfoType)) return ActivityTypeMap[activityInfoType];
            return null;
        }

        public ActivityInfo GetActivityInfo(AmlParam amlParam, out bool FoundAction)
        {
            // FoundAction is set to true even when the lookup returns null.
            FoundAction = true;
            return GetActivityInfo(amlParam);
        }

        public ActivityInfo GetActivityInfo(AmlParam amlParam)
        {
            // The parameter's action tag and activity id go through the same alias rules as the
            // string overload.
            string actionName = amlParam.ActionTag;
            string activityName = amlParam.ActivityId;

            return GetActivityInfo(actionName, activityName);
        }

        public IEnumerable<String> GetLibraries()
        {
            // A new empty list is returned on each call.
            return new List<string>();
        }

        public string GetRuntimeLibraryPath(string Something)
        {
            // An empty string is returned for every argument.
            return "";
        }
        #endregion
    }

   
}
