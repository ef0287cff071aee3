/*
 * Bridges a task Region and the editor's step list. The Create factories set the title, and
 * FromRegion also copies indentation, expansion state and any recording id. Changing RegionName or
 * IsExpanded tells the parent function the step changed and raises change events for that property
 * and for AmlMarkup. AmlMarkup turns the name, expansion state and recording id into markup and
 * back through Region, and ToIStep writes the model back into a new Region.
 */
using System;
using System.Linq;
using System.Security;
using AutoMate.Tasks;
using AutoMate.Tasks.Constructs;
using AutoMate.TaskBuilder.HelpersUI;
using AutoMate.Resources.TaskBuilder;
using System.ComponentModel;

namespace AutoMate.TaskBuilder.ViewModels
{
	/// <summary>
	/// RegionStepModel is a StepBlockModelBase representation of a <see cref="AutoMate.Tasks.Region"/>.
	/// </summary>
	public class RegionStepModel : StepModelBase, IStepBlockModel
	{
		#region Members
		private string m_RegionName = null;
		private bool m_IsExpanded;
		#endregion

		#region Constructors

		/// <summary>
		/// Regions start expanded until FromRegion, CopyFrom or AmlMarkup sets otherwise.
		/// </summary>
		protected RegionStepModel()
		{
			m_IsExpanded = true;
		}

		/// <summary>
		/// Initialize a new instance of RegionStepModel with the given parameters.
		/// </summary>
		/// <param name="title">The name of the region</param>
		public static RegionStepModel Create(string title)
		{
			return new RegionStepModel { RegionName = title, IsNew = false };
		}

		/// <summary>
		/// Initialize a new instance of RegionStepModel.
		/// </summary>
		public static RegionStepModel Create()
		{
			return Create(null);
		}

		/// <summary>
		/// Initialize a new instance of RegionStepModel with parameters from the given AutoMate.Tasks.Region.
		/// </summary>
		/// <param name="region">An instance of AutoMate.Tasks.Region to use in initializing this class.</param>
		public static RegionStepModel FromRegion(Region region)
		{
			var stepModel = Create(region.Description);
			// Indentation level times the preferred width unit, clamped at zero; for example,
			// level 2 with unit 4 gives 8, and a negative level gives 0.
			stepModel.AddedIndentation = Math.Max(0, region.Indentation * App.Instance.Preferences.IndentationWidthUnit);
			stepModel.IsExpanded = region.IsExpanded;
            if (!string.IsNullOrEmpty(region.RecordingId))
            {
                // Recorder info is created only for a non-empty recording id, so a plain region
                // keeps none.
                stepModel.recorderStepInfo = new RecorderStepConstruct() { RecordID = region.RecordingId };
            }
			return stepModel;
		}
		#endregion
		
		#region Properties
		/// <summary>
		/// Gets or sets the name of the region.
		/// </summary>
		public string RegionName
		{
			get { return m_RegionName; }
			set
			{
				// Only an actual change updates the field and raises notifications, so setting the
				// same name again does nothing.
				if (!String.Equals(m_RegionName, value))
				{
					m_RegionName = value;
					Update();
					RaisePropertyChanged("RegionName");
                    RaisePropertyChanged("AmlMarkup");
				}
			}
		}

		/// <summary>
		/// Gets the index at which the region ends. [EndRegion]
		/// </summary>
		public string EndIndex
		{
			get
			{
				// Finds the first EndRegion step whose parent is this region and shows its
				// one-based position; for example, StepIndex 4 gives "5".
				var stepModel = this.Function.Steps.FirstOrDefault(
					(s) => s as EndRegionStepModel != null && s.ParentStep == this) as EndRegionStepModel;
				if (stepModel != null)
					return (stepModel.StepIndex + 1).ToString();
				return "Missing 'End Region'";

			}
		}
		#endregion

		#region IStepModel
		/// <summary>
		/// Gets the StepType for this step.
		/// </summary>
		public override StepType StepType
		{
			get { return StepType.Region; }
		}

		public override string AmlMarkup
		{
            // The name is XML-escaped before the markup is built, and a null recording id is
            // passed when there is no recorder info.
            get => Region.GenerateAml(SecurityElement.Escape(m_RegionName), m_IsExpanded, recorderStepInfo != null ? recorderStepInfo.RecordID : null);
            set
            {
                try
                {
                    // If ParseAml throws, the catch below shows the invalid-markup dialog and the
                    // values it would have set are not applied.
                    var (r_val, exp, id) = Region.ParseAml(value);

                    RegionName = r_val;
                    IsExpanded = exp;

					// An empty parsed id clears the existing RecordID, which makes IsRecorderStep
					// false; any other case replaces the recorder info with a new one holding the
					// parsed id.
					if (string.IsNullOrEmpty(id) && RecorderStepInfo != null) // was recorder, now is not a recorder
					{
                        RecorderStepInfo.RecordID = null;
					}
                    else
                    {
                        recorderStepInfo = new RecorderStepConstruct() { RecordID = id };
                    }

                    Update();
                    RaisePropertyChanged("AmlMarkup");
                }
                catch (Exception)
                {
                    MessageBoxHelper.ShowMessageBox(R.DialogInvalidRegionAMLMessage, R.DialogInvalidAMLTitle, MessageBoxHelperButton.OK,
                                                             MessageBoxHelperImage.Exclamation);
                }
            }
		} 

		public override bool IsRecorderStep
		{
			get => !string.IsNullOrEmpty(RecorderStepInfo?.RecordID);
		}

		/// <summary>
		/// Copies only the expansion state and the name.
		/// </summary>
		protected override StepModelBase CopyFrom(StepModelBase source)
		{
			var model = (RegionStepModel) source;
			this.IsExpanded = model.IsExpanded;
			this.RegionName = model.RegionName;
			
			return this;
		}

		public override IStep ToIStep(IStepBlock parent)
		{
			var region = new Region(parent)
            {
                Description = this.RegionName,
                IsExpanded = this.IsExpanded,
                RecordingId = RecorderStepInfo != null ? RecorderStepInfo.RecordID : null
            };

			// Reuses the model's VersionId when it has one; otherwise the model adopts the new
			// Region's id, so later calls produce the same id.
			if (!string.IsNullOrEmpty(VersionId))
				region.VersionId = VersionId;
			else
				VersionId = region.VersionId;

			return region;
		}

		public override StepModelBase Clone()
		{
			return new RegionStepModel().CopyFrom(this);
		}

		internal override void Update()
		{
			if (ParentStep != null)
				ParentStep.Function.NotifyStepChanged(this);
		}
		#endregion

		#region IStepBlock
        public bool IsExpanded
        {
			get { return m_IsExpanded; }
			set {
				if (m_IsExpanded != value)
				{
					m_IsExpanded = value;
					Update();
					RaisePropertyChanged("IsExpanded");
					RaisePropertyChanged("AmlMarkup");
				}
			}
        }

		/// <summary>
		/// Both Task and Function read through ParentStep, so they need the step to have a parent.
		/// </summary>
		public TaskViewModel Task { get { return ParentStep.Task; } }
        public FunctionViewModel Function { get { return ParentStep.Function; } }
        #endregion

		#region IDisposable
		public override void Dispose()
		{
			base.Dispose();
		}
		#endregion
	}
}
