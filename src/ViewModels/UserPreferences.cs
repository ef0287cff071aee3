using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Printing;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using AutoMate.TaskBuilder.Constructs;
using BelveNex.TaskBuilder.Constructs;
using AutoMate.Utilities.v11;
using AutoMate.Constructs.v11.Shared.Settings;

namespace AutoMate.TaskBuilder.ViewModels
{
	/// <summary>
	/// Manages all user-specific application settings, and provides methods to save and load user preferences.
	/// </summary>
	[DataContract]
	[XmlInclude(typeof(SnippetItem))]
	[XmlInclude(typeof(FavoriteItem))]
	[XmlInclude(typeof(ColorSchemeConstruct))]
	[XmlInclude(typeof(BasicScriptEditorSettings))]
	public class UserPreferences : INotifyPropertyChanged
	{
		#region Fields

		private string m_UserPreferencesPath;

		private Color m_StepForegroundColor;
		private Color m_StepExpressionForegroundColor;
		private Color m_SelectedStepForegroundColor;
		private Color m_DisabledStepForegroundColor;
		private Color m_LabelForegroundColor;
		private Color m_CommentForegroundColor;
		private Color m_RegionForegroundColor;
		private Color m_BreakpointForegroundColor;
		private Color m_StepRunningForegroundColor;
		private Color m_StepErrorForegroundColor;
		private Color m_StepBackgroundColor;
		private Color m_StepRunningBackgroundColor;
		private Color m_SelectedStepBackgroundColor;
		private Color m_StepIndexForegroundColor;
		private Color m_StepErrorBackgroundColor;
		private Color m_StepBreakpointBackgroundColor;
		private Color m_StepIndexColumnBackgroundColor;
		private Color m_InactiveSelectedBackgroundColor;
		private Color m_AncestorSelectedBackgroundColor;
		private Color m_BreakpointColumnBackgroundColor;
		private Color m_FindForegroundColor;
		private Color m_FindBackgroundColor;
		private Color m_BreakpointBackgroundColor;
		private Color m_DisabledStepBackgroundColor;
		private Color m_RegionBackgroundColor;
		private Color m_CommentBackgroundColor;
		private Color m_BlockDelimiterColor;

		private Brush m_StepForegroundBrush;
		private Brush m_StepExpressionForegroundBrush;
		private Brush m_SelectedStepForegroundBrush;
		private Brush m_DisabledStepForegroundBrush;
		private Brush m_LabelForegroundBrush;
		private Brush m_CommentForegroundBrush;
		private Brush m_RegionForegroundBrush;
		private Brush m_BreakpointForegroundBrush;
		private Brush m_StepRunningForegroundBrush;
		private Brush m_StepErrorForegroundBrush;
		private Brush m_StepBackgroundBrush;
		private Brush m_StepRunningBackgroundBrush;
		private Brush m_SelectedStepBackgroundBrush;
		private Brush m_StepErrorBackgroundBrush;
		private Brush m_StepBreakpointBackgroundBrush;
		private Brush m_StepIndexColumnBackgroundBrush;
		private Brush m_MouseOverBackgroundBrush;
		private Brush m_PressedBackgroundBrush;
		private Brush m_InactiveSelectedStepBackgroundBrush;
		private Brush m_AncestorSelectedStepBackgroundBrush;
		private Brush m_BreakpointBackgroundBrush;
		private Brush m_DisabledStepBackgroundBrush;
		private Brush m_RegionBackgroundBrush;
		private Brush m_CommentBackgroundBrush;
		private Brush m_BreakpointColumnBackgroundBrush;
		private Brush m_StepIndexForegroundBrush;
		private Brush m_FindForegroundBrush;
		private Brush m_FindBackgroundBrush;
		private Brush m_BlockDelimiterBrush;

		private bool m_ShowAML;
		private bool m_ShowStepTitleContainer;
		private bool m_EncloseProceedingStep;
		private bool m_MinimizeTORREVANOnRun;

		private bool m_InspectEntireDataset;

		protected string m_VisualFontFamily;

		protected double m_VisualFontSize;

		protected FontStyle m_VisualFontStyle;

		protected FontWeight m_VisualFontWeight;

		protected string m_AMLFontFamily;

		protected double m_AMLFontSize;

		protected FontStyle m_AMLFontStyle;

		protected FontWeight m_AMLFontWeight;

		private bool m_EnableVirtualization;

		private XmlElement m_RecentDocuments;

		private XmlElement m_WorkspaceLayout;

		private bool m_ShowRelevanceRanking;

		private bool m_ActionsSorted;
		private bool m_ActionsGrouped;
		private SoundPlayer m_SoundPlayer;

		private bool m_PrintEmptyFunctions;
		private bool m_FavoritesSorted;
		private bool m_SnippetsSorted;

		private int m_TaskKillTimeout = 5;
		private int m_TaskTimeoutMilliseconds = 5000;
		private string m_SelectedColorScheme = string.Empty;
		private bool m_ShowInlineDescriptions = true;
		private bool m_ShowStepIndices = true;
		private double m_DisabledOpacity = 0.65;
		private bool m_WrapStepText = true;
		private bool m_AddVariableAtTop = true;
		private bool m_StepLevelAutoCompletion = true;
		private bool m_ShadeBlockSteps = true;
		private int m_LevelIndentations = 7;
		private int m_IndentationWidthUnit = 35;
		private int m_SpaceIndentationUnit = 5;
		private bool m_AutoIndent = true;
		private bool m_ShowBlockDelimiter = true;
		private DebuggerScreenLocation m_ToolbarScreenLocation = DebuggerScreenLocation.Bottom_Right;
		private bool m_DebugToolbarOnTop = true;
		private string m_ToolbarRunKeys = "Ctrl + Alt + F5";
		private string m_ToolbarPauseKeys = "Ctrl + Alt + F6";
		private string m_ToolbarStopKeys = "Ctrl + Alt + F2";
		private string m_ToolbarStepThroughKeys = "Ctrl + Alt + F9";
		private bool m_SaveTaskOnRun = false;
		private bool m_ClearOutputOnRun = true;
		private bool m_TrimOutputOnRun = false;
		private int m_TrimOutputLimit = 1000;
		private bool m_RestoreTORREVANOnPause = true;
		private bool m_VariableInsight = true;
		private bool m_ShowInitialVariableValue = true;
		private SoundOnError m_PlaySoundOnError = SoundOnError.Default;
		private string m_CustomSoundFilePath = "Error.wav";
		private Type fwType = typeof(FontWeights);
		private Type fsType = typeof(FontStyles);
		protected VariablesSortOrder m_VariablesSortBy = VariablesSortOrder.Declaration;
		private bool m_OutputIsAutoScroll = true;
		private bool m_EnableDragRepellancy = true;
		private bool m_EnableVisualDragging = true;
		private bool m_DisplaySubTaskPopups = false;
		private UpdateSpeedSetting m_ExecutionSpeed = new UpdateSpeedSetting();
		private StartupTask m_StartupOpenTask = StartupTask.New;
		private StepInsertion m_StepInsertionPoint = StepInsertion.End;
		private IncludeErrorDescriptions m_VisualViewErrorDescription = IncludeErrorDescriptions.WhenDifferent;
		private string m_DefaultTaskLocation = string.Empty;
		private bool m_AutosaveEnabled = false;
		private bool m_ShowStatusBar = true;
		private List<string> m_LastSessionTasks = new List<string>();
		private int m_Magnification = 100;
		private double m_TaskBuilderWidth = double.NaN;
		private double m_TaskBuilderHeight = double.NaN;
		private double m_TaskBuilderLeft = double.NaN;
		private double m_TaskBuilderTop = double.NaN;
		private WindowState m_TaskBuilderWindowState = WindowState.Normal;
		protected VariablesSortOrder m_TaskVariablesSort = VariablesSortOrder.Declaration;
		private bool m_PrintTaskName = true;
		private bool m_PrintFunctionName = true;
		private bool m_PrintPageNumbers = true;
		private PageOrientation m_PrintOrientation = PageOrientation.Portrait;
		private double m_PrintTopMargin = 1d;
		private double m_PrintBottomMargin = 1d;
		private double m_PrintLeftMargin = 1d;
		private double m_PrintRightMargin = 1d;
		private PrintPaperSize m_PrintPaperSize = PrintPaperSize.Letter;
		private double m_PrintCustomPaperSizeHeight = 11d;
		private double m_PrintCustomPaperSizeWidth = 8.5;
		private readonly Dictionary<MyActionType, List<MyActionItem>> m_MyActionItems = new Dictionary<MyActionType, List<MyActionItem>>();

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Default constructor, creates the dictionary actions for favorites, snippets, recents, and frequents.
		/// </summary>
		public UserPreferences()
		{
			// One entry is made for every MyActionType value, so the Favorites, Snippets, Recents
			// and Frequents indexers never hit a missing key.
			foreach (MyActionType t in Enum.GetValues(typeof(MyActionType)))
			{
				m_MyActionItems.Add(t, new List<MyActionItem>());
			}
		}

		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// Gets or sets the amount of time in seconds when attempting to kill a running task.
		/// The number of milliseconds are calculated and assigned to <see cref="TaskKillTimeoutMilliseconds" />.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public int TaskKillTimeout
		{
			get { return m_TaskKillTimeout; }
			set
			{
				if (m_TaskKillTimeout != value)
				{
					m_TaskKillTimeout = value;
					// The millisecond copy is kept in step only when the value changes. The field
					// initialisers (5 and 5000) must agree for the untouched default. For example,
					// 5 → 5000 and 12 → 12000.
					m_TaskTimeoutMilliseconds = m_TaskKillTimeout * 1000;
				}
			}
		}

