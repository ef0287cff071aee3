/*
 * Holds an editable copy of the application's preferences for an options screen and publishes
 * every change through RaisePropertyChanged so bound controls stay in step. The constructor copies
 * the stored values out of Preferences. Property setters change only this copy. SaveCommand checks
 * the toolbar hot keys, writes the copy back into Preferences while building up a list refresh
 * level, and raises ExitOptions with that level. CancelCommand reloads from Preferences, which
 * discards edits, and raises ExitOptions with None. Choosing a color scheme name loads that
 * scheme's colors into the color properties, and the scheme commands add or remove user schemes in
 * Preferences.ColorSchemes while keeping ColorSchemeList in step.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using AutoMate.Resources.TaskBuilder;
using AutoMate.TaskBuilder.Commands;
using AutoMate.TaskBuilder.Constructs;
using BelveNex.TaskBuilder.Constructs;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.Tasks;

#endregion

namespace AutoMate.TaskBuilder.ViewModels
{
    /// <summary>
    /// Most public properties pair with a private field and follow one setter pattern: compare,
    /// assign, then notify under the property's own name. Each one is copied in from Preferences by
    /// LoadValuesFromPreferences and back out by SaveValuesToPreferences.
    /// </summary>
    public class OptionsViewModel : ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Loading here means bindings see the stored values, including a filled ColorSchemeList
        /// and the selected scheme's colors, before the user edits anything. It also sets
        /// m_RefreshLevel to None at the start of the object's life.
        /// </summary>
        public OptionsViewModel()
        {
            LoadValuesFromPreferences();
        }

        #endregion


        #region Fields

        /// <summary>
        /// Built up by ConsolidateListRefreshLevel while SaveValuesToPreferences compares old and
        /// new values. It is handed to ExitOptions after a successful save and set back to None
        /// afterwards and on every load.
        /// </summary>
        private ListRefreshLevel m_RefreshLevel;
        private string m_DefaultTaskLocation;
        private bool m_WrapStepText;
        private bool m_AddVariableAtTop;
        private bool m_StepLevelAutoCompletion;
        private bool m_EncloseProceedingStep;
        private bool m_ShadeBlockSteps;
        private bool m_AutoIndent;
        /// <summary>
        /// A change to this value between load and save adds an Indents refresh during
        /// SaveValuesToPreferences.
        /// </summary>
        private int m_LevelIndentations;

        #region Visual View Settings

        /// <summary>
        /// Visual view font settings are kept as WPF objects for binding. Only the family is turned
        /// into a string when saved, and it is rebuilt with new FontFamily(string) on load.
        /// </summary>
        protected FontFamily m_VisualFontFamily;
        protected double m_VisualFontSize;
        protected FontStyle m_VisualFontStyle;
        protected FontWeight m_VisualFontWeight;

        #endregion

        #region AML View Settings

        /// <summary>
        /// The AML view font settings use the same round trip as the visual view fields: the family
        /// goes out as a string and comes back through the FontFamily constructor.
        /// </summary>
        protected FontFamily m_AMLFontFamily;
        protected double m_AMLFontSize;
        protected FontStyle m_AMLFontStyle;
        protected FontWeight m_AMLFontWeight;

        #endregion

        #region Color Settings

        /// <summary>
        /// Working copy of one color scheme's colors. ApplyColorScheme fills it from the scheme
        /// whose name is selected. SaveValuesToPreferences writes it back only when that name
        /// matches an entry in Preferences.ColorSchemes.
        /// </summary>
        private Color m_BreakpointColumnBackgroundColor;
        private Color m_StepBackgroundColor;
        private Color m_StepRunningBackgroundColor;
        private Color m_SelectedStepBackgroundColor;
        private Color m_DisabledStepForegroundColor;
        private Color m_StepErrorBackgroundColor;
        private Color m_StepBreakpointBackgroundColor;
        private Color m_StepIndexColumnBackgroundColor;
        private Color m_InactiveSelectedBackgroundColor;
        private Color m_AncestorSelectedBackgroundColor;
        private Color m_StepForegroundColor;
        private Color m_StepExpressionForegroundColor;
        private Color m_SelectedStepForegroundColor;
        private Color m_StepIndexForegroundColor;
        private Color m_CommentForegroundColor;
        private Color m_LabelForegroundColor;
        private Color m_RegionForegroundColor;
        private Color m_BreakpointForegroundColor;
        private Color m_StepRunningForegroundColor;
        private Color m_StepErrorForegroundColor;
        private Color m_FindForegroundColor;
        private Color m_FindBackgroundColor;
        private Color m_BreakpointBackgroundColor;
        private Color m_DisabledStepBackgroundColor;
        private Color m_RegionBackgroundColor;
        private Color m_CommentBackgroundColor;
        private Color m_BlockDelimiterColor;

        #endregion

        #region Debug Screen Settings

        private bool m_ResetPanels;
        private bool m_SaveTaskOnRun;
        private bool m_MinimizeTORREVANOnRun;
        private bool m_ClearOutputOnRun;
        private bool m_TrimOutputOnRun;
        /// <summary>
        /// No range check is applied here. Whatever number the binding supplies is stored in
        /// Preferences unchanged.
        /// </summary>
        private int m_TrimOutputLimit;
        private bool m_RestoreTORREVANOnPause;
        private bool m_VariableInsight;
        private bool m_ShowInitialVariableValue;
        /// <summary>
        /// Filled either from the binding or from ChooseSoundFileCommand, which decodes the chosen
        /// file's URI path before storing it.
        /// </summary>
        private string m_CustomSoundFilePath;

        #endregion

        #region ToolbarSettings

        private bool m_DebugToolbarOnTop;
        /// <summary>
        /// Hot key text for the debug toolbar. The value "none", in any letter case, means no key
        /// is assigned, and Validate leaves such entries out of its conflict check.
        /// </summary>
        private string m_ToolbarRunKeys;
        private string m_ToolbarPauseKeys;
        private string m_ToolbarStopKeys;
        private string m_ToolbarStepThroughKeys;

        /// <summary>
        /// Validate sets these flags when two toolbar key strings parse to matching hot keys. Views
        /// can bind to them to mark the conflicting inputs.
        /// </summary>
        private bool m_ToolbarRunKeysHasError;
        private bool m_ToolbarPauseKeysHasError;
        private bool m_ToolbarStopKeysHasError;
        private bool m_ToolbarStepThroughKeysHasError;

        #endregion

        #region Advanced

        private bool m_EnableDragRepellancy;
        private bool m_EnableVisualDragging;
        private bool m_ShowStepTitleContainer;
        private bool m_ShowInlineDescriptions;

        #endregion

        #region Commands

        /// <summary>
        /// Command instances are created on the first read of their property and then reused, so
        /// every binding shares one RelayCommand per command.
        /// </summary>
        private RelayCommand m_SaveCommand;
        private RelayCommand m_CancelCommand;
        private RelayCommand m_ResetVisualFontSettingsCommand;
        private RelayCommand m_ResetAMLFontSettingsCommand;
        private RelayCommand m_ChooseSoundFileCommand;
        private RelayCommand m_ChooseTaskFilePathCommand;
        private RelayCommand m_SaveColorSchemeCommand;
        private RelayCommand m_DeleteColorSchemeCommand;


        #endregion

        #endregion

        #region Event Handlers

        /// <summary>
        /// Subscribers get the refresh level worked out during save, or None after a cancel, so
        /// they can choose how much of the step list to rebuild.
        /// </summary>
        public delegate void ExitOptionsDelegate(ListRefreshLevel refreshLevel);

        public event ExitOptionsDelegate ExitOptions;

        /// <summary>
        /// The null check avoids invoking the event when nobody has subscribed.
        /// </summary>
        protected void RaiseExitOptions(ListRefreshLevel refreshUI)
        {
            if (ExitOptions != null)
                ExitOptions(refreshUI);
        }

        /// <summary>
        /// Raised from SaveValuesToPreferences only when the ShowInitialVariableValue setting
        /// actually changed compared with the stored value.
        /// </summary>
        public delegate void ResetVariablesInitialValueDelegate();

        public event ResetVariablesInitialValueDelegate ResetVariablesInitialValue;

        /// <summary>
        /// Like RaiseExitOptions, this does nothing when the event has no subscribers.
        /// </summary>
        protected void RaiseResetVariablesInitialValue()
        {
            if (ResetVariablesInitialValue != null)
                ResetVariablesInitialValue();
        }

        #endregion

        #region Properties

        #region Preferneces

        #region General

        #region On Startup

        /// <summary>
        /// Selects which options page is shown. Validate sets it to Toolbar when it finds a hot key
        /// conflict, so the page with the flagged keys becomes the selected one.
        /// </summary>
        private OptionCategory m_SelectedOption = OptionCategory.General;

        /// <summary>
        /// Unlike most setters here, this one notifies even when the value is unchanged.
        /// </summary>
        public OptionCategory SelectedOption
        {
            get { return m_SelectedOption; }
            set
            {
                m_SelectedOption = value;
                RaisePropertyChanged("SelectedOption");
            }
        }

        /// <summary>
        /// The initializer only lasts until the constructor runs, because LoadValuesFromPreferences
        /// assigns StartupOpenTask from Preferences. The same holds for the other initialized
        /// preference fields below.
        /// </summary>
        private StartupTask m_StartupOpenTask = StartupTask.New;

        /// <summary>
        /// Comparing before assigning means bindings get a notification only on a real change.
        /// Repeating the value that is already there raises nothing.
        /// </summary>
        public StartupTask StartupOpenTask
        {
            get { return m_StartupOpenTask; }
            set
            {
                if (m_StartupOpenTask != value)
                {
                    m_StartupOpenTask = value;
                    RaisePropertyChanged("StartupOpenTask");
                }
            }
        }

        #endregion

        #region Text Editor

        private StepInsertion m_StepInsertionPoint = StepInsertion.End;

        public StepInsertion StepInsertionPoint
        {
            get { return m_StepInsertionPoint; }
            set
            {
                if (m_StepInsertionPoint != value)
                {
                    m_StepInsertionPoint = value;
                    RaisePropertyChanged("StepInsertionPoint");
                }
            }
        }

        /// <summary>
        /// If this value differs from the stored one at save time, the list refresh level gets
        /// Descriptions.
        /// </summary>
        private IncludeErrorDescriptions m_VisualViewErrorDescription = IncludeErrorDescriptions.WhenDifferent;

        public IncludeErrorDescriptions VisualViewErrorDescription
        {
            get { return m_VisualViewErrorDescription; }
            set
            {
                if (m_VisualViewErrorDescription != value)
                {
                    m_VisualViewErrorDescription = value;
                    RaisePropertyChanged("VisualViewErrorDescription");
                }
            }
        }

        /// <summary>
        /// Set from the folder dialog's LocalPath or from the binding. The string comparison is
        /// ordinal, so a change in letter case alone counts as a change and raises a notification.
        /// </summary>
        public string DefaultTaskLocation
        {
            get { return m_DefaultTaskLocation; }
            set
            {
                if (m_DefaultTaskLocation != value)
                {
                    m_DefaultTaskLocation = value;
                    RaisePropertyChanged("DefaultTaskLocation");
                }
            }
        }

        private bool m_AutosaveEnabled = false;
        public bool AutosaveEnabled
        {
            get { return m_AutosaveEnabled; }
            set
            {
                if (m_AutosaveEnabled != value)
                {
                    m_AutosaveEnabled = value;
                    RaisePropertyChanged("AutosaveEnabled");
                }
            }
        }


        /// <summary>
        /// WrapStepText, StepLevelAutoCompletion, EncloseProceedingStep and ShadeBlockSteps are
        /// copied to Preferences without adding any list refresh level.
        /// </summary>
        public bool WrapStepText
        {
            get { return m_WrapStepText; }
            set
            {
                if (m_WrapStepText != value)
                {
                    m_WrapStepText = value;
                    RaisePropertyChanged("WrapStepText");
                }
            }
        }

        public bool AddVariableAtTop
        {
            get { return m_AddVariableAtTop; }
            set
            {
                if (m_AddVariableAtTop != value)
                {
                    m_AddVariableAtTop = value;
                    RaisePropertyChanged("AddVariableAtTop");
                }
            }
        }

        public bool StepLevelAutoCompletion
        {
            get { return m_StepLevelAutoCompletion; }
            set
            {
                if (m_StepLevelAutoCompletion != value)
                {
                    m_StepLevelAutoCompletion = value;
                    RaisePropertyChanged("StepLevelAutoCompletion");
                }
            }
        }

        public bool EncloseProceedingStep
        {
            get { return m_EncloseProceedingStep; }
            set
            {
                if (m_EncloseProceedingStep != value)
                {
                    m_EncloseProceedingStep = value;
                    RaisePropertyChanged("EncloseProceedingStep");
                }
            }
        }

        public bool ShadeBlockSteps
        {
            get { return m_ShadeBlockSteps; }
            set
            {
                if (m_ShadeBlockSteps != value)
                {
                    m_ShadeBlockSteps = value;
                    RaisePropertyChanged("ShadeBlockSteps");
                }
            }
        }

        /// <summary>
        /// A difference from the stored value at save time adds an Indents refresh, the same as for
        /// ShowBlockDelimiter and LevelIndentations.
        /// </summary>
        public bool AutoIndent
        {
            get { return m_AutoIndent; }
            set
            {
                if (m_AutoIndent != value)
                {
                    m_AutoIndent = value;
                    RaisePropertyChanged("AutoIndent");
                }
            }
        }

        /// <summary>
        /// The true initializer is replaced during construction by the stored value. A change from
        /// it adds an Indents refresh on save.
        /// </summary>
        private bool m_ShowBlockDelimiter = true;
        public bool ShowBlockDelimiter
        {
            get { return m_ShowBlockDelimiter; }
            set
            {
                if (m_ShowBlockDelimiter != value)
                {
                    m_ShowBlockDelimiter = value;
                    RaisePropertyChanged("ShowBlockDelimiter");
                }
            }
        }

        /// <summary>
        /// No bounds are enforced here. Zero, negative or very large values pass straight through
        /// to Preferences when saved.
        /// </summary>
        public int LevelIndentations
        {
            get { return m_LevelIndentations; }
            set
            {
                if (m_LevelIndentations != value)
                {
                    m_LevelIndentations = value;
                    RaisePropertyChanged("LevelIndentations");
                }
            }
        }

        #endregion

        #region Visual View

        /// <summary>
        /// A deferred LINQ query: every enumeration reads Fonts.SystemFontFamilies again and sorts
        /// the families by their Source name.
        /// </summary>
        public IEnumerable<FontFamily> FontFamilyCollection
        {
            get { return Fonts.SystemFontFamilies.OrderBy(ff => ff.Source); }
        }

        /// <summary>
        /// Built from the current family's typefaces with duplicates removed, for example several
        /// weights of one italic face give a single Italic entry. Reading it needs VisualFontFamily
        /// to be set, which the constructor's load does.
        /// </summary>
        public IEnumerable<FontStyle> VisualFontFamilyStyles
        {
            get { return VisualFontFamily.FamilyTypefaces.Select(ft => ft.Style).Distinct(); }
        }

        /// <summary>
        /// The same derivation as the styles list, but projecting FontWeight, so a family with
        /// Regular and Bold faces in two styles yields two weights.
        /// </summary>
        public IEnumerable<FontWeight> VisualFontFamilyWeights
        {
            get { return VisualFontFamily.FamilyTypefaces.Select(ft => ft.Weight).Distinct(); }
        }

        /// <summary>
        /// Styles and weights are derived from the family, so their notifications are raised too
        /// and any list bound to them is read again for the new family.
        /// </summary>
        public FontFamily VisualFontFamily
        {
            get { return m_VisualFontFamily; }
            set
            {
                if (m_VisualFontFamily != value)
                {
                    m_VisualFontFamily = value;

                    RaisePropertyChanged("VisualFontFamily");
                    RaisePropertyChanged("VisualFontFamilyStyles");
                    RaisePropertyChanged("VisualFontFamilyWeights");
                }
            }
        }

        /// <summary>
        /// An exact double comparison, so any difference at all counts as a change.
        /// </summary>
        public double VisualFontSize
        {
            get { return m_VisualFontSize; }
            set
            {
                if (m_VisualFontSize != value)
                {
                    m_VisualFontSize = value;
                    RaisePropertyChanged("VisualFontSize");
                }
            }
        }

        public FontStyle VisualFontStyle
        {
            get { return m_VisualFontStyle; }
            set
            {
                if (m_VisualFontStyle != value)
                {
                    m_VisualFontStyle = value;
                    RaisePropertyChanged("VisualFontStyle");
                }
            }
        }

        public FontWeight VisualFontWeight
        {
            get { return m_VisualFontWeight; }
            set
            {
                if (m_VisualFontWeight != value)
                {
                    m_VisualFontWeight = value;
                    RaisePropertyChanged("VisualFontWeight");
                }
            }
        }

        #endregion

        #region AML View

        /// <summary>
        /// This is the AML counterpart of VisualFontFamilyStyles. It depends on AMLFontFamily being
        /// set before it is enumerated.
        /// </summary>
        public IEnumerable<FontStyle> AMLFontFamilyStyles
        {
            get { return AMLFontFamily.FamilyTypefaces.Select(ft => ft.Style).Distinct(); }
        }

        public IEnumerable<FontWeight> AMLFontFamilyWeights
        {
            get { return AMLFontFamily.FamilyTypefaces.Select(ft => ft.Weight).Distinct(); }
        }

        /// <summary>
        /// This raises the derived style and weight lists along with the family, the same as the
        /// visual view setter.
        /// </summary>
        public FontFamily AMLFontFamily
        {
            get { return m_AMLFontFamily; }
            set
            {
                if (m_AMLFontFamily != value)
                {
                    m_AMLFontFamily = value;

                    RaisePropertyChanged("AMLFontFamily");
                    RaisePropertyChanged("AMLFontFamilyStyles");
                    RaisePropertyChanged("AMLFontFamilyWeights");
                }
            }
        }

        public double AMLFontSize
        {
            get { return m_AMLFontSize; }
            set
            {
                if (m_AMLFontSize != value)
                {
                    m_AMLFontSize = value;
                    RaisePropertyChanged("AMLFontSize");
                }
            }
        }

        public FontStyle AMLFontStyle
        {
            get { return m_AMLFontStyle; }
            set
            {
                if (m_AMLFontStyle != value)
                {
                    m_AMLFontStyle = value;
                    RaisePropertyChanged("AMLFontStyle");
                }
            }
        }

        public FontWeight AMLFontWeight
        {
            get { return m_AMLFontWeight; }
            set
            {
                if (m_AMLFontWeight != value)
                {
                    m_AMLFontWeight = value;
                    RaisePropertyChanged("AMLFontWeight");
                }
            }
        }

        #endregion

        #region Color Scheme

        /// <summary>
        /// Readonly so that bindings stay attached to the same instance. LoadValuesFromPreferences
        /// clears and refills it instead of replacing it.
        /// </summary>
        private readonly ObservableCollection<string> m_ColorSchemeList = new ObservableCollection<string>();

        public ObservableCollection<string> ColorSchemeList
        {
            get { return m_ColorSchemeList; }
        }

        /// <summary>
        /// Replaced during construction through the SelectedColorScheme setter, which also loads
        /// that scheme's colors.
        /// </summary>
        private string m_SelectedColorScheme = string.Empty;

        /// <summary>
        /// There is no equality check, so choosing the same name again reloads its stored colors
        /// and drops any unsaved color edits. ApplyColorScheme runs before the notification, so the
        /// colors are already in place when listeners react to the new name.
        /// </summary>
        public string SelectedColorScheme
        {
            get { return m_SelectedColorScheme; }
            set
            {
                m_SelectedColorScheme = value;
                ApplyColorScheme();
                RaisePropertyChanged("SelectedColorScheme");
            }
        }

        /// <summary>
        /// Each color property follows the compare, assign, notify pattern. ApplyColorScheme
        /// assigns all of them in turn, so only the colors that differ raise notifications.
        /// </summary>
        public Color BreakpointColumnBackgroundColor
        {
            get { return m_BreakpointColumnBackgroundColor; }
            set
            {
                if (m_BreakpointColumnBackgroundColor != value)
                {
                    m_BreakpointColumnBackgroundColor = value;
                    RaisePropertyChanged("BreakpointColumnBackgroundColor");
                }
            }
        }

        public Color StepBackgroundColor
        {
            get { return m_StepBackgroundColor; }
            set
            {
                if (m_StepBackgroundColor != value)
                {
                    m_StepBackgroundColor = value;
                    RaisePropertyChanged("StepBackgroundColor");
                }
            }
        }

        public Color StepRunningBackgroundColor
        {
            get { return m_StepRunningBackgroundColor; }
            set
            {
                if (m_StepRunningBackgroundColor != value)
                {
                    m_StepRunningBackgroundColor = value;
                    RaisePropertyChanged("StepRunningBackgroundColor");
                }
            }
        }

        public Color SelectedStepBackgroundColor
        {
            get { return m_SelectedStepBackgroundColor; }
            set
            {
                if (m_SelectedStepBackgroundColor != value)
                {
                    m_SelectedStepBackgroundColor = value;
                    RaisePropertyChanged("SelectedStepBackgroundColor");
                }
            }
        }

        public Color DisabledStepForegroundColor
        {
            get { return m_DisabledStepForegroundColor; }
            set
            {
                if (m_DisabledStepForegroundColor != value)
                {
                    m_DisabledStepForegroundColor = value;
                    RaisePropertyChanged("DisabledStepForegroundColor");
                }
            }
        }

        public Color StepErrorBackgroundColor
        {
            get { return m_StepErrorBackgroundColor; }
            set
            {
                if (m_StepErrorBackgroundColor != value)
                {
                    m_StepErrorBackgroundColor = value;
                    RaisePropertyChanged("StepErrorBackgroundColor");
                }
            }
        }

        public Color StepBreakpointBackgroundColor
        {
            get { return m_StepBreakpointBackgroundColor; }
            set
            {
                if (m_StepBreakpointBackgroundColor != value)
                {
                    m_StepBreakpointBackgroundColor = value;
                    RaisePropertyChanged("StepBreakpointBackgroundColor");
                }
            }
        }

        public Color StepIndexColumnBackgroundColor
        {
            get { return m_StepIndexColumnBackgroundColor; }
            set
            {
                if (m_StepIndexColumnBackgroundColor != value)
                {
                    m_StepIndexColumnBackgroundColor = value;
                    RaisePropertyChanged("StepIndexColumnBackgroundColor");
                }
            }
        }

        public Color InactiveSelectedBackgroundColor
        {
            get { return m_InactiveSelectedBackgroundColor; }
            set
            {
                if (m_InactiveSelectedBackgroundColor != value)
                {
                    m_InactiveSelectedBackgroundColor = value;
                    RaisePropertyChanged("InactiveSelectedBackgroundColor");
                }
            }
        }

        public Color AncestorSelectedBackgroundColor
        {
            get { return m_AncestorSelectedBackgroundColor; }
            set
            {
                if (m_AncestorSelectedBackgroundColor != value)
                {
                    m_AncestorSelectedBackgroundColor = value;
                    RaisePropertyChanged("AncestorSelectedBackgroundColor");
                }
            }
        }

        public Color StepForegroundColor
        {
            get { return m_StepForegroundColor; }
            set
            {
                if (m_StepForegroundColor != value)
                {
                    m_StepForegroundColor = value;
                    RaisePropertyChanged("StepForegroundColor");
                }
            }
        }

        public Color StepExpressionForegroundColor
        {
            get { return m_StepExpressionForegroundColor; }
            set
            {
                if (m_StepExpressionForegroundColor != value)
                {
                    m_StepExpressionForegroundColor = value;
                    RaisePropertyChanged("StepExpressionForegroundColor");
                }
            }
        }

        public Color SelectedStepForegroundColor
        {
            get { return m_SelectedStepForegroundColor; }
            set
            {
                if (m_SelectedStepForegroundColor != value)
                {
                    m_SelectedStepForegroundColor = value;
                    RaisePropertyChanged("SelectedStepForegroundColor");
                }
            }
        }

        public Color StepIndexForegroundColor
        {
            get { return m_StepIndexForegroundColor; }
            set
            {
                if (m_StepIndexForegroundColor != value)
                {
                    m_StepIndexForegroundColor = value;
                    RaisePropertyChanged("StepIndexForegroundColor");
                }
            }
        }

        public Color CommentForegroundColor
        {
            get { return m_CommentForegroundColor; }
            set
            {
                if (m_CommentForegroundColor != value)
                {
                    m_CommentForegroundColor = value;
                    RaisePropertyChanged("CommentForegroundColor");
                }
            }
        }

        public Color LabelForegroundColor
        {
            get { return m_LabelForegroundColor; }
            set
            {
                if (m_LabelForegroundColor != value)
                {
                    m_LabelForegroundColor = value;
                    RaisePropertyChanged("LabelForegroundColor");
                }
            }
        }

        public Color RegionForegroundColor
        {
            get { return m_RegionForegroundColor; }
            set
            {
                if (m_RegionForegroundColor != value)
                {
                    m_RegionForegroundColor = value;
                    RaisePropertyChanged("RegionForegroundColor");
                }
            }
        }

        public Color BreakpointForegroundColor
        {
            get { return m_BreakpointForegroundColor; }
            set
            {
                if (m_BreakpointForegroundColor != value)
                {
                    m_BreakpointForegroundColor = value;
                    RaisePropertyChanged("BreakpointForegroundColor");
                }
            }
        }

        public Color StepRunningForegroundColor
        {
            get { return m_StepRunningForegroundColor; }
            set
            {
                if (m_StepRunningForegroundColor != value)
                {
                    m_StepRunningForegroundColor = value;
                    RaisePropertyChanged("StepRunningForegroundColor");
                }
            }
        }

        public Color StepErrorForegroundColor
        {
            get { return m_StepErrorForegroundColor; }
            set
            {
                if (m_StepErrorForegroundColor != value)
                {
                    m_StepErrorForegroundColor = value;
                    RaisePropertyChanged("StepErrorForegroundColor");
                }
            }
        }

        public Color FindForegroundColor
        {
            get { return m_FindForegroundColor; }
            set
            {
                if (m_FindForegroundColor != value)
                {
                    m_FindForegroundColor = value;
                    RaisePropertyChanged("FindForegroundColor");
                }
            }
        }

        public Color FindBackgroundColor
        {
            get { return m_FindBackgroundColor; }
            set
            {
                if (m_FindBackgroundColor != value)
                {
                    m_FindBackgroundColor = value;
                    RaisePropertyChanged("FindBackgroundColor");
                }
            }
        }

        /// <summary>
        /// This setter raises its notification on every assignment, including an unchanged color,
        /// so ApplyColorScheme always announces it. DisabledStepBackgroundColor,
        /// RegionBackgroundColor and CommentBackgroundColor are written the same way.
        /// </summary>
        public Color BreakpointBackgroundColor
        {
            get { return m_BreakpointBackgroundColor; }
            set
            {
                if (m_BreakpointBackgroundColor != value)
                    m_BreakpointBackgroundColor = value;
                RaisePropertyChanged("BreakpointBackgroundColor");
            }
        }

        public Color DisabledStepBackgroundColor
        {
            get { return m_DisabledStepBackgroundColor; }
            set
            {
                if (m_DisabledStepBackgroundColor != value)
                    m_DisabledStepBackgroundColor = value;
                RaisePropertyChanged("DisabledStepBackgroundColor");
            }
        }

        public Color RegionBackgroundColor
        {
            get { return m_RegionBackgroundColor; }
            set
            {
                if (m_RegionBackgroundColor != value)
                    m_RegionBackgroundColor = value;
                RaisePropertyChanged("RegionBackgroundColor");
            }
        }

        public Color CommentBackgroundColor
        {
            get { return m_CommentBackgroundColor; }
            set
            {
                if (m_CommentBackgroundColor != value)
                    m_CommentBackgroundColor = value;
                RaisePropertyChanged("CommentBackgroundColor");
            }
        }

        /// <summary>
        /// Loaded and saved with the other scheme colors, although it is listed first in both
        /// ApplyColorScheme and SaveValuesToPreferences.
        /// </summary>
        public Color BlockDelimiterColor
        {
            get { return m_BlockDelimiterColor; }
            set
            {
                if (m_BlockDelimiterColor != value)
                {
                    m_BlockDelimiterColor = value;
                    RaisePropertyChanged("BlockDelimiterColor");
                }
            }
        }

        #endregion

        #region Debug Screen

        public bool ResetPanels
        {
            get { return m_ResetPanels; }
            set
            {
                if (m_ResetPanels != value)
                {
                    m_ResetPanels = value;
                    RaisePropertyChanged("ResetPanels");
                }
            }
        }

        /// <summary>
        /// The run-related flags from here on are copied to Preferences on save without affecting
        /// the refresh level.
        /// </summary>
        public bool SaveTaskOnRun
        {
            get { return m_SaveTaskOnRun; }
            set
            {
                if (m_SaveTaskOnRun != value)
                {
                    m_SaveTaskOnRun = value;
                    RaisePropertyChanged("SaveTaskOnRun");
                }
            }
        }

        /// <summary>
        /// The name is used as it stands in Preferences, and the value is copied in and out
        /// directly.
        /// </summary>
        public bool MinimizeTORREVANOnRun
        {
            get { return m_MinimizeTORREVANOnRun; }
            set
            {
                if (m_MinimizeTORREVANOnRun != value)
                {
                    m_MinimizeTORREVANOnRun = value;
                    RaisePropertyChanged("MinimizeTORREVANOnRun");
                }
            }
        }

        public bool ClearOutputOnRun
        {
            get { return m_ClearOutputOnRun; }
            set
            {
                if (m_ClearOutputOnRun != value)
                {
                    m_ClearOutputOnRun = value;
                    RaisePropertyChanged("ClearOutputOnRun");
                }
            }
        }

        public bool TrimOutputOnRun
        {
            get { return m_TrimOutputOnRun; }
            set
            {
                if (m_TrimOutputOnRun != value)
                {
                    m_TrimOutputOnRun = value;
                    RaisePropertyChanged("TrimOutputOnRun");
                }
            }
        }

        /// <summary>
        /// Saved alongside TrimOutputOnRun. Nothing here ties the two together or checks the
        /// number's range.
        /// </summary>
        public int TrimOutputLimit
        {
            get { return m_TrimOutputLimit; }
            set
            {
                if (m_TrimOutputLimit != value)
                {
                    m_TrimOutputLimit = value;
                    RaisePropertyChanged("TrimOutputLimit");
                }
            }
        }

        public bool RestoreTORREVANOnPause
        {
            get { return m_RestoreTORREVANOnPause; }
            set
            {
                if (m_RestoreTORREVANOnPause != value)
                {
                    m_RestoreTORREVANOnPause = value;
                    RaisePropertyChanged("RestoreTORREVANOnPause");
                }
            }
        }

        public bool VariableInsight
        {
            get { return m_VariableInsight; }
            set
            {
                if (m_VariableInsight != value)
                {
                    m_VariableInsight = value;
                    RaisePropertyChanged("VariableInsight");
                }
            }
        }

        /// <summary>
        /// If this differs from the stored value when saved, the ResetVariablesInitialValue event
        /// is raised once Preferences holds the new value.
        /// </summary>
        public bool ShowInitialVariableValue
        {
            get { return m_ShowInitialVariableValue; }
            set
            {
                if (m_ShowInitialVariableValue != value)
                {
                    m_ShowInitialVariableValue = value;
                    RaisePropertyChanged("ShowInitialVariableValue");
                }
            }
        }

        /// <summary>
        /// The true initializer is replaced during construction. Beyond that, the value is only
        /// copied in and out.
        /// </summary>
        private bool m_InspectEntireDataset = true;
        public bool InspectEntireDataset
        {
            get {return m_InspectEntireDataset;}
            set
            {
                if (m_InspectEntireDataset != value)
                {
                    m_InspectEntireDataset = value;
                    RaisePropertyChanged("InspectEntireDataset");
                }
            }
        }

        /// <summary>
        /// Replaced during construction by the stored choice. CustomSoundFilePath sits next to it
        /// and is edited separately.
        /// </summary>
        private SoundOnError m_PlaySoundOnError = SoundOnError.Default;

        public SoundOnError PlaySoundOnError
        {
            get { return m_PlaySoundOnError; }
            set
            {
                if (m_PlaySoundOnError != value)
                {
                    m_PlaySoundOnError = value;
                    RaisePropertyChanged("PlaySoundOnError");
                }
            }
        }

        public string CustomSoundFilePath
        {
            get { return m_CustomSoundFilePath; }
            set
            {
                if (m_CustomSoundFilePath != value)
                {
                    m_CustomSoundFilePath = value;
                    RaisePropertyChanged("CustomSoundFilePath");
                }
            }
        }

        #endregion

        #region Toolbar

        /// <summary>
        /// The Top_Left initializer gives way to the stored location as soon as the constructor
        /// runs.
        /// </summary>
        private DebuggerScreenLocation m_ToolbarScreenLocation = DebuggerScreenLocation.Top_Left;

        public DebuggerScreenLocation ToolbarScreenLocation
        {
            get { return m_ToolbarScreenLocation; }
            set
            {
                if (m_ToolbarScreenLocation != value)
                {
                    m_ToolbarScreenLocation = value;
                    RaisePropertyChanged("ToolbarScreenLocation");
                }
            }
        }

        public bool DebugToolbarOnTop
        {
            get { return m_DebugToolbarOnTop; }
            set
            {
                if (m_DebugToolbarOnTop != value)
                {
                    m_DebugToolbarOnTop = value;
                    RaisePropertyChanged("DebugToolbarOnTop");
                }
            }
        }

        /// <summary>
        /// Validate calls ToLower on this string and the other three key strings, so each must be
        /// non-null by the time SaveCommand runs.
        /// </summary>
        public string ToolbarRunKeys
        {
            get { return m_ToolbarRunKeys; }
            set
            {
                if (m_ToolbarRunKeys != value)
                {
                    m_ToolbarRunKeys = value;
                    RaisePropertyChanged("ToolbarRunKeys");
                }
            }
        }

        public string ToolbarPauseKeys
        {
            get { return m_ToolbarPauseKeys; }
            set
            {
                if (m_ToolbarPauseKeys != value)
                {
                    m_ToolbarPauseKeys = value;
                    RaisePropertyChanged("ToolbarPauseKeys");
                }
            }
        }

        public string ToolbarStopKeys
        {
            get { return m_ToolbarStopKeys; }
            set
            {
                if (m_ToolbarStopKeys != value)
                {
                    m_ToolbarStopKeys = value;
                    RaisePropertyChanged("ToolbarStopKeys");
                }
            }
        }

        public string ToolbarStepThroughKeys
        {
            get { return m_ToolbarStepThroughKeys; }
            set
            {
                if (m_ToolbarStepThroughKeys != value)
                {
                    m_ToolbarStepThroughKeys = value;
                    RaisePropertyChanged("ToolbarStepThroughKeys");
                }
            }
        }

        /// <summary>
        /// Setting the same value again raises nothing, so Validate sets false and then true to
        /// make sure a notification fires.
        /// </summary>
        public bool ToolbarRunKeysHasError
        {
            get { return m_ToolbarRunKeysHasError; }
            set
            {
                if (m_ToolbarRunKeysHasError != value)
                {
                    m_ToolbarRunKeysHasError = value;
                    RaisePropertyChanged("ToolbarRunKeysHasError");
                }
            }
        }

        public bool ToolbarPauseKeysHasError
        {
            get { return m_ToolbarPauseKeysHasError; }
            set
            {
                if (m_ToolbarPauseKeysHasError != value)
                {
                    m_ToolbarPauseKeysHasError = value;
                    RaisePropertyChanged("ToolbarPauseKeysHasError");
                }
            }
        }

        public bool ToolbarStopKeysHasError
        {
            get { return m_ToolbarStopKeysHasError; }
            set
            {
                if (m_ToolbarStopKeysHasError != value)
                {
                    m_ToolbarStopKeysHasError = value;
                    RaisePropertyChanged("ToolbarStopKeysHasError");
                }
            }
        }

        public bool ToolbarStepThroughKeysHasError
        {
            get { return m_ToolbarStepThroughKeysHasError; }
            set
            {
                if (m_ToolbarStepThroughKeysHasError != value)
                {
                    m_ToolbarStepThroughKeysHasError = value;
                    RaisePropertyChanged("ToolbarStepThroughKeysHasError");
                }
            }
        }

        #endregion

        #region Advanced

        /// <summary>
        /// The Advanced flags are loaded and saved one to one with Preferences and do not affect
        /// the refresh level.
        /// </summary>
        public bool EnableDragRepellancy
        {
            get { return m_EnableDragRepellancy; }
            set
            {
                if (m_EnableDragRepellancy != value)
                {
                    m_EnableDragRepellancy = value;
                    RaisePropertyChanged("EnableDragRepellancy");
                }
            }
        }

        public bool EnableVisualDragging
        {
            get { return m_EnableVisualDragging; }
            set
            {
                if (m_EnableVisualDragging != value)
                {
                    m_EnableVisualDragging = value;
                    RaisePropertyChanged("EnableVisualDragging");
                }
            }
        }

        public bool ShowStepTitleContainer
        {
            get { return m_ShowStepTitleContainer; }
            set
            {
                if (m_ShowStepTitleContainer != value)
                {
                    m_ShowStepTitleContainer = value;
                    RaisePropertyChanged("ShowStepTitleContainer");
                }
            }
        }

        public bool ShowInlineDescriptions
        {
            get { return m_ShowInlineDescriptions; }
            set
            {
                if (m_ShowInlineDescriptions != value)
                {
                    m_ShowInlineDescriptions = value;
                    RaisePropertyChanged("ShowInlineDescriptions");
                }
            }
        }

        #endregion

        #endregion

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Called by the constructor and by CancelCommand. The scheme list is refilled before
        /// SelectedColorScheme is assigned, so a bound selector already holds the name when it is
        /// chosen, and that assignment also loads the scheme's colors.
        /// </summary>
        public void LoadValuesFromPreferences()
        {
            // A reload starts from no pending refresh, so levels from an earlier save attempt are
            // not carried over.
            m_RefreshLevel = ListRefreshLevel.None;

            // Preset names come first, followed by the user scheme names. A user scheme with a
            // preset's name would appear twice in the list.
            m_ColorSchemeList.Clear();
            m_ColorSchemeList.AddRange(ColorSchemeConstruct.PresetColorSchemes);
            m_ColorSchemeList.AddRange(Preferences.ColorSchemes.Select(cs => cs.Name));

            // Goes through the property rather than the field so that ApplyColorScheme runs and
            // fills every color property.
            SelectedColorScheme = Preferences.SelectedColorScheme;
            

            // Because each setter compares first, a reload raises notifications only for values
            // that differ from what is shown now.
            StartupOpenTask = Preferences.StartupOpenTask;
            StepInsertionPoint = Preferences.StepInsertionPoint;
            VisualViewErrorDescription = Preferences.VisualViewErrorDescription;
            WrapStepText = Preferences.WrapStepText;
            AddVariableAtTop = Preferences.AddVariableAtTop;
            StepLevelAutoCompletion = Preferences.StepLevelAutoCompletion;
            EncloseProceedingStep = Preferences.EncloseProceedingStep;
            ShadeBlockSteps = Preferences.ShadeBlockSteps;

            TrimOutputOnRun = Preferences.TrimOutputOnRun;
            TrimOutputLimit = Preferences.TrimOutputLimit;

            AutoIndent = Preferences.AutoIndent;
            ShowBlockDelimiter = Preferences.ShowBlockDelimiter;
            LevelIndentations = Preferences.LevelIndentations;
            // The stored family name is turned back into a FontFamily. This notifies the derived
            // style and weight lists too.
            VisualFontFamily = new FontFamily(Preferences.VisualFontFamily);
            if (VisualFontFamily == null)
            {
                VisualFontFamily = SystemFonts.MessageFontFamily;
            }
            VisualFontSize = Preferences.VisualFontSize;
            VisualFontStyle = Preferences.VisualFontStyle;
            VisualFontWeight = Preferences.VisualFontWeight;

            // The AML family is rebuilt from its stored name in the same way, which also refreshes
            // AMLFontFamilyStyles and AMLFontFamilyWeights.
            AMLFontFamily = new FontFamily(Preferences.AMLFontFamily);
            AMLFontSize = Preferences.AMLFontSize;
            AMLFontStyle = Preferences.AMLFontStyle;
            AMLFontWeight = Preferences.AMLFontWeight;

            SaveTaskOnRun = Preferences.SaveTaskOnRun;
            MinimizeTORREVANOnRun = Preferences.MinimizeTORREVANOnRun;
            ClearOutputOnRun = Preferences.ClearOutputOnRun;
            RestoreTORREVANOnPause = Preferences.RestoreTORREVANOnPause;

            VariableInsight = Preferences.VariableInsight;
            ShowInitialVariableValue = Preferences.ShowInitialVariableValue;
            InspectEntireDataset = Preferences.InspectEntireDataset;
            PlaySoundOnError = Preferences.PlaySoundOnError;
            CustomSoundFilePath = Preferences.CustomSoundFilePath;

           
            ToolbarScreenLocation = Preferences.ToolbarScreenLocation;
            DebugToolbarOnTop = Preferences.DebugToolbarOnTop;
            ToolbarRunKeys = Preferences.ToolbarRunKeys;
            ToolbarPauseKeys = Preferences.ToolbarPauseKeys;
            ToolbarStopKeys = Preferences.ToolbarStopKeys;
            ToolbarStepThroughKeys = Preferences.ToolbarStepThroughKeys;

            EnableDragRepellancy = Preferences.EnableDragRepellancy;
            EnableVisualDragging = Preferences.EnableVisualDragging;
            ShowStepTitleContainer = Preferences.ShowStepTitleContainer;
            ShowInlineDescriptions = Preferences.ShowInlineDescriptions;
            DefaultTaskLocation = Preferences.DefaultTaskLocation;
            AutosaveEnabled = Preferences.AutosaveEnabled;
        }

        /// <summary>
        /// Writes the working copy back to Preferences. For the settings that affect list drawing,
        /// the stored value is compared before it is overwritten, because comparing afterwards
        /// would always find them equal and no refresh would be requested.
        /// </summary>
        private void SaveValuesToPreferences()
        {
            

            Preferences.StartupOpenTask = StartupOpenTask;
            Preferences.StepInsertionPoint = StepInsertionPoint;

            // A change here requests Descriptions. If Indents was requested earlier,
            // ConsolidateListRefreshLevel replaces it with Descriptions.
            if (Preferences.VisualViewErrorDescription != VisualViewErrorDescription)
                ConsolidateListRefreshLevel(ListRefreshLevel.Descriptions);
            Preferences.VisualViewErrorDescription = VisualViewErrorDescription;

            Preferences.WrapStepText = WrapStepText;
            Preferences.StepLevelAutoCompletion = StepLevelAutoCompletion;
            Preferences.EncloseProceedingStep = EncloseProceedingStep;
            Preferences.ShadeBlockSteps = ShadeBlockSteps;

            // All three indent-related checks request Indents, so one or more of them changing
            // gives the same single Indents level.
            if (Preferences.ShowBlockDelimiter != ShowBlockDelimiter)
                ConsolidateListRefreshLevel(ListRefreshLevel.Indents);
            Preferences.ShowBlockDelimiter = ShowBlockDelimiter;

            if (Preferences.AutoIndent != AutoIndent)
                ConsolidateListRefreshLevel(ListRefreshLevel.Indents);
            Preferences.AutoIndent = AutoIndent;

            if (Preferences.LevelIndentations != LevelIndentations)
                ConsolidateListRefreshLevel(ListRefreshLevel.Indents);
            Preferences.LevelIndentations = LevelIndentations;

            // The family is stored in its string form, which the next load passes to new
            // FontFamily(string).
            Preferences.VisualFontFamily = VisualFontFamily.ToString();
            Preferences.VisualFontSize = VisualFontSize;
            Preferences.VisualFontStyle = VisualFontStyle;
            Preferences.VisualFontWeight = VisualFontWeight;

            Preferences.AMLFontFamily = AMLFontFamily.ToString();
            Preferences.AMLFontSize = AMLFontSize;
            Preferences.AMLFontStyle = AMLFontStyle;
            Preferences.AMLFontWeight = AMLFontWeight;

            Preferences.SaveTaskOnRun = SaveTaskOnRun;
            Preferences.AddVariableAtTop = AddVariableAtTop;
            Preferences.MinimizeTORREVANOnRun = MinimizeTORREVANOnRun;
            Preferences.ClearOutputOnRun = ClearOutputOnRun;
            Preferences.TrimOutputOnRun = TrimOutputOnRun;
            Preferences.TrimOutputLimit = TrimOutputLimit;
            Preferences.RestoreTORREVANOnPause = RestoreTORREVANOnPause;

            Preferences.VariableInsight = VariableInsight;

            // The old value is captured first so the event is raised only after Preferences
            // already holds the new setting, meaning subscribers that read it see the updated
            // value.
            var initialVar = Preferences.ShowInitialVariableValue;
            Preferences.ShowInitialVariableValue = ShowInitialVariableValue;
            if (initialVar != ShowInitialVariableValue)
                RaiseResetVariablesInitialValue();

            Preferences.InspectEntireDataset = InspectEntireDataset;
            Preferences.PlaySoundOnError = PlaySoundOnError;
            Preferences.CustomSoundFilePath = CustomSoundFilePath;

            Preferences.ToolbarScreenLocation = ToolbarScreenLocation;
            Preferences.DebugToolbarOnTop = DebugToolbarOnTop;
            Preferences.ToolbarRunKeys = ToolbarRunKeys;
            Preferences.ToolbarPauseKeys = ToolbarPauseKeys;
            Preferences.ToolbarStopKeys = ToolbarStopKeys;
            Preferences.ToolbarStepThroughKeys = ToolbarStepThroughKeys;

            Preferences.EnableDragRepellancy = EnableDragRepellancy;
            Preferences.EnableVisualDragging = EnableVisualDragging;
            Preferences.ShowStepTitleContainer = ShowStepTitleContainer;
            Preferences.ShowInlineDescriptions = ShowInlineDescriptions;

            Preferences.DefaultTaskLocation = DefaultTaskLocation;
            Preferences.AutosaveEnabled = AutosaveEnabled;

            // Only user schemes held in Preferences.ColorSchemes are updated. When the selected
            // name is a preset with no user entry, the lookup yields null and this method writes
            // the edited colors nowhere.
            var currentColorScheme = Preferences.ColorSchemes.FirstOrDefault(cs => cs.Name == SelectedColorScheme);

            if (currentColorScheme != null)
            {
                currentColorScheme.BlockDelimiterColor = BlockDelimiterColor;

                currentColorScheme.StepBackgroundColor = StepBackgroundColor;
                currentColorScheme.StepRunningBackgroundColor = StepRunningBackgroundColor;
                currentColorScheme.SelectedStepBackgroundColor = SelectedStepBackgroundColor;
                currentColorScheme.FindBackgroundColor = FindBackgroundColor;
                currentColorScheme.StepErrorBackgroundColor = StepErrorBackgroundColor;
                currentColorScheme.StepBreakpointBackgroundColor = StepBreakpointBackgroundColor;
                currentColorScheme.StepIndexColumnBackgroundColor = StepIndexColumnBackgroundColor;
                currentColorScheme.InactiveSelectedBackgroundColor = InactiveSelectedBackgroundColor;
                currentColorScheme.AncestorSelectedBackgroundColor = AncestorSelectedBackgroundColor;
                currentColorScheme.BreakpointColumnBackgroundColor = BreakpointColumnBackgroundColor;
                currentColorScheme.BreakpointBackgroundColor = BreakpointBackgroundColor;
                currentColorScheme.DisabledStepBackgroundColor = DisabledStepBackgroundColor;
                currentColorScheme.RegionBackgroundColor = RegionBackgroundColor;
                currentColorScheme.CommentBackgroundColor = CommentBackgroundColor;
                currentColorScheme.BreakpointBackgroundColor = BreakpointBackgroundColor;
                currentColorScheme.DisabledStepBackgroundColor = DisabledStepBackgroundColor;
                currentColorScheme.RegionBackgroundColor = RegionBackgroundColor;
                currentColorScheme.CommentBackgroundColor = CommentBackgroundColor;

                currentColorScheme.StepIndexForegroundColor = StepIndexForegroundColor;
                currentColorScheme.StepForegroundColor = StepForegroundColor;

                // A changed expression color requests an All refresh, and the comparison has to
                // happen before the assignment below.
                if (currentColorScheme.StepExpressionForegroundColor != StepExpressionForegroundColor)
                    ConsolidateListRefreshLevel(ListRefreshLevel.All);
                currentColorScheme.StepExpressionForegroundColor = StepExpressionForegroundColor;

                currentColorScheme.SelectedStepForegroundColor = SelectedStepForegroundColor;
                currentColorScheme.StepRunningForegroundColor = StepRunningForegroundColor;
                currentColorScheme.StepErrorForegroundColor = StepErrorForegroundColor;
                currentColorScheme.CommentForegroundColor = CommentForegroundColor;
                currentColorScheme.LabelForegroundColor = LabelForegroundColor;
                currentColorScheme.RegionForegroundColor = RegionForegroundColor;
                currentColorScheme.BreakpointForegroundColor = BreakpointForegroundColor;
                currentColorScheme.FindForegroundColor = FindForegroundColor;
                currentColorScheme.DisabledStepForegroundColor = DisabledStepForegroundColor;
                currentColorScheme.StepRunningForegroundColor = StepRunningForegroundColor;
                currentColorScheme.StepErrorForegroundColor = StepErrorForegroundColor;
            }

            // Switching to another scheme also requests All. The comparison is made before
            // Preferences.ApplyColorScheme is called with the selected name.
            if (SelectedColorScheme != Preferences.SelectedColorScheme)
                ConsolidateListRefreshLevel(ListRefreshLevel.All);

            Preferences.ApplyColorScheme(SelectedColorScheme);
        }

        /// <summary>
        /// A user scheme is looked up first and a preset by name only if none matches, so a user
        /// scheme shadows a preset with the same name. All of the scheme's colors then pass through
        /// the property setters.
        /// </summary>
        private void ApplyColorScheme()
        {
            var colorScheme = Preferences.ColorSchemes.FirstOrDefault(cs => cs.Name == m_SelectedColorScheme);

            if (colorScheme == null)
                colorScheme = ColorSchemeConstruct.GetColorScheme(m_SelectedColorScheme);

            BlockDelimiterColor = colorScheme.BlockDelimiterColor;

            StepBackgroundColor = colorScheme.StepBackgroundColor;
            StepRunningBackgroundColor = colorScheme.StepRunningBackgroundColor;
            SelectedStepBackgroundColor = colorScheme.SelectedStepBackgroundColor;
            FindBackgroundColor = colorScheme.FindBackgroundColor;
            StepErrorBackgroundColor = colorScheme.StepErrorBackgroundColor;
            StepBreakpointBackgroundColor = colorScheme.StepBreakpointBackgroundColor;
            StepIndexColumnBackgroundColor = colorScheme.StepIndexColumnBackgroundColor;
            InactiveSelectedBackgroundColor = colorScheme.InactiveSelectedBackgroundColor;
            AncestorSelectedBackgroundColor = colorScheme.AncestorSelectedBackgroundColor;
            BreakpointColumnBackgroundColor = colorScheme.BreakpointColumnBackgroundColor;
            BreakpointBackgroundColor = colorScheme.BreakpointBackgroundColor;
            DisabledStepBackgroundColor = colorScheme.DisabledStepBackgroundColor;
            RegionBackgroundColor = colorScheme.RegionBackgroundColor;
            CommentBackgroundColor = colorScheme.CommentBackgroundColor;

            StepIndexForegroundColor = colorScheme.StepIndexForegroundColor;
            StepForegroundColor = colorScheme.StepForegroundColor;
            StepExpressionForegroundColor = colorScheme.StepExpressionForegroundColor;
            SelectedStepForegroundColor = colorScheme.SelectedStepForegroundColor;
            CommentForegroundColor = colorScheme.CommentForegroundColor;
            LabelForegroundColor = colorScheme.LabelForegroundColor;
            RegionForegroundColor = colorScheme.RegionForegroundColor;
            BreakpointForegroundColor = colorScheme.BreakpointForegroundColor;
            FindForegroundColor = colorScheme.FindForegroundColor;
            DisabledStepForegroundColor = colorScheme.DisabledStepForegroundColor;
            StepRunningForegroundColor = colorScheme.StepRunningForegroundColor;
            StepErrorForegroundColor = colorScheme.StepErrorForegroundColor;
        }

        /// <summary>
        /// Merges a newly requested refresh level into m_RefreshLevel. The level changes only when
        /// it is None or when the pair is Indents and Descriptions in either order. For example,
        /// None then Indents gives Indents, Indents then Descriptions gives Descriptions, and All
        /// then Indents stays All.
        /// </summary>
        private void ConsolidateListRefreshLevel(ListRefreshLevel refreshLevel)
        {
            if (m_RefreshLevel == ListRefreshLevel.None)
                m_RefreshLevel = refreshLevel;
            else if ((m_RefreshLevel == ListRefreshLevel.Indents && refreshLevel == ListRefreshLevel.Descriptions) ||
                     (m_RefreshLevel == ListRefreshLevel.Descriptions && refreshLevel == ListRefreshLevel.Indents) )
                m_RefreshLevel = refreshLevel;

        }
        #endregion

        #region Validation

        /// <summary>
        /// Returns false at the first pair of assigned toolbar hot keys that parse to matching
        /// keys, after flagging those keys and switching to the Toolbar page. With zero or one
        /// assigned key, nothing is compared and it returns true.
        /// </summary>
        private bool Validate()
        {
            var valueList = new List<string>();
           
            // Entries equal to "none" in any case are left out, so two unassigned actions never
            // conflict with each other.
            if (ToolbarRunKeys.ToLower() != "none")
                valueList.Add(ToolbarRunKeys);

            if (ToolbarPauseKeys.ToLower() != "none")
                valueList.Add(ToolbarPauseKeys);

            if (ToolbarStepThroughKeys.ToLower() != "none")
                valueList.Add(ToolbarStepThroughKeys);

            if (ToolbarStopKeys.ToLower() != "none")
                valueList.Add(ToolbarStopKeys);

            // Each unordered pair is checked once because j starts after i. Four assigned keys
            // give six comparisons, and an empty list makes the outer bound -1, so the loop never
            // runs.
            for (int i = 0; i < valueList.Count - 1; ++i)
            {
                for (int j = i + 1; j < valueList.Count; ++j)
                {
                    var first = HotKey.ParseHotKey(valueList[i].ToLower() == "none" ? string.Empty : valueList[i]);
                    var second = HotKey.ParseHotKey(valueList[j].ToLower() == "none" ? string.Empty : valueList[j]);

                    // Matching is decided by HotKey.IsMatching on the parsed keys, so two strings
                    // can conflict even if their text differs.
                    if (first.IsMatching(second))
                    {
                        SelectedOption = OptionCategory.Toolbar;
                        // Flags are chosen by comparing text with each property, not by position
                        // in the list. Any key string identical to either member of the matching
                        // pair gets flagged.
                        if (valueList[i] == ToolbarRunKeys || valueList[j] == ToolbarRunKeys)
                        {
                            // Setting false first forces a real change, so the true assignment
                            // raises a notification even when the flag was already set.
                            ToolbarRunKeysHasError = false;
                            ToolbarRunKeysHasError = true;
                        }

                        if (valueList[i] == ToolbarPauseKeys || valueList[j] == ToolbarPauseKeys)
                        {
                            ToolbarPauseKeysHasError = false;
                            ToolbarPauseKeysHasError = true;
                        }

                        if (valueList[i] == ToolbarStepThroughKeys || valueList[j] == ToolbarStepThroughKeys)
                        {
                            ToolbarStepThroughKeysHasError = false;
                            ToolbarStepThroughKeysHasError = true;
                        }

                        if (valueList[i] == ToolbarStopKeys || valueList[j] == ToolbarStopKeys)
                        {
                            ToolbarStopKeysHasError = false;
                            ToolbarStopKeysHasError = true;
                        }

                        // Checking stops at the first conflict. Any further conflicting pairs are
                        // only found on a later save attempt.
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        #region Commands

        /// <summary>
        /// This command has no can-execute predicate, so nothing disables it. Validation happens
        /// inside the handler instead.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (m_SaveCommand == null)
                    m_SaveCommand = new RelayCommand(param => SaveCommandExecuted(param));
                return m_SaveCommand;
            }
        }

        /// <summary>
        /// When validation fails nothing is written and ExitOptions is not raised. The refresh
        /// level is passed out before being reset, so the next save starts from None.
        /// </summary>
        private void SaveCommandExecuted(object parameter)
        {
            if (Validate())
            {
                SaveValuesToPreferences();
                RaiseExitOptions(m_RefreshLevel);
                m_RefreshLevel = ListRefreshLevel.None;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (m_CancelCommand == null)
                    m_CancelCommand = new RelayCommand(param => CancelCommandExecuted(param));
                return m_CancelCommand;
            }
        }

        /// <summary>
        /// Reloading from Preferences discards every unsaved edit and clears m_RefreshLevel before
        /// subscribers are told to leave with no refresh.
        /// </summary>
        private void CancelCommandExecuted(object parameter)
        {
            LoadValuesFromPreferences();
            RaiseExitOptions(ListRefreshLevel.None);
        }

        public ICommand ResetVisualFontSettingsCommand
        {
            get
            {
                if (m_ResetVisualFontSettingsCommand == null)
                    m_ResetVisualFontSettingsCommand = new RelayCommand(param => ResetVisualFontSettingsCommandExecuted(param));
                return m_ResetVisualFontSettingsCommand;
            }
        }

        /// <summary>
        /// Resets the visual font to the system message font, at normal style and regular weight.
        /// Like any other edit, it reaches Preferences only through SaveCommand.
        /// </summary>
        private void ResetVisualFontSettingsCommandExecuted(object parameter)
        {
            VisualFontFamily = SystemFonts.MessageFontFamily;
            VisualFontSize = SystemFonts.MessageFontSize;
            VisualFontStyle = FontStyles.Normal;
            VisualFontWeight = FontWeights.Regular;
        }

        public ICommand ResetAMLFontSettingsCommand
        {
            get
            {
                if (m_ResetAMLFontSettingsCommand == null)
                    m_ResetAMLFontSettingsCommand = new RelayCommand(param => ResetAMLFontSettingsCommandExecuted(param));
                return m_ResetAMLFontSettingsCommand;
            }
        }

        /// <summary>
        /// This is the AML counterpart: it resets to the system message font and applies only when
        /// saved.
        /// </summary>
        private void ResetAMLFontSettingsCommandExecuted(object parameter)
        {
            AMLFontFamily = SystemFonts.MessageFontFamily;
            AMLFontSize = SystemFonts.MessageFontSize;
            AMLFontStyle = FontStyles.Normal;
            AMLFontWeight = FontWeights.Regular;
        }

        public ICommand ChooseSoundFileCommand
        {
            get
            {
                if (m_ChooseSoundFileCommand == null)
                    m_ChooseSoundFileCommand = new RelayCommand(param => ChooseSoundFileCommandExecuted(param));
                return m_ChooseSoundFileCommand;
            }
        }

        /// <summary>
        /// A null URI means no file was chosen, and the current path is kept. AbsolutePath is
        /// percent-escaped and uses forward slashes, so UnescapeDataString turns "%20" back into a
        /// space before storing.
        /// </summary>
        private void ChooseSoundFileCommandExecuted(object parameter)
        {
            var fileNameUri = OpenFileDialogHelper.GetUri(R.SoundDialogTitle, ".wav", R.SoundDialogFormat, null);

            if (fileNameUri != null)
                CustomSoundFilePath = Uri.UnescapeDataString(fileNameUri.AbsolutePath);
        }

        public ICommand ChooseTaskFilePathCommand
        {
            get
            {
                if (m_ChooseTaskFilePathCommand == null)
                    m_ChooseTaskFilePathCommand = new RelayCommand(param => ChooseTaskFilePathCommandExecuted(param));
                return m_ChooseTaskFilePathCommand;
            }
        }

        /// <summary>
        /// The current location is passed to the dialog helper. LocalPath gives the path in local
        /// file system form, and a null result leaves the value unchanged.
        /// </summary>
        private void ChooseTaskFilePathCommandExecuted(object parameter)
        {
            var folderUri = OpenFolderDialogHelper.GetUri(DefaultTaskLocation);

            if (folderUri != null)
                DefaultTaskLocation = folderUri.LocalPath;
        }

        public ICommand SaveColorSchemeCommand
        {
            get
            {
                if (m_SaveColorSchemeCommand == null)
                    m_SaveColorSchemeCommand = new RelayCommand(param => SaveColorSchemeCommandExecuted(param));
                return m_SaveColorSchemeCommand;
            }
        }

        /// <summary>
        /// Duplicates the stored scheme behind the current name, user scheme first and then preset,
        /// under a name the user supplies. The copy comes from that stored scheme, and selecting
        /// the new name reloads the color properties from the copy.
        /// </summary>
        private void SaveColorSchemeCommandExecuted(object parameter)
        {
            var currentColorScheme = Preferences.ColorSchemes.FirstOrDefault(cs => cs.Name == m_SelectedColorScheme);
            if (currentColorScheme == null)
                currentColorScheme = ColorSchemeConstruct.GetColorScheme(m_SelectedColorScheme);

            // The existing names are passed to the helper. A null or empty result is treated as a
            // cancelled dialog and nothing is added.
            var newColorSchemeName = CustomDialogHelper.GetNewColorSchemeName(m_SelectedColorScheme, ColorSchemeList);

            if (!string.IsNullOrEmpty(newColorSchemeName))
            {
                var newColorScheme = currentColorScheme.Duplicate(newColorSchemeName);

                // The new scheme goes into Preferences straight away rather than at save time.
                // Because LoadValuesFromPreferences rebuilds the list from Preferences, a later
                // cancel keeps it.
                Preferences.ColorSchemes.Add(newColorScheme);
                Preferences.ApplyColorScheme(newColorSchemeName);
                
                // The name is added to the list before it is selected, so a bound selector already
                // holds the item it is asked to show.
                ColorSchemeList.Add(newColorSchemeName);
                SelectedColorScheme = newColorSchemeName;
            }
        }

        public ICommand DeleteColorSchemeCommand
        {
            get
            {
                if (m_DeleteColorSchemeCommand == null)
                    m_DeleteColorSchemeCommand = new RelayCommand(param => DeleteColorSchemeCommandExecuted(param),
                        param => DeleteColorSchemeCommandCanExecute(param));
                return m_DeleteColorSchemeCommand;
            }
        }

        /// <summary>
        /// After the user confirms, the selected user scheme is removed from Preferences and the
        /// selection moves to the Default scheme. The name is saved first because the
        /// SelectedColorScheme assignment overwrites m_SelectedColorScheme, and the list entry is
        /// removed only after the selection has moved away from it.
        /// </summary>
        private void DeleteColorSchemeCommandExecuted(object parameter)
        {
            if (MessageBoxHelper.ShowMessageBox(R.OptionsDeleteColorSchemeConfirmationMessage, R.OptionsDeleteColorSchemeConfirmationTitle, MessageBoxHelperButton.OKCancel, MessageBoxHelperImage.Question) == MessageBoxHelperResult.OK)
            {
                var deletedColorScheme = m_SelectedColorScheme;

                Preferences.ColorSchemes.Remove(Preferences.ColorSchemes.FirstOrDefault(cs => cs.Name == m_SelectedColorScheme));
                Preferences.ApplyColorScheme(ColorScheme.Default.ToString());

                SelectedColorScheme = ColorScheme.Default.ToString();
                ColorSchemeList.Remove(deletedColorScheme);
            }
        }

        /// <summary>
        /// Only names outside PresetColorSchemes can be deleted. Any exception during the check
        /// returns false, which disables the command rather than letting the error escape.
        /// </summary>
        private bool DeleteColorSchemeCommandCanExecute(object parameter)
        {
            try
            {
                return !ColorSchemeConstruct.PresetColorSchemes.Contains(m_SelectedColorScheme);
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
