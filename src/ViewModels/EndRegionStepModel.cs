/*
 * Wraps an end-of-region step for the editor, keeping only its optional recording ID as state and
 * rebuilding the markup from it whenever AmlMarkup is read. Instances come from the Create
 * factories or FromEndRegion, which also derives the indentation. ToIStep turns the model back
 * into a task step and keeps the version ID in sync in both directions.
 */
using System;
using System.Xml;
using AutoMate.Tasks;
using AutoMate.Tasks.Constructs;

namespace AutoMate.TaskBuilder.ViewModels
{
    public class EndRegionStepModel : StepModelBase
    {
        public static EndRegionStepModel Create(string aml)
        {
            // Null or empty markup is replaced with freshly generated markup that carries no
            // recording ID.
            if (string.IsNullOrEmpty(aml))
            {
                aml = EndRegion.GenerateAml(null);
            }
            
            return new EndRegionStepModel
            {
                AmlMarkup = aml,
                IsNew = false
            };
        }

        public static EndRegionStepModel Create()
        {
            return Create(EndRegion.GenerateAml(null));
        }

        public static EndRegionStepModel FromEndRegion(EndRegion endRegion)
        {
            var result = Create(endRegion.Aml);
            // Indentation is the step's level times the preference's width unit, floored at zero;
            // for example, level 2 with a unit of 20 gives 40, and a negative product gives 0.
            result.AddedIndentation = Math.Max(0, endRegion.Indentation * App.Instance.Preferences.IndentationWidthUnit);
            return result;
        }

        protected EndRegionStepModel()
        {
        }

        public override StepType StepType => StepType.EndRegion;

        public override string AmlMarkup
        {
            get => EndRegion.GenerateAml(this.recorderStepInfo?.RecordID);
            set
            {
                // Only the RECORDINGID attribute on the root element is kept. An empty value
                // leaves the recorder info untouched but still raises the change notification.
                if (!string.IsNullOrEmpty(value))
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(value);
                    XmlNode aml = doc.DocumentElement;
                    XmlAttribute recordIdAttrib = null;
                    if (aml.Attributes != null)
                    {
                        recordIdAttrib = aml.Attributes["RECORDINGID"];
                    }

                    if (recordIdAttrib != null)
                    {
                        this.recorderStepInfo = new RecorderStepConstruct { RecordID = recordIdAttrib.Value };
                    }
                    else
                    {
                        this.recorderStepInfo = null;
                    }
                }

                this.RaisePropertyChanged("AmlMarkup");
            }
        }

        public override bool IsRecorderStep => !string.IsNullOrEmpty(this.RecorderStepInfo?.RecordID);

        public override IStep ToIStep(IStepBlock parent)
        {
            var endRegStep = new EndRegion(parent, this.AmlMarkup);

            // A model that already has a version ID stamps it onto the new step; otherwise the
            // step's own ID is copied back so later conversions reuse it.
            if (!string.IsNullOrEmpty(this.VersionId))
            {
                endRegStep.VersionId = this.VersionId;
            }
            else
            {
                this.VersionId = endRegStep.VersionId;
            }

            return endRegStep;
        }

        protected override StepModelBase CopyFrom(StepModelBase source)
        {
            this.AmlMarkup = ((EndRegionStepModel)source).AmlMarkup;
            this.IsNew = source.IsNew;

            return this;
        }

        public override StepModelBase Clone()
        {
            return new EndRegionStepModel().CopyFrom(this);
        }

        /// <summary>
        /// Can be used to update model aml with current internal state.
        /// </summary>
        internal override void Update()
        {
        }
    }
}