		/// <summary>
		/// Gets the task kill timeout in milliseconds.
		/// </summary>
		[XmlIgnore]
		public int TaskKillTimeoutMilliseconds
		{
			// This is derived from TaskKillTimeout and is not saved. It changes only through that
			// setter.
			get { return m_TaskTimeoutMilliseconds; }
		}

		/// <summary>
		/// Gets or sets the foreground color of a step.
		/// </summary>
		[XmlIgnore]
		public Color StepForegroundColor
		{
			get { return m_StepForegroundColor; }
			set
			{
				if (m_StepForegroundColor != value)
				{
					m_StepForegroundColor = value;
					// These first foreground setters notify only when the colour changed. The
					// background setters further down notify on every assignment.
					StepForegroundBrush = new SolidColorBrush(m_StepForegroundColor);

					// The brush setters raise no notification of their own, so each colour setter
					// announces the brush name that bindings use.
					RaisePropertyChanged("StepForegroundBrush");
				}
			}
		}

		/// <summary>
		/// Gets or sets the foreground color of inline expressions inside the step's visual text.
		/// </summary>
		[XmlIgnore]
		public Color StepExpressionForegroundColor
		{
			get { return m_StepExpressionForegroundColor; }
			set
			{
				if (m_StepExpressionForegroundColor != value)
				{
					m_StepExpressionForegroundColor = value;
					StepExpressionForegroundBrush = new SolidColorBrush(m_StepExpressionForegroundColor);

					RaisePropertyChanged("StepExpressionForegroundBrush");
				}
			}
		}

		/// <summary>
		/// Gets or sets the foreground color of a selected step.
		/// </summary>
		[XmlIgnore]
		public Color SelectedStepForegroundColor
		{
			get { return m_SelectedStepForegroundColor; }
			set
			{
				if (m_SelectedStepForegroundColor != value)
				{
					m_SelectedStepForegroundColor = value;
					SelectedStepForegroundBrush = new SolidColorBrush(m_SelectedStepForegroundColor);

					RaisePropertyChanged("SelectedStepForegroundBrush");
				}
			}
		}

		/// <summary>
		/// Gets or sets the foreground color of a disabled step.
		/// </summary>
		[XmlIgnore]
		public Color DisabledStepForegroundColor
		{
			get { return m_DisabledStepForegroundColor; }
			set
			{
				if (m_DisabledStepForegroundColor != value)
				{
					m_DisabledStepForegroundColor = value;
					DisabledStepForegroundBrush = new SolidColorBrush(m_DisabledStepForegroundColor);

					RaisePropertyChanged("DisabledStepForegroundBrush");
				}
			}
		}

		/// <summary>
		/// Gets or sets the foreground color of a label step.
		/// </summary>
		[XmlIgnore]
		public Color LabelForegroundColor
		{
			get { return m_LabelForegroundColor; }
			set
			{
				if (m_LabelForegroundColor != value)
				{
					m_LabelForegroundColor = value;
					LabelForegroundBrush = new SolidColorBrush(m_LabelForegroundColor);

					RaisePropertyChanged("LabelForegroundBrush");
				}
			}
		}

		/// <summary>
		/// Gets or sets the foreground color of a comment step.
		/// </summary>
		[XmlIgnore]
		public Color CommentForegroundColor
		{
			get { return m_CommentForegroundColor; }
			set
			{
				if (m_CommentForegroundColor != value)
				{
					m_CommentForegroundColor = value;
					CommentForegroundBrush = new SolidColorBrush(m_CommentForegroundColor);

					RaisePropertyChanged("CommentForegroundBrush");
				}
			}
		}

		/// <summary>
		/// Gets or sets the foreground color of a region step.
		/// </summary>
		[XmlIgnore]
		public Color RegionForegroundColor
		{
			get { return m_RegionForegroundColor; }
			set
			{
				if (m_RegionForegroundColor != value)
				{
					m_RegionForegroundColor = value;
					RegionForegroundBrush = new SolidColorBrush(m_RegionForegroundColor);

					RaisePropertyChanged("RegionForegroundBrush");
				}
			}
		}

		/// <summary>
		/// Gets or sets the foreground color of a breakpoint step.
		/// </summary>
		[XmlIgnore]
		public Color BreakpointForegroundColor
		{
			get { return m_BreakpointForegroundColor; }
			set
			{
				if (m_BreakpointForegroundColor != value)
				{
					m_BreakpointForegroundColor = value;
					BreakpointForegroundBrush = new SolidColorBrush(m_BreakpointForegroundColor);

					RaisePropertyChanged("BreakpointForegroundBrush");
				}
			}
		}

		/// <summary>
		/// Gets or sets the foreground color of a step that is currently being executed.
		/// </summary>
		[XmlIgnore]
		public Color StepRunningForegroundColor
		{
			get { return m_StepRunningForegroundColor; }
			set
			{
				if (m_StepRunningForegroundColor != value)
				{
					m_StepRunningForegroundColor = value;
					StepRunningForegroundBrush = new SolidColorBrush(m_StepRunningForegroundColor);

					RaisePropertyChanged("StepRunningForegroundBrush");
				}
			}
		}

		/// <summary>
		/// Gets or sets the foreground color of a step that is found to be in error while the task was being executed.
		/// </summary>
		[XmlIgnore]
		public Color StepErrorForegroundColor
		{
			get { return m_StepErrorForegroundColor; }
			set
			{
				if (m_StepErrorForegroundColor != value)
				{
					m_StepErrorForegroundColor = value;
					StepErrorForegroundBrush = new SolidColorBrush(m_StepErrorForegroundColor);

					RaisePropertyChanged("StepErrorForegroundBrush");
				}
			}
		}

