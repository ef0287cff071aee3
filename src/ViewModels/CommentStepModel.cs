using System;
using AutoMate.TaskBuilder.Constructs;
using AutoMate.Tasks;
using AutoMate.Tasks.Constructs;

namespace AutoMate.TaskBuilder.ViewModels
{
	/// <summary>
	/// CommentStepModel is a ViewModel representation of an AutoMate.Tasks.Comment.
	/// </summary>
	public class CommentStepModel : StepModelBase
	{
        /// <summary>
        /// Comment holds the plain text; SerializerComment adds or removes the RECORDINGID marker
        /// used in storage.
        /// </summary>
        private string m_Comment;
		#region Constructors

		protected CommentStepModel()
		{
            this.Comment = null;
		}

		/// <summary>
		/// Creates a new instance of CommentStepModel with the given parameters.
		/// </summary>
		/// <param name="comment">The contents of the comment step</param>
		public static CommentStepModel Create(string comment)
		{
            // Setting SerializerComment splits a RECORDINGID marker off the text and into
            // RecorderStepInfo.
            return new CommentStepModel { SerializerComment = comment, IsNew = false };
		}

		/// <summary>
		/// Creates a new instance of CommentStepModel.
		/// </summary>
		public static CommentStepModel Create()
		{
			return Create(null);
		}

        /// <summary>
		/// Initialize a new instance of CommentStepModel with parameters from the given AutoMate.Tasks.Comment.
		/// </summary>
		/// <param name="comment">An instance of AutoMate.Tasks.Comment to use in initializing this class.</param>
		public static CommentStepModel FromComment(Comment comment)
		{
			var stepModel = Create(comment.Body);
			// Indentation units are scaled by the preference width and clamped at 0, the same as
			// for regions.
			stepModel.AddedIndentation = Math.Max(0, comment.Indentation * App.Instance.Preferences.IndentationWidthUnit);
			return stepModel;
		}

		#endregion
		
		#region Properties

        /// <summary>
        /// Gets or sets the comment property.
        /// </summary>
        public string Comment
        {
            get { return this.m_Comment; }
            set
            {
                // No equality check: every set, even with the same value, notifies the function
                // and raises events.
                this.m_Comment = value;
                Update();
                RaisePropertyChanged("Comment");
                RaisePropertyChanged("AmlMarkup");
            }
        }

        public string SerializerComment
        {
            get
            {
				if (RecorderStepInfo != null) 
				{
					// Adds the recording marker to the text. Example: "Log in" with id "a1" gives:
					// Log in RECORDINGID="a1".
					return this.m_Comment + " RECORDINGID=\"" + RecorderStepInfo.RecordID + "\"";
				}
				return this.m_Comment;
            }
            set
            {
				var source = String.Format("RECORDINGID="+'"');
				// A null value has no marker and goes to the else branch, which clears any
				// recording info.
				var matchIndex = value == null ? -1 : value.IndexOf( source );
				var closeIndex = matchIndex < 0 ? -1 : value.IndexOf('"', matchIndex + source.Length);

                if (matchIndex >= 0 && closeIndex >= 0)
                {
					var betweenQuotes = value.Substring(matchIndex + source.Length);
					// The id is the text up to the next quote after the marker; a marker with no
					// closing quote is left in the text as is.
					var recordingId = betweenQuotes.Substring(0, betweenQuotes.IndexOf('"'));

                    if (RecorderStepInfo == null)
                        RecorderStepInfo = new RecorderStepConstruct();

                    RecorderStepInfo.RecordID = recordingId;
					// Only the exact form with a single leading space is removed; other spacing
					// leaves the marker in Comment.
					Comment = value.Replace(String.Format(" RECORDINGID=\"" + RecorderStepInfo.RecordID + "\""), string.Empty);
                }
                else
                {
                    // Text without a complete marker drops any earlier recording info.
                    RecorderStepInfo = null;
                    this.Comment = value;
                }
            }
        }

		#endregion

		#region IStepModel
		/// <summary>
		/// Gets the StepType for this step.
		/// </summary>
		public override StepType StepType
		{
			get { return StepType.Comment; }
		}

        /// <summary>
        /// Gets the Xml markup (AML) for this step.
        /// </summary>
        public override string AmlMarkup
        {
            get
            {
                // a 1 character comment breaks the trim AML response. this fixes that.
                if (string.IsNullOrWhiteSpace(this.SerializerComment ))
                {
                    // A blank comment is turned into five spaces, so the AML always has some
                    // content.
                    return "     ";
                }
                return this.SerializerComment ;
            }

            set
            {
                // Removes the current recording marker from edited markup but keeps
                // RecorderStepInfo; a new or changed id in the text is not parsed here.
                if (value != null && RecorderStepInfo != null)
                {
					Comment = value.Replace(String.Format(" RECORDINGID=\"" + RecorderStepInfo.RecordID + "\""), string.Empty);
                }
                else
                {
                    this.Comment = value;
                }

            }

        }

		public override bool IsRecorderStep
		{
			get => !string.IsNullOrEmpty(RecorderStepInfo?.RecordID);
		}

		public override IStep ToIStep(IStepBlock parent)
		{
			// The body stores the text with the marker, so the recording id is kept through save
			// and load.
			var Comment = new Comment(parent) { Body = this.SerializerComment };
			if (!string.IsNullOrEmpty(VersionId))
				Comment.VersionId = VersionId;
			else
				VersionId = Comment.VersionId;

			return Comment;
		}

		protected override StepModelBase CopyFrom(StepModelBase source)
		{
			// Only text and IsNew are copied; the recording info and version id are not.
			this.Comment = ((CommentStepModel) source).Comment;
			this.IsNew = source.IsNew;
			
			return this;
		}

		public override StepModelBase Clone()
		{
			return new CommentStepModel().CopyFrom(this);
		}

		internal override void Update()
		{
			if (ParentStep != null)
				ParentStep.Function.NotifyStepChanged(this);
		}

		/// <summary>
		/// Raises change events without changing anything, so bindings read the text again.
		/// </summary>
		internal void RefreshVisualText()
		{
			RaisePropertyChanged("Comment");
			RaisePropertyChanged("AmlMarkup");
		}

		#endregion
	}
}
