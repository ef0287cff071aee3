/*
 * Presents a label, region or comment step as one editable line of text. Reading DisplayText pulls
 * the text from the step whenever no edit is in progress. Writing DisplayText does not change the
 * step directly: it submits an UndoRedoProperty for the step's matching property to the owning
 * FunctionViewModel. Double-clicking an activity step passes the click on to the step, and any
 * other step restarts inline editing.
 */
namespace AutoMate.TaskBuilder.ViewModels
{
    using AutoMate.TaskBuilder.Constructs;
    using System;
    using System.Text;

    public class GenericViewModel : CollectionItemViewModelBase
    {
        private string m_DisplayText;

        public GenericViewModel(FunctionViewModel function)
        {
            this.Function = function;
        }

        public FunctionViewModel Function { get; private set; }

        public string DisplayText 
        {
            get
            {
                // While editing, the cached text is returned as it stands, so the value being
                // typed is not replaced by the step's stored text.
                if (!this.IsEditing)
                {
                    if (this.Step != null)
                    {
                        if(this.Step is ActivityStepModel)
                        {
                            // Label steps take their text from the LABELNAME entry of the step's
                            // AML.
                            this.m_DisplayText = (((ActivityStepModel)this.Step).Aml)
                                .GetString(LabelParameter.LABELNAME.ToString());
                        }
                        else if(this.Step is RegionStepModel)
                        {
                            this.m_DisplayText = ((RegionStepModel)this.Step).RegionName;
                        }
                        else if(this.Step is CommentStepModel)
                        {
                            this.m_DisplayText = ((CommentStepModel)this.Step).Comment;
                        }
                    }
                    else
                    {
                        // With no step the text is empty; a step of any other type leaves the
                        // cached text as it was.
                        this.m_DisplayText = string.Empty;
                    }
                }
                return this.m_DisplayText;
            }

            set
            {
                // The cache is updated before submitting; for a step of any other type only the
                // cache changes and nothing is submitted.
                if (!string.Equals(this.m_DisplayText, value))
                {
                    this.m_DisplayText = value;
                    if (this.Step is ActivityStepModel)
                    {
                        this.SendPropertyEdited("Label", this.m_DisplayText);
                    }
                    else if (this.Step is RegionStepModel)
                    {
                        this.SendPropertyEdited("RegionName", this.m_DisplayText);
                    }
                    else if(this.Step is CommentStepModel)
                    {
                        this.SendPropertyEdited("Comment", this.m_DisplayText);
                    }                    
                }
            }
        }

        #region CollectionItemViewModelBase overrides

        public override void Refresh()
        {
            this.RaisePropertyChanged("DisplayText");
        }

        internal override void HandleDoubleClick()
        {
            if(this.Step is ActivityStepModel)
            {
                this.Step.HandleDoubleClick();
            }
            else
            {
                // Setting false before true makes IsEditing pass through a change even when it was
                // already true.
                this.IsEditing = false;
                this.IsEditing = true;
            }
        }

        #endregion

        /// <summary>
        /// The step is not changed here; the edit is packaged as target step, property name and new
        /// value and handed to Function.Submit.
        /// </summary>
        public void SendPropertyEdited(string propertyName, object newValue)
        {
            UndoRedoProperty undoRedoProperty = new UndoRedoProperty();

            undoRedoProperty.UndoRedoObject = this.Step;
            undoRedoProperty.PropertyName = propertyName;
            undoRedoProperty.NewValue = newValue;

            this.Function.Submit(undoRedoProperty);
        }
    }
}