		/// <summary>
		/// Gets or sets the background color of a step.
		/// </summary>
		[XmlIgnore]
		public Color StepBackgroundColor
		{
			get { return m_StepBackgroundColor; }
			set
			{
				if (m_StepBackgroundColor != value)
				{
					m_StepBackgroundColor = value;
					StepBackgroundBrush = new SolidColorBrush(m_StepBackgroundColor);
				}
				// Raised even when the colour is unchanged, so reapplying a scheme always
				// refreshes bindings to this brush.
				RaisePropertyChanged("StepBackgroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the background color of a step that is currently being executed.
		/// </summary>
		[XmlIgnore]
		public Color StepRunningBackgroundColor
		{
			get { return m_StepRunningBackgroundColor; }
			set
			{
				if (m_StepRunningBackgroundColor != value)
				{
					m_StepRunningBackgroundColor = value;
					// A new brush is created on each change, so bindings must be refreshed to pick
					// it up. The 0.75 opacity lets the underlying surface show through.
					StepRunningBackgroundBrush = new SolidColorBrush(m_StepRunningBackgroundColor) { Opacity = 0.75 };
				}
				RaisePropertyChanged("StepRunningBackgroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the background color of a selected step.
		/// </summary>
		[XmlIgnore]
		public Color SelectedStepBackgroundColor
		{
			get { return m_SelectedStepBackgroundColor; }
			set
			{
				if (m_SelectedStepBackgroundColor != value)
				{
					m_SelectedStepBackgroundColor = value;
					// A single selection colour feeds three brushes at different opacities: 0.75
					// for selected, 0.15 for hover and 0.3 for pressed.
					SelectedStepBackgroundBrush = new SolidColorBrush(m_SelectedStepBackgroundColor) { Opacity = 0.75 };
					MouseOverBackgroundBrush = new SolidColorBrush(m_SelectedStepBackgroundColor) { Opacity = 0.15 };
					PressedBackgroundBrush = new SolidColorBrush(m_SelectedStepBackgroundColor) { Opacity = 0.3 };
				}
				RaisePropertyChanged("SelectedStepBackgroundBrush");
				RaisePropertyChanged("MouseOverBackgroundBrush");
				RaisePropertyChanged("PressedBackgroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the foreground color of the step index column's contents.
		/// </summary>
		[XmlIgnore]
		public Color StepIndexForegroundColor
		{
			get { return m_StepIndexForegroundColor; }
			set
			{
				if (m_StepIndexForegroundColor != value)
				{
					m_StepIndexForegroundColor = value;
					StepIndexForegroundBrush = new SolidColorBrush(m_StepIndexForegroundColor);
				}
				RaisePropertyChanged("StepIndexForegroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the background color of a step that is found to be in error while the task was being executed.
		/// </summary>
		[XmlIgnore]
		public Color StepErrorBackgroundColor
		{
			get { return m_StepErrorBackgroundColor; }
			set
			{
				if (m_StepErrorBackgroundColor != value)
				{
					m_StepErrorBackgroundColor = value;
					StepErrorBackgroundBrush = new SolidColorBrush(m_StepErrorBackgroundColor) { Opacity = 0.75 };
				}
				RaisePropertyChanged("StepErrorBackgroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the background color of a breakpoint step.
		/// </summary>
		[XmlIgnore]
		public Color StepBreakpointBackgroundColor
		{
			get { return m_StepBreakpointBackgroundColor; }
			set
			{
				if (m_StepBreakpointBackgroundColor != value)
				{
					m_StepBreakpointBackgroundColor = value;
					StepBreakpointBackgroundBrush = new SolidColorBrush(m_StepBreakpointBackgroundColor);
				}
				RaisePropertyChanged("StepBreakpointBackgroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the background color of the step index column.
		/// </summary>
		[XmlIgnore]
		public Color StepIndexColumnBackgroundColor
		{
			get { return m_StepIndexColumnBackgroundColor; }
			set
			{
				if (m_StepIndexColumnBackgroundColor != value)
				{
					m_StepIndexColumnBackgroundColor = value;
					StepIndexColumnBackgroundBrush = new SolidColorBrush(m_StepIndexColumnBackgroundColor);
				}
				RaisePropertyChanged("StepIndexColumnBackgroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the background color of an inactive selected step.
		/// </summary>
		[XmlIgnore]
		public Color InactiveSelectedBackgroundColor
		{
			get { return m_InactiveSelectedBackgroundColor; }
			set
			{
				if (m_InactiveSelectedBackgroundColor != value)
				{
					m_InactiveSelectedBackgroundColor = value;
					InactiveSelectedStepBackgroundBrush = new SolidColorBrush(m_InactiveSelectedBackgroundColor);
				}
				RaisePropertyChanged("InactiveSelectedStepBackgroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the background color of an ancestor of an actively selected step.
		/// </summary>
		[XmlIgnore]
		public Color AncestorSelectedBackgroundColor
		{
			get { return m_AncestorSelectedBackgroundColor; }
			set
			{
				if (m_AncestorSelectedBackgroundColor != value)
				{
					m_AncestorSelectedBackgroundColor = value;
					AncestorSelectedStepBackgroundBrush = new SolidColorBrush(m_AncestorSelectedBackgroundColor);
				}
				RaisePropertyChanged("AncestorSelectedStepBackgroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the background color of a breakpoint lane.
		/// </summary>
		[XmlIgnore]
		public Color BreakpointColumnBackgroundColor
		{
			get { return m_BreakpointColumnBackgroundColor; }
			set
			{
				if (m_BreakpointColumnBackgroundColor != value)
				{
					m_BreakpointColumnBackgroundColor = value;
					BreakpointColumnBackgroundBrush = new SolidColorBrush(m_BreakpointColumnBackgroundColor);
				}
				RaisePropertyChanged("BreakpointColumnBackgroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the foreground color of steps that are found during a <see cref="Workspace.FindSteps"/> search, and the workspace editing area's caret.
		/// </summary>
		[XmlIgnore]
		public Color FindForegroundColor
		{
			get { return m_FindForegroundColor; }
			set
			{
				if (m_FindForegroundColor != value)
				{
					m_FindForegroundColor = value;
					FindForegroundBrush = new SolidColorBrush(m_FindForegroundColor);
				}
				RaisePropertyChanged("FindForegroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the background color of steps that are found during a <see cref="Workspace.FindSteps"/> search.
		/// </summary>
		[XmlIgnore]
		public Color FindBackgroundColor
		{
			get { return m_FindBackgroundColor; }
			set
			{
				if (m_FindBackgroundColor != value)
				{
					m_FindBackgroundColor = value;
					FindBackgroundBrush = new SolidColorBrush(m_FindBackgroundColor);
				}
				RaisePropertyChanged("FindBackgroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the background color of a breakpointed step when not selected or disabled.
		/// </summary>
		[XmlIgnore]
		public Color BreakpointBackgroundColor
		{
			get { return m_BreakpointBackgroundColor; }
			set
			{
				if (m_BreakpointBackgroundColor != value)
				{
					m_BreakpointBackgroundColor = value;
					BreakpointBackgroundBrush = new SolidColorBrush(m_BreakpointBackgroundColor);
				}
				RaisePropertyChanged("BreakpointBackgroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the background color of a disabled step.
		/// </summary>
		[XmlIgnore]
		public Color DisabledStepBackgroundColor
		{
			get { return m_DisabledStepBackgroundColor; }
			set
			{
				if (m_DisabledStepBackgroundColor != value)
				{
					m_DisabledStepBackgroundColor = value;
					DisabledStepBackgroundBrush = new SolidColorBrush(m_DisabledStepBackgroundColor);
				}
				RaisePropertyChanged("DisabledStepBackgroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the background color of a region step.
		/// </summary>
		[XmlIgnore]
		public Color RegionBackgroundColor
		{
			get { return m_RegionBackgroundColor; }
			set
			{
				if (m_RegionBackgroundColor != value)
				{
					m_RegionBackgroundColor = value;
					RegionBackgroundBrush = new SolidColorBrush(m_RegionBackgroundColor);
				}
				RaisePropertyChanged("RegionBackgroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the background color of a comment step.
		/// </summary>
		[XmlIgnore]
		public Color CommentBackgroundColor
		{
			get { return m_CommentBackgroundColor; }
			set
			{
				if (m_CommentBackgroundColor != value)
				{
					m_CommentBackgroundColor = value;
					CommentBackgroundBrush = new SolidColorBrush(m_CommentBackgroundColor);
				}
				RaisePropertyChanged("CommentBackgroundBrush");
			}
		}

		/// <summary>
		/// Gets or sets the background color of block steps.
		/// </summary>
		[XmlIgnore]
		public Color BlockDelimiterColor
		{
			get { return m_BlockDelimiterColor; }
			set
			{
				if (m_BlockDelimiterColor != value)
				{
					m_BlockDelimiterColor = value;
					BlockDelimiterBrush = new SolidColorBrush(m_BlockDelimiterColor);
				}
				RaisePropertyChanged("BlockDelimiterBrush");
			}
		}

		/// <summary>
		/// Gets the configured color schemes.
		/// </summary>
		[DataMember]
		public List<ColorSchemeConstruct> ColorSchemes { get; set; } = new List<ColorSchemeConstruct>();

		/// <summary>
		/// Gets or sets the name of the selected color scheme.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public string SelectedColorScheme
		{
			get { return m_SelectedColorScheme; }
			set
			{
				if (m_SelectedColorScheme != value)
				{
					m_SelectedColorScheme = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the foreground color of a step.
		/// </summary>
		[XmlIgnore]
		public Brush StepForegroundBrush
		{
			get { return m_StepForegroundBrush; }
			set
			{
				if (m_StepForegroundBrush != value)
				{
					m_StepForegroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the foreground color of inline expressions inside the step's visual text.
		/// </summary>
		[XmlIgnore]
		public Brush StepExpressionForegroundBrush
		{
			get { return m_StepExpressionForegroundBrush; }
			set
			{
				if (m_StepExpressionForegroundBrush != value)
				{
					m_StepExpressionForegroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the foreground color of a selected step.
		/// </summary>
		[XmlIgnore]
		public Brush SelectedStepForegroundBrush
		{
			get { return m_SelectedStepForegroundBrush; }
			set
			{
				if (m_SelectedStepForegroundBrush != value)
				{
					m_SelectedStepForegroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the foreground color of a disabled step.
		/// </summary>
		[XmlIgnore]
		public Brush DisabledStepForegroundBrush
		{
			get { return m_DisabledStepForegroundBrush; }
			set
			{
				if (m_DisabledStepForegroundBrush != value)
				{
					m_DisabledStepForegroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the foreground color of a label step.
		/// </summary>
		[XmlIgnore]
		public Brush LabelForegroundBrush
		{
			get { return m_LabelForegroundBrush; }
			set
			{
				if (m_LabelForegroundBrush != value)
				{
					m_LabelForegroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the foreground color of a comment step.
		/// </summary>
		[XmlIgnore]
		public Brush CommentForegroundBrush
		{
			get { return m_CommentForegroundBrush; }
			set
			{
				if (m_CommentForegroundBrush != value)
				{
					m_CommentForegroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the foreground color of a region step.
		/// </summary>
		[XmlIgnore]
		public Brush RegionForegroundBrush
		{
			get { return m_RegionForegroundBrush; }
			set
			{
				if (m_RegionForegroundBrush != value)
				{
					m_RegionForegroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the foreground color of a breakpoint step.
		/// </summary>
		[XmlIgnore]
		public Brush BreakpointForegroundBrush
		{
			get { return m_BreakpointForegroundBrush; }
			set
			{
				if (m_BreakpointForegroundBrush != value)
				{
					m_BreakpointForegroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the foreground color of a step that is currently being executed.
		/// </summary>
		[XmlIgnore]
		public Brush StepRunningForegroundBrush
		{
			get { return m_StepRunningForegroundBrush; }
			set
			{
				if (m_StepRunningForegroundBrush != value)
				{
					m_StepRunningForegroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the foreground color of a step that is found to be in error while the task was being executed.
		/// </summary>
		[XmlIgnore]
		public Brush StepErrorForegroundBrush
		{
			get { return m_StepErrorForegroundBrush; }
			set
			{
				if (m_StepErrorForegroundBrush != value)
				{
					m_StepErrorForegroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of a step.
		/// </summary>
		[XmlIgnore]
		public Brush StepBackgroundBrush
		{
			get { return m_StepBackgroundBrush; }
			set
			{
				if (m_StepBackgroundBrush != value)
				{
					m_StepBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of a step that is currently being executed.
		/// </summary>
		[XmlIgnore]
		public Brush StepRunningBackgroundBrush
		{
			get { return m_StepRunningBackgroundBrush; }
			set
			{
				if (m_StepRunningBackgroundBrush != value)
				{
					m_StepRunningBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of a selected step.
		/// </summary>
		[XmlIgnore]
		public Brush SelectedStepBackgroundBrush
		{
			get { return m_SelectedStepBackgroundBrush; }
			set
			{
				if (m_SelectedStepBackgroundBrush != value)
				{
					m_SelectedStepBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of a step that is found to be in error while the task was being executed.
		/// </summary>
		[XmlIgnore]
		public Brush StepErrorBackgroundBrush
		{
			get { return m_StepErrorBackgroundBrush; }
			set
			{
				if (m_StepErrorBackgroundBrush != value)
				{
					m_StepErrorBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of a breakpoint step.
		/// </summary>
		[XmlIgnore]
		public Brush StepBreakpointBackgroundBrush
		{
			get { return m_StepBreakpointBackgroundBrush; }
			set
			{
				if (m_StepBreakpointBackgroundBrush != value)
				{
					m_StepBreakpointBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of the step index column.
		/// </summary>
		[XmlIgnore]
		public Brush StepIndexColumnBackgroundBrush
		{
			get { return m_StepIndexColumnBackgroundBrush; }
			set
			{
				if (m_StepIndexColumnBackgroundBrush != value)
				{
					m_StepIndexColumnBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the overlay surface color of <see cref="Step"/> controls when hovered over with the mouse.
		/// </summary>
		[XmlIgnore]
		public Brush MouseOverBackgroundBrush
		{
			get { return m_MouseOverBackgroundBrush; }
			set
			{
				if (m_MouseOverBackgroundBrush != value)
				{
					m_MouseOverBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the overlay surface color of <see cref="Step"/> controls when the left mouse button is down over the it.
		/// </summary>
		[XmlIgnore]
		public Brush PressedBackgroundBrush
		{
			get { return m_PressedBackgroundBrush; }
			set
			{
				if (m_PressedBackgroundBrush != value)
				{
					m_PressedBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of an inactive selected step.
		/// </summary>
		[XmlIgnore]
		public Brush InactiveSelectedStepBackgroundBrush
		{
			get { return m_InactiveSelectedStepBackgroundBrush; }
			set
			{
				if (m_InactiveSelectedStepBackgroundBrush != value)
				{
					m_InactiveSelectedStepBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of an ancestor of an actively selected step.
		/// </summary>
		[XmlIgnore]
		public Brush AncestorSelectedStepBackgroundBrush
		{
			get { return m_AncestorSelectedStepBackgroundBrush; }
			set
			{
				if (m_AncestorSelectedStepBackgroundBrush != value)
				{
					m_AncestorSelectedStepBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of a breakpoint step when it is unselected or not disabled.
		/// </summary>
		[XmlIgnore]
		public Brush BreakpointBackgroundBrush
		{
			get { return m_BreakpointBackgroundBrush; }
			set
			{
				if (m_BreakpointBackgroundBrush != value)
				{
					m_BreakpointBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of a disabled step.
		/// </summary>
		[XmlIgnore]
		public Brush DisabledStepBackgroundBrush
		{
			get { return m_DisabledStepBackgroundBrush; }
			set
			{
				if (m_DisabledStepBackgroundBrush != value)
				{
					m_DisabledStepBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of a region step.
		/// </summary>
		[XmlIgnore]
		public Brush RegionBackgroundBrush
		{
			get { return m_RegionBackgroundBrush; }
			set
			{
				if (m_RegionBackgroundBrush != value)
				{
					m_RegionBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of a comment step.
		/// </summary>
		[XmlIgnore]
		public Brush CommentBackgroundBrush
		{
			get { return m_CommentBackgroundBrush; }
			set
			{
				if (m_CommentBackgroundBrush != value)
				{
					m_CommentBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of a breakpoint lane.
		/// </summary>
		[XmlIgnore]
		public Brush BreakpointColumnBackgroundBrush
		{
			get { return m_BreakpointColumnBackgroundBrush; }
			set
			{
				if (m_BreakpointColumnBackgroundBrush != value)
				{
					m_BreakpointColumnBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the foreground color of the step index column.
		/// </summary>
		[XmlIgnore]
		public Brush StepIndexForegroundBrush
		{
			get { return m_StepIndexForegroundBrush; }
			set
			{
				if (m_StepIndexForegroundBrush != value)
				{
					m_StepIndexForegroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the foreground color of steps that are found during a <see cref="Workspace.FindSteps"/> search,
		/// and the workspace editing area's caret.
		/// </summary>
		[XmlIgnore]
		public Brush FindForegroundBrush
		{
			get { return m_FindForegroundBrush; }
			set
			{
				if (m_FindForegroundBrush != value)
				{
					m_FindForegroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of steps that are found during a <see cref="Workspace.FindSteps"/> search.
		/// </summary>
		[XmlIgnore]
		public Brush FindBackgroundBrush
		{
			get { return m_FindBackgroundBrush; }
			set
			{
				if (m_FindBackgroundBrush != value)
				{
					m_FindBackgroundBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="Brush"/> used as the background color of block steps.
		/// </summary>
		[XmlIgnore]
		public Brush BlockDelimiterBrush
		{
			get { return m_BlockDelimiterBrush; }
			set
			{
				if (m_BlockDelimiterBrush != value)
				{
					m_BlockDelimiterBrush = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a Boolean value which determines if steps show the their AML code counterpart.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public bool ShowAML
		{
			get { return m_ShowAML; }
			set
			{
				if (m_ShowAML != value)
				{
					m_ShowAML = value;
					// Listeners are told about the view switch before the property notifications.
					// The index column width is raised as well because it switches between the AML
					// and visual sizes.
					RaiseVisualViewToggled();
					RaisePropertyChanged("ShowAML");
					RaisePropertyChanged("IndexColumnWidth");
				}
			}
		}

		/// <summary>
		/// Gets or sets a Boolean value which determines if steps show their explicit in-line descriptions.
		/// </summary>
		[DataMember]
		[XmlAttribute]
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

		/// <summary>
		/// Gets or sets a Boolean value which determines if steps show their explicit title container above their in-line descriptions.
		/// </summary>
		[DataMember]
		[XmlAttribute]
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

		/// <summary>
		/// Gets the width of the step index column.
		/// </summary>
		[XmlIgnore]
		public double IndexColumnWidth
		{
			get
			{
				if (ShowAML)
				{
					// The column is never narrower than 36. At a magnified size of 12 the width is
					// max(36, 16.8) = 36; at 30 it is max(36, 42) = 42.
					return Math.Max(36, WorkspaceAMLFontSize * 1.4);
				}
				return Math.Max(36, WorkspaceVisualFontSize * 1.4);
			}
		}

		/// <summary>
		/// Gets or sets a Boolean value which determines if step indices are displayed in the step index column region of step container controls.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public bool ShowStepIndices
		{
			get { return m_ShowStepIndices; }
			set
			{
				if (m_ShowStepIndices != value)
				{
					m_ShowStepIndices = value;
					RaisePropertyChanged("ShowStepIndices");
				}
			}
		}

		/// <summary>
		/// Gets or sets the opacity level for disabled steps.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public double DisabledOpacity
		{
			get { return m_DisabledOpacity; }
			set
			{
				if (m_DisabledOpacity != value)
				{
					m_DisabledOpacity = value;
					RaisePropertyChanged("DisabledOpacity");
				}
			}
		}

		/// <summary>
		/// Gets or sets a Boolean value which determines if step action's display labels are to be line-wrapped.
		/// </summary>
		[DataMember]
		[XmlAttribute]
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

		/// <summary>
		/// Gets or sets a Boolean value which determines if the newly created <see cref="Variable"/> step will be always created at the top of the workspace.
		/// </summary>
		[XmlIgnore]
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

		/// <summary>
		/// Gets or sets a Boolean value which determine if step action URIs are looked up and appended while the user is searching available actions.
		/// </summary>
		[DataMember]
		[XmlAttribute]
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

		/// <summary>
		/// Gets or sets a Boolean value which determine if step-blocks such as <see cref="Conditional"/> and <see cref="Loop"/> actions open with an embedded <see cref="Step"/>
		/// referred to as the proceeding step. If this value is set to true, exited steps (steps leaving a <see cref="Conditional"/> action for instance) will be partially disabled.
		/// </summary>
		[DataMember]
		[XmlAttribute]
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

		/// <summary>
		/// Gets or sets the shading applied to block steps.
		/// </summary>
		[DataMember]
		[XmlAttribute]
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
		/// Gets or sets the level indentations.
		/// </summary>
		/// <value>
		/// The level indentations.
		/// </value>
		[DataMember]
		[XmlAttribute]
		public int LevelIndentations
		{
			get { return m_LevelIndentations; }
			set
			{
				if (m_LevelIndentations != value)
				{
					m_LevelIndentations = value;
					// The width unit is derived: levels × spaces, so the default is 7 × 5 = 35.
					// Both setters and LoadDefaults recompute it so the three values never
					// disagree.
					m_IndentationWidthUnit = m_LevelIndentations * m_SpaceIndentationUnit;
					RaisePropertyChanged("LevelIndentations");
					RaisePropertyChanged("IndentationWidthUnit");
				}
			}
		}

		/// <summary>
		/// This is read-only and derived from LevelIndentations × SpaceIndentationUnit; it is not
		/// saved.
		/// </summary>
		[XmlIgnore]
		public int IndentationWidthUnit
		{
			get { return m_IndentationWidthUnit; }
		}

		[DataMember]
		[XmlAttribute]
		public int SpaceIndentationUnit
		{
			get { return m_SpaceIndentationUnit; }
			set
			{
				if (m_SpaceIndentationUnit != value)
				{
					m_SpaceIndentationUnit = value;
					m_IndentationWidthUnit = m_LevelIndentations * m_SpaceIndentationUnit;
					RaisePropertyChanged("SpaceIndentationUnit");
					RaisePropertyChanged("IndentationWidthUnit");
				}
			}
		}

		/// <summary>
		/// Gets or sets the autoindent.
		/// </summary>
		/// <value>
		/// The autoindent.
		/// </value>
		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
		public bool InspectEntireDataset
		{
			get { return m_InspectEntireDataset; }
			set
			{
				if (m_InspectEntireDataset != value)
				{
					m_InspectEntireDataset = value;
					RaisePropertyChanged("InspectEntireDataset");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public SoundOnError PlaySoundOnError
		{
			get
			{
				return m_PlaySoundOnError;
			}
			set
			{
				if (m_PlaySoundOnError != value)
				{
					m_PlaySoundOnError = value;
					RaisePropertyChanged("PlaySoundOnError");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public string CustomSoundFilePath
		{
			get { return m_CustomSoundFilePath; }
			set
			{
				if (m_CustomSoundFilePath != value)
				{
					m_CustomSoundFilePath = value;
					// A blank path leaves any previously loaded player in place. A path that
					// cannot be opened clears the player, so PlayErrorSound falls back to the
					// system sound.
					if (!string.IsNullOrWhiteSpace(m_CustomSoundFilePath))
					{
						try
						{
							// A relative path (the default Error.wav) is taken beside the program.
							m_SoundPlayer = new SoundPlayer(Path.Combine(InfoManager.GetExePath(), m_CustomSoundFilePath));
							// The file loads in the background, so setting the path from the UI
							// thread does not block on reading the sound file.
							m_SoundPlayer.LoadAsync();
						}
						catch
						{
							// Any failure creating the player is swallowed so that a bad path
							// cannot stop preferences from loading.
							m_SoundPlayer = null;
						}
					}
					RaisePropertyChanged("CustomSoundFilePath");
				}
			}
		}

		/// <summary>
		/// The font family of all step labels in the workspace when viewing in visual view.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public string VisualFontFamily
		{
			get
			{
				// An empty stored family falls back to the system message font. An empty attribute
				// in the file therefore still yields a usable family.
				if(string.IsNullOrEmpty(m_VisualFontFamily))
				{
					return SystemFonts.MessageFontFamily.ToString();
				}
				return m_VisualFontFamily;
			}
			set
			{
				if(m_VisualFontFamily != value)
				{
					m_VisualFontFamily = value;
					RaisePropertyChanged("VisualFontFamily");
				}
			}
		}

		/// <summary>
		/// The font size used for all step labels in workspace.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public double VisualFontSize
		{
			get
			{
				return m_VisualFontSize;
			}
			set
			{
				if(m_VisualFontSize != value)
				{
					m_VisualFontSize = value;
					RaisePropertyChanged("VisualFontSize");
					// Recomputes the magnified size after the base size changes; IndexColumnWidth
					// follows from that.
					SetVisualFontSize();
				}
			}
		}

		/// <summary>
		/// The font style in use for step labels.
		/// </summary>
		[XmlIgnore]
		public FontStyle VisualFontStyle
		{
			get
			{
				return m_VisualFontStyle;
			}
			set
			{
				if(m_VisualFontStyle != value)
				{
					m_VisualFontStyle = value;
					RaisePropertyChanged("VisualFontStyle");
				}
			}
		}

		/// <summary>
		/// The font weight in use for steps.
		/// </summary>
		[XmlIgnore]
		public FontWeight VisualFontWeight
		{
			get
			{
				return m_VisualFontWeight;
			}
			set
			{
				if(m_VisualFontWeight != value)
				{
					m_VisualFontWeight = value;
					RaisePropertyChanged("VisualFontWeight");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public string VisualFontStyleValue
		{
			get
			{
				return m_VisualFontStyle.ToString();
			}
			set
			{
				// The stored string is resolved as the name of a static property on FontStyles.
				// For example, "Italic" yields FontStyles.Italic.
				PropertyInfo fontStyleProperty = fsType.GetTypeInfo().GetProperty(value);
				try
				{
					// An unknown name gives a null PropertyInfo. The resulting exception is
					// swallowed and the previous style kept. No change notification is raised
					// here.
					m_VisualFontStyle = (FontStyle)fontStyleProperty.GetValue(fontStyleProperty);
				}
				catch
				{
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public string VisualFontWeightValue
		{
			get
			{
				return m_VisualFontWeight.ToString();
			}
			set
			{
				// The name is looked up as a static property of FontWeights; ToString on the
				// getter side produces a matching name such as "Bold".
				PropertyInfo fontWeightProperty = fwType.GetTypeInfo().GetProperty(value);
				try
				{
					m_VisualFontWeight = (FontWeight)fontWeightProperty.GetValue(fontWeightProperty);
				}
				catch
				{
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public string AMLFontFamily
		{
			get
			{
				// This uses the same fallback as VisualFontFamily: empty means the system message
				// font.
				if(string.IsNullOrEmpty(m_AMLFontFamily))
				{
					return SystemFonts.MessageFontFamily.ToString();
				}
				return m_AMLFontFamily;
			}
			set
			{
				if(m_AMLFontFamily != value)
				{
					m_AMLFontFamily = value;
					RaisePropertyChanged("AMLFontFamily");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public double AMLFontSize
		{
			get
			{
				return m_AMLFontSize;
			}
			set
			{
				if(m_AMLFontSize != value)
				{
					m_AMLFontSize = value;
					RaisePropertyChanged("AMLFontSize");
					// Recomputes the magnified AML size so the workspace and the index column pick
					// up the new base size.
					SetAMLFontSize();
				}
			}
		}

		[XmlIgnore]
		public FontStyle AMLFontStyle
		{
			get
			{
				return m_AMLFontStyle;
			}
			set
			{
				if(m_AMLFontStyle != value)
				{
					m_AMLFontStyle = value;
					RaisePropertyChanged("AMLFontStyle");
				}
			}
		}

		[XmlIgnore]
		public FontWeight AMLFontWeight
		{
			get
			{
				return m_AMLFontWeight;
			}
			set
			{
				if(m_AMLFontWeight != value)
				{
					m_AMLFontWeight = value;
					RaisePropertyChanged("AMLFontWeight");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public string AMLFontStyleValue
		{
			get
			{
				return m_AMLFontStyle.ToString();
			}
			set
			{
				// This works like VisualFontStyleValue: an unknown name leaves the AML style
				// unchanged, and no notification is raised.
				PropertyInfo fontStyleProperty = fsType.GetTypeInfo().GetProperty(value);
				try
				{
					m_AMLFontStyle = (FontStyle)fontStyleProperty.GetValue(fontStyleProperty);
				}
				catch
				{
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public string AMLFontWeightValue
		{
			get
			{
				return m_AMLFontWeight.ToString();
			}
			set
			{
				// This works like VisualFontWeightValue: a name with no matching FontWeights
				// property is ignored.
				PropertyInfo fontWeightProperty = fwType.GetTypeInfo().GetProperty(value);
				try
				{
					m_AMLFontWeight = (FontWeight)fontWeightProperty.GetValue(fontWeightProperty);
				}
				catch
				{
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public VariablesSortOrder VariablesSortBy
		{
			get
			{
				return m_VariablesSortBy;
			}
			set
			{
				if(m_VariablesSortBy != value)
				{
					m_VariablesSortBy = value;
					RaisePropertyChanged("VariablesSortBy");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public bool OutputIsAutoScroll
		{
			get
			{
				return m_OutputIsAutoScroll;
			}
			set
			{
				if(m_OutputIsAutoScroll != value)
				{
					m_OutputIsAutoScroll = value;
					RaisePropertyChanged("OutputIsAutoScroll");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public bool EnableVirtualization
		{
			get
			{
				return m_EnableVirtualization;
			}
			set
			{
				if(m_EnableVirtualization != value)
				{
					m_EnableVirtualization = value;
					RaisePropertyChanged("EnableVirtualization");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public bool EnableDragRepellancy
		{
			get
			{
				return m_EnableDragRepellancy;
			}
			set
			{
				if(m_EnableDragRepellancy != value)
				{
					m_EnableDragRepellancy = value;
					RaisePropertyChanged("EnableDragRepellancy");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public bool EnableVisualDragging
		{
			get
			{
				return m_EnableVisualDragging;
			}
			set
			{
				if(m_EnableVisualDragging != value)
				{
					m_EnableVisualDragging = value;
					RaisePropertyChanged("EnableVisualDragging");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public StartupTask StartupOpenTask
		{
			get
			{
				return m_StartupOpenTask;
			}
			set
			{
				if(m_StartupOpenTask != value)
				{
					m_StartupOpenTask = value;
					RaisePropertyChanged("StartupOpenTask");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public StepInsertion StepInsertionPoint
		{
			get
			{
				return m_StepInsertionPoint;
			}
			set
			{
				if(m_StepInsertionPoint != value)
				{
					m_StepInsertionPoint = value;
					RaisePropertyChanged("StepInsertionPoint");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public IncludeErrorDescriptions VisualViewErrorDescription
		{
			get
			{
				return m_VisualViewErrorDescription;
			}
			set
			{
				if (m_VisualViewErrorDescription != value)
				{
					m_VisualViewErrorDescription = value;
					RaisePropertyChanged("VisualViewErrorDescription");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		[XmlAttribute]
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

		[DataMember]
		public XmlElement RecentDocuments
		{
			get
			{
				return m_RecentDocuments;
			}
			set
			{
				if(m_RecentDocuments != value)
				{
					m_RecentDocuments = value;
					// This marks the object dirty without a PropertyChanged notification, so a
					// changed element is still saved but is not announced to bindings.
					IsDirty = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets the layout and configuration of the workspace docksite.
		/// This include open workspaces, their window positions, and their
		/// expanded states.
		/// </summary>
		[DataMember]
		public XmlElement WorkspaceLayout
		{
			get
			{
				return m_WorkspaceLayout;
			}
			set
			{
				if(m_WorkspaceLayout != value)
				{
					m_WorkspaceLayout = value;
					// Like RecentDocuments, a new layout element marks the object dirty without
					// notifying bindings.
					IsDirty = true;
				}
			}
		}

		/// <summary>
		/// Gets or sets a Boolean value which determines if the window status bar is visible.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public bool ShowStatusBar
		{
			get { return m_ShowStatusBar; }
			set
			{
				if (m_ShowStatusBar != value)
				{
					m_ShowStatusBar = value;
					RaisePropertyChanged("ShowStatusBar");
				}
			}
		}

		[DataMember]
		public List<string> LastSessionTasks
		{
			get { return m_LastSessionTasks; }
			set
			{
				// This replaces the list without a change check or notification, and does not
				// affect IsDirty.
				m_LastSessionTasks = value;
			}
		}

		/// <summary>
		/// Gets or sets a Boolean value which determines if the Action Search dialog is to show relevant ranking
		/// position of before the name of the action.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public bool ShowRelevanceRanking
		{
			get { return m_ShowRelevanceRanking; }
			set
			{
				if (m_ShowRelevanceRanking != value)
				{
					m_ShowRelevanceRanking = value;
					RaisePropertyChanged("ShowRelevanceRanking");
				}
			}
		}

		/// <summary>
		/// Gets or sets a Boolean value which determines if the <see cref="ActionTreeView"/> displays the action palette sorted alphabetically.
		/// </summary>
		[DataMember]
		[XmlAttribute]
		public bool ActionsSorted
		{
			get { return m_ActionsSorted; }
			set
			{
				if (m_ActionsSorted != value)
				{
					m_ActionsSorted = value;
					RaisePropertyChanged("ActionsSorted");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public bool ActionsGrouped
		{
			get { return m_ActionsGrouped; }
			set
			{
				if (m_ActionsGrouped != value)
				{
					m_ActionsGrouped = value;
					RaisePropertyChanged("ActionsGrouped");
				}
			}
		}

		/// <summary>
		/// Gets or sets the magnifications zoom level the workspace is to be increased to in percentage. This is an incremental multiplier on top of the workspace <see cref="Workspace.VisualFontSize"/> and <see cref="Workspace.AMLFontSize"/>
		/// which determine the magnitude in which the font size should be increased. This property is also used if a window width is less than the widths of a step. The zoom levels are configurable by the user.
		/// </summary>
		/// <value>
		/// The magnification.
		/// </value>
		[DataMember]
		[XmlAttribute]
		public int Magnification
		{
			get
			{
				return m_Magnification;
			}
			set
			{
				if(m_Magnification != value)
				{
					// The clamp runs after the inequality check. Setting 500 twice stores 400 both
					// times and raises the change both times.
					if(value > 400)
					{
						m_Magnification = 400;
					}
					else if(value < 25)
					{
						m_Magnification = 25;
					}
					else
					{
						m_Magnification = value;
					}
					RaisePropertyChanged("Magnification");
					// Both magnified sizes must be recomputed because each multiplies its base
					// font size by this value.
					SetAMLFontSize();
					SetVisualFontSize();
				}
			}
		}

		/// <summary>
		/// This has no default until LoadDefaults runs. After a load it holds whatever the file
		/// contained, possibly null.
		/// </summary>
		[DataMember]
		public BasicScriptEditorSettings BasicScriptEditorSettings { get; set; }

		[DataMember]
		[XmlAttribute]
		public double TaskBuilderWidth
		{
			get { return m_TaskBuilderWidth; }
			set
			{
				if (m_TaskBuilderWidth != value)
				{
					m_TaskBuilderWidth = value;
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public double TaskBuilderHeight
		{
			get { return m_TaskBuilderHeight; }
			set
			{
				if (m_TaskBuilderHeight != value)
				{
					m_TaskBuilderHeight = value;
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public double TaskBuilderLeft
		{
			get { return m_TaskBuilderLeft; }
			set
			{
				if (m_TaskBuilderLeft != value)
				{
					m_TaskBuilderLeft = value;
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public double TaskBuilderTop
		{
			get { return m_TaskBuilderTop; }
			set
			{
				if (m_TaskBuilderTop != value)
				{
					m_TaskBuilderTop = value;
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public WindowState TaskBuilderWindowState
		{
			get { return m_TaskBuilderWindowState; }
			set
			{
				// This is assigned without a change check or notification, so it does not mark the
				// object dirty by itself.
				m_TaskBuilderWindowState = value;
			}
		}

		[DataMember]
		[XmlAttribute]
		public VariablesSortOrder TaskVariablesSort
		{
			get
			{
				return m_TaskVariablesSort;
			}
			set
			{
				if(m_TaskVariablesSort != value)
				{
					m_TaskVariablesSort = value;
					RaisePropertyChanged("TaskVariablesSort");
				}
			}
		}

		#region Printing Options

		[DataMember]
		[XmlAttribute]
		public bool PrintTaskName
		{
			get { return m_PrintTaskName; }
			set
			{
				if (m_PrintTaskName != value)
				{
					m_PrintTaskName = value;
					RaisePropertyChanged("PrintTaskName");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public bool PrintFunctionName
		{
			get { return m_PrintFunctionName; }
			set
			{
				if (m_PrintFunctionName != value)
				{
					m_PrintFunctionName = value;
					RaisePropertyChanged("PrintFunctionName");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public bool PrintPageNumbers
		{
			get { return m_PrintPageNumbers; }
			set
			{
				if (m_PrintPageNumbers != value)
				{
					m_PrintPageNumbers = value;
					RaisePropertyChanged("PrintPageNumbers");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public bool PrintEmptyFunctions
		{
			get { return m_PrintEmptyFunctions; }
			set
			{
				if (m_PrintEmptyFunctions != value)
				{
					m_PrintEmptyFunctions = value;
					RaisePropertyChanged("PrintEmptyFunctions");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public PageOrientation PrintOrientation
		{
			get { return m_PrintOrientation; }
			set
			{
				if (m_PrintOrientation != value)
				{
					m_PrintOrientation = value;
					RaisePropertyChanged("PrintOrientation");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public double PrintTopMargin
		{
			get { return m_PrintTopMargin; }
			set
			{
				if (m_PrintTopMargin != value)
				{
					m_PrintTopMargin = value;
					RaisePropertyChanged("PrintTopMargin");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public double PrintBottomMargin
		{
			get { return m_PrintBottomMargin; }
			set
			{
				if (m_PrintBottomMargin != value)
				{
					m_PrintBottomMargin = value;
					RaisePropertyChanged("PrintBottomMargin");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public double PrintLeftMargin
		{
			get { return m_PrintLeftMargin; }
			set
			{
				if (m_PrintLeftMargin != value)
				{
					m_PrintLeftMargin = value;
					RaisePropertyChanged("PrintLeftMargin");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public double PrintRightMargin
		{
			get { return m_PrintRightMargin; }
			set
			{
				if (m_PrintRightMargin != value)
				{
					m_PrintRightMargin = value;
					RaisePropertyChanged("PrintRightMargin");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public PrintPaperSize PrintPaperSize
		{
			get { return m_PrintPaperSize; }
			set
			{
				if (m_PrintPaperSize != value)
				{
					m_PrintPaperSize = value;
					RaisePropertyChanged("PrintPaperSize");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public double PrintCustomPaperSizeHeight
		{
			get { return m_PrintCustomPaperSizeHeight; }
			set
			{
				if (m_PrintCustomPaperSizeHeight != value)
				{
					m_PrintCustomPaperSizeHeight = value;
					RaisePropertyChanged("PrintCustomPaperSizeHeight");
				}
			}
		}

		[DataMember]
		[XmlAttribute]
		public double PrintCustomPaperSizeWidth
		{
			get { return m_PrintCustomPaperSizeWidth; }
			set
			{
				if (m_PrintCustomPaperSizeWidth != value)
				{
					m_PrintCustomPaperSizeWidth = value;
					RaisePropertyChanged("PrintCustomPaperSizeWidth");
				}
			}
		}

		#endregion

		/// <summary>
		/// Gets or sets the dirty status of the preferences object.
		/// </summary>
		[XmlIgnore]
		public bool IsDirty { get; set; }

		#region Document Level Properties

		/// <summary>
		/// AMLFontSize multiplied by <see cref="Magnification"/>.
		/// </summary>
		[XmlIgnore]
		public double WorkspaceAMLFontSize { get; set; }

		/// <summary>
		/// VisualFontSize multiplied by <see cref="Magnification"/>.
		/// </summary>
		[XmlIgnore]
		public double WorkspaceVisualFontSize { get; set; }

		#endregion Document Level Properties

		#region Execution

		/// <summary>
		/// Gets or sets whether the debugger's simulator shows a popup for each sub-task it runs.
		/// Off by default. No options page changes it, so it is not written to the file.
		/// </summary>
		[XmlIgnore]
		public bool DisplaySubTaskPopups
		{
			get
			{
				return m_DisplaySubTaskPopups;
			}
			set
			{
				if (m_DisplaySubTaskPopups != value)
				{
					m_DisplaySubTaskPopups = value;
					RaisePropertyChanged("DisplaySubTaskPopups");
				}
			}
		}

		/// <summary>
		/// Gets or sets the speed setting the debugger runs steps at (its DelayInSeconds is the
		/// pause between steps). No options page changes it, so it is not written to the file.
		/// </summary>
		[XmlIgnore]
		public UpdateSpeedSetting ExecutionSpeed
		{
			get
			{
				return m_ExecutionSpeed;
			}
			set
			{
				if (!Equals(m_ExecutionSpeed, value))
				{
					m_ExecutionSpeed = value;
					RaisePropertyChanged("ExecutionSpeed");
				}
			}
		}

		#endregion Execution

		#region My Actions

		/// <summary>
		/// Gets or sets the favorite items when loading or saving as an AMCFX file.
		/// </summary>
		/// <value>
		/// The favorites.
		/// </value>
		[DataMember]
		public List<MyActionItem> Favorites
		{
			get
			{
				return MyActionItems[MyActionType.Favorites];
			}
			set
			{
				// This replaces the list stored in the dictionary instead of filling the existing
				// one. Any code holding the old list no longer sees the current favourites.
				MyActionItems[MyActionType.Favorites] = value;
			}
		}

		/// <summary>
		/// Gets or sets a Boolean value determining if <see cref="Favorites"/> are sorted alphabetically.
		/// </summary>
		/// <value>
		/// The favorites sorted.
		/// </value>
		[DataMember]
		[XmlAttribute]
		public bool FavoritesSorted
		{
			get { return m_FavoritesSorted; }
			set
			{
				if (m_FavoritesSorted != value)
				{
					m_FavoritesSorted = value;
					RaisePropertyChanged("FavoritesSorted");
				}
			}
		}

		/// <summary>
		/// Gets or sets the snippet items when loading or saving as an AMCFX file.
		/// </summary>
		/// <value>
		/// The snippets.
		/// </value>
		[DataMember]
		public List<MyActionItem> Snippets
		{
			get
			{
				return MyActionItems[MyActionType.Snippets];
			}
			set
			{
				// Like Favorites, deserializing replaces the dictionary entry with the loaded
				// list.
				MyActionItems[MyActionType.Snippets] = value;
			}
		}

		[DataMember]
		[XmlAttribute]
		public bool SnippetsSorted
		{
			get { return m_SnippetsSorted; }
			set
			{
				if (m_SnippetsSorted != value)
				{
					m_SnippetsSorted = value;
					RaisePropertyChanged("SnippetsSorted");
				}
			}
		}

		[DataMember]
		public List<MyActionItem> Recents
		{
			get
			{
				return MyActionItems[MyActionType.Recent];
			}
			set
			{
				MyActionItems[MyActionType.Recent] = value;
			}
		}

		[DataMember]
		public List<MyActionItem> Frequents
		{
			get
			{
				return MyActionItems[MyActionType.Frequent];
			}
			set
			{
				MyActionItems[MyActionType.Frequent] = value;
			}
		}

		/// <summary>
		/// Gets the My Actions dictionary.
		/// </summary>
		/// <value>
		/// My action items.
		/// </value>
		[XmlIgnore]
		public Dictionary<MyActionType, List<MyActionItem>> MyActionItems
		{
			get { return m_MyActionItems; }
		}

		#endregion My Actions

		#endregion Public Properties

		#region Public Methods

		internal void PlayErrorSound()
		{
			// The custom sound is used only when one was chosen and a player exists. A failure
			// while playing falls back to the system Hand sound.
			if (PlaySoundOnError == SoundOnError.Custom && m_SoundPlayer != null)
			{
				try
				{
					m_SoundPlayer.Play();
				}
				catch
				{
					SystemSounds.Hand.Play();
				}
			}
			else if (App.Instance.Preferences.PlaySoundOnError != SoundOnError.Never)
			{
				SystemSounds.Hand.Play();
			}
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Loads the default user preferences.
		/// </summary>
		private void LoadDefaults()
		{
			// Recomputed before any setter runs because the setters below only recompute it when a
			// value actually changes.
			m_IndentationWidthUnit = m_LevelIndentations * m_SpaceIndentationUnit;

			// The default task folder is created if absent before it is stored as
			// DefaultTaskLocation.
			if (!Directory.Exists(InfoManager.GetUsersDefaultTaskPath()))
			{
				Directory.CreateDirectory(InfoManager.GetUsersDefaultTaskPath());
			}
			DefaultTaskLocation = InfoManager.GetUsersDefaultTaskPath();

			AutosaveEnabled = false;

			ShowStepTitleContainer = false;
			ShowInlineDescriptions = true;
			ShowAML = false;
			ActionsGrouped = true;
			ShowStepIndices = false;
			ShowStatusBar = true;

			ShowRelevanceRanking = false;

			DisabledOpacity = 0.65;
			Magnification = 100;

			TaskKillTimeout = 5;
			// This later assignment decides the default; the earlier false is overwritten.
			ShowStepIndices = true;
			WrapStepText = true;
			AddVariableAtTop = true;
			AutoIndent = true;
			ShowBlockDelimiter = true;
			StepLevelAutoCompletion = true;
			EncloseProceedingStep = false;

			ShadeBlockSteps = true;
			LevelIndentations = 7;
			SpaceIndentationUnit = 5;

			VisualFontSize = SystemFonts.MessageFontSize;
			VisualFontStyleValue = FontStyles.Normal.ToString();
			VisualFontWeightValue = FontWeights.Regular.ToString();

			AMLFontSize = SystemFonts.MessageFontSize;
			AMLFontStyleValue = FontStyles.Normal.ToString();
			AMLFontWeightValue = FontWeights.Regular.ToString();

			SaveTaskOnRun = false;
			MinimizeTORREVANOnRun = false;
			ClearOutputOnRun = true;
			TrimOutputOnRun = false;
			TrimOutputLimit = 1000;
			RestoreTORREVANOnPause = true;
			VariableInsight = true;
			ShowInitialVariableValue = true;
			InspectEntireDataset = true;
			CustomSoundFilePath = "Error.wav";

			ToolbarScreenLocation = DebuggerScreenLocation.Bottom_Right;
			DebugToolbarOnTop = true;
			ToolbarRunKeys = "Ctrl + Alt + F5";
			ToolbarPauseKeys = "Ctrl + Alt + F6";
			ToolbarStopKeys = "Ctrl + Alt + F2";
			ToolbarStepThroughKeys = "Ctrl + Alt + F9";

			var amrunFav = new FavoriteItem
			{
				Name = String.Format("{0} ({1})", Resources.Plugins.SystemPlugin.R.ActivityLabelRun, Resources.Plugins.SystemPlugin.R.ActionTitleRun),
				AmlTagname = "amrun",
				AmlActivity = "run"
			};
			// The default favourites are appended to the existing list, so the list must be empty
			// beforehand to avoid duplicates.
			m_MyActionItems[MyActionType.Favorites].Add(amrunFav);

			var amvariableFav = new FavoriteItem
			{
				Name = String.Format("{0} ({1})", Resources.Plugins.Variable.R.ActivityLabelVariableCreateVariable, Resources.Plugins.Variable.R.ActionTitleVariable),
				AmlTagname = "amvariable",
				AmlActivity = "create"
			};
			m_MyActionItems[MyActionType.Favorites].Add(amvariableFav);

			var amshowdialogFav = new FavoriteItem
			{
				Name = String.Format("{0} ({1})", Resources.Plugins.Dialogs.R.ActivityLabelShowMessageBox, Resources.Plugins.Dialogs.R.ActionTitleShow),
				AmlTagname = "amshowdialog",
				AmlActivity = "message"
			};
			m_MyActionItems[MyActionType.Favorites].Add(amshowdialogFav);

			var amftpFav = new FavoriteItem
			{
				Name = String.Format("{0} ({1})", Resources.Plugins.Ftp.R.ActivityLabelFtpDownload, Resources.Plugins.Ftp.R.ActionTitleFtp),
				AmlTagname = "amftp",
				AmlActivity = "download"
			};
			m_MyActionItems[MyActionType.Favorites].Add(amftpFav);

			var amloopFav = new FavoriteItem
			{
				Name = String.Format("{0} ({1})", Resources.Plugins.Core.R.ActivityLabelLoopRange, Resources.Plugins.Core.R.ActionTitleLoop),
				AmlTagname = "amloop",
				AmlActivity = "range"
			};
			m_MyActionItems[MyActionType.Favorites].Add(amloopFav);

			VariablesSortBy = VariablesSortOrder.Declaration;

			EnableVirtualization = false;
			EnableDragRepellancy = true;
			EnableVisualDragging = true;

			//Create default BasicScript Editor size values
			BasicScriptEditorSettings = new BasicScriptEditorSettings()
			{
				Height = 300,
				Width = 500,
				WindowState = WindowState.Normal
			};

			//Default color scheme
			ApplyColorScheme(ColorScheme.Default.ToString());
		}

		/// <summary>
		/// Applies the coloring defined in TORREVAN's ColorSchemes.
		/// </summary>
		/// <param name="colorScheme">The color scheme.</param>
		public void ApplyColorScheme(string colorScheme)
		{
			// Named schemes stored in ColorSchemes take priority. Only when none matches is the
			// built-in scheme looked up by name.
			var colorSchemeConstruct = ColorSchemes.FirstOrDefault(cs => cs.Name == colorScheme);

			if (colorSchemeConstruct == null)
			{
				colorSchemeConstruct = ColorSchemeConstruct.GetColorScheme(colorScheme);
			}

			// The stored name is taken from the resolved construct, not from the argument, so the
			// saved name always matches the scheme actually applied.
			SelectedColorScheme = colorSchemeConstruct.Name;

			BlockDelimiterColor = colorSchemeConstruct.BlockDelimiterColor;

			StepBackgroundColor = colorSchemeConstruct.StepBackgroundColor;
			StepRunningBackgroundColor = colorSchemeConstruct.StepRunningBackgroundColor;
			SelectedStepBackgroundColor = colorSchemeConstruct.SelectedStepBackgroundColor;
			FindBackgroundColor = colorSchemeConstruct.FindBackgroundColor;
			StepErrorBackgroundColor = colorSchemeConstruct.StepErrorBackgroundColor;
			StepBreakpointBackgroundColor = colorSchemeConstruct.StepBreakpointBackgroundColor;
			StepIndexColumnBackgroundColor = colorSchemeConstruct.StepIndexColumnBackgroundColor;
			InactiveSelectedBackgroundColor = colorSchemeConstruct.InactiveSelectedBackgroundColor;
			AncestorSelectedBackgroundColor = colorSchemeConstruct.AncestorSelectedBackgroundColor;
			BreakpointColumnBackgroundColor = colorSchemeConstruct.BreakpointColumnBackgroundColor;
			BreakpointBackgroundColor = colorSchemeConstruct.BreakpointBackgroundColor;
			DisabledStepBackgroundColor = colorSchemeConstruct.DisabledStepBackgroundColor;
			RegionBackgroundColor = colorSchemeConstruct.RegionBackgroundColor;
			CommentBackgroundColor = colorSchemeConstruct.CommentBackgroundColor;

			StepIndexForegroundColor = colorSchemeConstruct.StepIndexForegroundColor;
			StepForegroundColor = colorSchemeConstruct.StepForegroundColor;
			StepExpressionForegroundColor = colorSchemeConstruct.StepExpressionForegroundColor;
			SelectedStepForegroundColor = colorSchemeConstruct.SelectedStepForegroundColor;
			CommentForegroundColor = colorSchemeConstruct.CommentForegroundColor;
			LabelForegroundColor = colorSchemeConstruct.LabelForegroundColor;
			RegionForegroundColor = colorSchemeConstruct.RegionForegroundColor;
			BreakpointForegroundColor = colorSchemeConstruct.BreakpointForegroundColor;
			FindForegroundColor = colorSchemeConstruct.FindForegroundColor;
			DisabledStepForegroundColor = colorSchemeConstruct.DisabledStepForegroundColor;
			StepRunningForegroundColor = colorSchemeConstruct.StepRunningForegroundColor;
			StepErrorForegroundColor = colorSchemeConstruct.StepErrorForegroundColor;

			// Each colour setter raises PropertyChanged and so sets IsDirty. As a result, applying
			// a scheme writes the file whenever the path is known.
			Save();
		}

		/// <summary>
		/// Sets the AML font size multiplied by <see cref="Magnification"/>, and raises the change notifications.
		/// </summary>
		private void SetAMLFontSize()
		{
			// Magnification is an int, and dividing by 100.00 keeps the factor fractional. For
			// example, an AML size of 12 at 150 % gives 12 × 1.5 = 18. The floor of 10 applies
			// only below the 25 % setter clamp.
			WorkspaceAMLFontSize = AMLFontSize * ((Math.Max(Magnification, 10) / 100.00));
			RaisePropertyChanged("WorkspaceAMLFontSize");
			RaisePropertyChanged("IndexColumnWidth");
		}

		/// <summary>
		/// Sets the visual font size multiplied by <see cref="Magnification"/>, and raises the change notifications.
		/// </summary>
		private void SetVisualFontSize()
		{
			// This uses the same scaling as the AML size. For example, a visual size of 9 at 200 %
			// gives 18. IndexColumnWidth is raised because it is derived from this value.
			WorkspaceVisualFontSize = VisualFontSize * ((Math.Max(Magnification, 10) / 100.00));
			RaisePropertyChanged("WorkspaceVisualFontSize");
			RaisePropertyChanged("IndexColumnWidth");
		}

		/// <summary>
		/// Gets the string representation of <see cref="UserPreferences.m_RecentDocuments"/> for serialization purposes.
		/// </summary>
		/// <returns></returns>
		internal string GetRecentDocumentsSerializationString()
		{
			// Null or empty XML yields an empty string rather than null, so callers can write it
			// out directly.
			if (m_RecentDocuments != null)
			{
				if (!String.IsNullOrEmpty(m_RecentDocuments.OuterXml))
				{
					return m_RecentDocuments.OuterXml;
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// Gets the string representation of <see cref="UserPreferences.m_WorkspaceLayout"/> for serialization purposes.
		/// </summary>
		/// <returns></returns>
		internal string GetDocksiteSerializationString()
		{
			// This works like GetRecentDocumentsSerializationString: a missing layout becomes an
			// empty string.
			if (m_WorkspaceLayout != null)
			{
				if (!String.IsNullOrEmpty(m_WorkspaceLayout.OuterXml))
				{
					return m_WorkspaceLayout.OuterXml;
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// Determines whether [is exist XML file] [the specified path].
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns></returns>
		private bool DoesXmlFileExist(string path, string filename)
		{
			// A missing folder is created here and reported as "no file", so a first run goes
			// straight to defaults.
			Boolean exists = Directory.Exists(path);
			if (!exists)
			{
				Directory.CreateDirectory(path);
				return false;
			}
			else
			{
				// The file is checked only when the folder already existed.
				return File.Exists(Path.Combine(path, filename));
			}
		}

		/// <summary>
		/// Loads from XML.
		/// </summary>
		/// <param name="path">The path.</param>
		private void LoadFromXml(string path)
		{
			// The serializer is built for the whole type, so the [XmlInclude] attributes on the
			// class are needed to read snippet, favourite, scheme and editor-settings elements.
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(UserPreferences));
			UserPreferences preferences = null;

			FileStream loadStream = null;
			try
			{
				// FileMode.Open throws when the file is missing. The caller has already checked
				// existence, but a file deleted in between still lands in the catch below.
				loadStream = new FileStream(path, FileMode.Open);
				preferences = (UserPreferences)xmlSerializer.Deserialize(loadStream);
			}
			catch (Exception ex)
			{
				ExceptionManager.HandleException("Automate Task Builder 2022", ex);
				throw;
			}
			finally
			{
				if (loadStream != null)
				{
					loadStream.Flush();
					loadStream.Close();
				}
			}

			//Get all the properties in this ViewModel
			PropertyInfo[] userPreferencesType = preferences.GetType().GetProperties();

			//Loop through all of the properties.
			foreach (PropertyInfo prop in userPreferencesType)
			{
				// Only copy properties that can be both read and written.
				if (prop.CanRead && prop.CanWrite)
				{
					//For the object present, set the associated ViewModel utilizing the setter.
					Object dataObject = prop.GetValue(preferences, null);
					// Copying goes through the public setters. Change notifications fire, IsDirty
					// becomes true, and dependent values are recalculated: the millisecond
					// timeout, the indentation width and the magnified font sizes.
					prop.SetValue(this, dataObject, null);
				}
			}
		}

		private void SaveToXml(string path)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(UserPreferences));

			// Allows ten attempts. After a success, count is set to 0 and then decremented to -1.
			// Only a run where all ten attempts threw leaves count at exactly 0.
			int count = 10;
			Exception exception = null;
			// The file may still be locked, so the save is attempted up to 10 times with a short pause between attempts.
			while (count > 0)
			{
				try
				{
					// FileMode.Create truncates an existing file. A write that fails part-way can
					// leave it incomplete until a later attempt succeeds.
					FileStream saveStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Write, 2096, FileOptions.None);
					xmlSerializer.Serialize(saveStream, this);
					saveStream.Flush();
					saveStream.Close();
					count = 0;
				}
				catch (Exception ex)
				{
					// This is a 100 ms pause between attempts, so the whole loop gives up after
					// roughly one second of failures.
					Thread.Sleep(100);
					exception = ex;
				}
				count--;
			}
			// Failures are reported here rather than thrown. The outer retry in Save therefore
			// only sees exceptions that escape this method.
			if (exception != null && count == 0)
			{
				ExceptionManager.HandleException("Automate Task Builder 2022", exception);
			}
		}

		/// <summary>
		/// Loads the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="filename">Loads a taskbuilder user preferences xml .</param>
		public void Load(string path, string filename)
		{
			// Starts false; it is set true when the file is missing or cannot be read, so those
			// two cases share the same default path.
			Boolean useDefaults = false;

			m_UserPreferencesPath = Path.Combine(path, filename);

			if (DoesXmlFileExist(path, filename))
			{
				try
				{
					LoadFromXml(m_UserPreferencesPath);

					//Reapply the colorscheme to make sure we have all the color constructs
					this.ApplyColorScheme(SelectedColorScheme);
				}
				catch 
				{
					useDefaults = true;
				}
			}
			else
			{
				useDefaults = true;
			}

			if (useDefaults)
			{
				LoadDefaults();

				// Save defaults since we didn't find anything
				// to load.
				IsDirty = true;
				Save();
			}

			// Loading and the saves it triggers count as a clean state, so only later user changes
			// mark the preferences dirty.
			IsDirty = false;
		}

		private void Save(string path)
		{
			SaveToXml(path);
		}

		/// <summary>
		/// Saves this instance.
		/// </summary>
		public void Save()
		{
			// Nothing is written before Load has set the path, or when no change has been recorded
			// since the last load or save.
			if (!String.IsNullOrEmpty(m_UserPreferencesPath) && IsDirty)
			{
				bool result = false;
				// This is a second retry layer with 1 s pauses. It is used only when the inner
				// save throws; a success breaks out at once.
				for (int i = 0; i <10; i++)
				{
					try
					{
						Save(m_UserPreferencesPath);
						result = true;
					}
					catch (Exception)
					{
						Thread.Sleep(1000);
						continue;
					}
					break;
				}
				if (!result)
				{
					// The final true argument is passed only here, setting this write failure
					// apart from the other reports in this class.
					ExceptionManager.HandleException("Automate Task Builder 2022", new Exception(Resources.TaskBuilder.R.PreferencesFileWriteErrorMessage), true);
				}
			}
		}

		#endregion Private Methods

		#region Events

		public delegate void VisualViewToggledDelegate();

		public event VisualViewToggledDelegate VisualViewToggled;

		private void RaiseVisualViewToggled()
		{
			// This event has no arguments; handlers read ShowAML to learn the new view.
			VisualViewToggled?.Invoke();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Every notification also marks the preferences dirty. This is what lets Save detect
		/// changes made through any notifying setter.
		/// </summary>
		protected void RaisePropertyChanged(string name)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

			// Set after the event is raised, so handlers that call Save during the event may see
			// the previous dirty state.
			IsDirty = true;
		}

		#endregion Events
	}
}
