/*
 * Exposes an activity step's session value for editing, together with read-only action details
 * captured at construction. Name re-reads the SESSION attribute from the step's AML on every get.
 * Setting Name writes the new value back through ModifyAML and then raises the notification, and
 * Refresh simply raises Name again.
 */
namespace AutoMate.TaskBuilder.ViewModels
{
    using System;
    using System.Text;

    public class SessionViewModel : CollectionItemViewModelBase
    {
        private string m_Name;       
        private string m_ActionName;
        private string m_ActionTag;
        private string m_ActionAMLMarkup;

        /// <summary>
        /// Action name, tag and markup are copied only here and are not refreshed if the step
        /// changes later; Step is assigned even when the model values are skipped.
        /// </summary>
        public SessionViewModel(ActivityStepModel step)
        {
            this.Step = step;
            ActivityStepModel model = step as ActivityStepModel;
            if (model != null)
            {
                
                this.m_ActionName = model.ActionName;
                this.m_ActionTag = model.Aml.ActionTag;
                this.m_ActionAMLMarkup = model.AmlMarkup;
            }
        }

        public string Name
        {
            get 
            {
                // Re-read on every get, so after a read the cache matches the stored SESSION
                // value.
                this.m_Name = 
                    (((ActivityStepModel)this.Step).Aml)
                        .GetString(SessionCollectionAmlAttributes.SESSION.ToString());
                return this.m_Name; 
            }

            set 
            {
                // Compares against the last value read or written; ModifyAML updates the step
                // before the notification is raised.
                if(!string.Equals(this.m_Name, value))
                {
                    string oldValue = this.m_Name;
                    this.m_Name = value;
                    
                    ((ActivityStepModel)this.Step)
                        .ModifyAML(SessionCollectionAmlAttributes.SESSION.ToString(), value);
                    this.RaisePropertyChanged("Name");
                }
                
            }
        }

        public string ActionName
        {
            get
            {
                return this.m_ActionName;
            }
        }

        public string ActionTag
        {
            get
            {
                return this.m_ActionTag;
            }
        }

        public string ActionAMLMarkup
        {
            get
            {
                return this.m_ActionAMLMarkup;
            }
        }
        #region CollectionItemViewModelBase overrides

        public override void Refresh()
        {
            this.RaisePropertyChanged("Name");
        }

        #endregion
    }
}
