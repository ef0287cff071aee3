// Stand-in for the view model of the AutoMate.ExpressionBuilder library: the text of the expression
// being edited and the expressions the program offers for it.

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace AutoMate.ExpressionBuilder
{
    /// <summary>
    /// Holds the expression being edited.
    /// </summary>
    public class ExpressionBuilderViewModel : INotifyPropertyChanged
    {
        #region Member Variables
        private IExpressionBuilderProvider m_Provider;
        private string m_ExpressionText;
        private readonly ObservableCollection<string> m_Expressions = new ObservableCollection<string>();
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the ExpressionBuilderViewModel class.
        /// </summary>
        /// <param name="provider">The program opening the builder; it lists the expressions.</param>
        /// <param name="expression">The expression to edit. One pair of enclosing percent signs
        /// (%x+1%) is taken off; the caller puts them back.</param>
        /// <param name="isTestMode">Whether the builder is opened for testing, not for editing;
        /// this builder edits in both cases.</param>
        public ExpressionBuilderViewModel(IExpressionBuilderProvider provider, string expression, bool isTestMode)
        {
            m_Provider = provider;
            m_ExpressionText = StripPercentSigns(expression ?? string.Empty);
            LoadExpressions();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the text of the expression.
        /// </summary>
        public string ExpressionText
        {
            get
            {
                return m_ExpressionText;
            }
            set
            {
                if (!string.Equals(m_ExpressionText, value))
                {
                    m_ExpressionText = value;
                    RaisePropertyChanged("ExpressionText");
                }
            }
        }

        /// <summary>
        /// Gets the expressions the program offers (variables, functions and so on).
        /// </summary>
        public ObservableCollection<string> Expressions
        {
            get { return m_Expressions; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Inserts an expression at the end of the expression text.
        /// </summary>
        /// <param name="expression">The expression to insert.</param>
        public void Insert(string expression)
        {
            if (!string.IsNullOrEmpty(expression))
            {
                ExpressionText = (ExpressionText ?? string.Empty) + expression;
            }
        }

        /// <summary>
        /// Lets go of the program and the offered expressions when the builder closes.
        /// </summary>
        public void CleanUp()
        {
            m_Provider = null;
            m_Expressions.Clear();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Fills the offered expressions from the program's expression XML.
        /// </summary>
        private void LoadExpressions()
        {
            if (m_Provider == null)
            {
                return;
            }

            string xml = m_Provider.GetExpressionBuilderXML();
            if (string.IsNullOrWhiteSpace(xml))
            {
                return;
            }

            XDocument document = XDocument.Parse(xml);
            foreach (string expression in document.Descendants("Expression").Select(e => e.Value.Trim()).Where(v => v.Length > 0).Distinct())
            {
                m_Expressions.Add(expression);
            }
        }

        /// <summary>
        /// Takes one pair of enclosing percent signs off an expression, when they are its only
        /// percent signs ("%a% + %b%" is left as it is).
        /// </summary>
        private static string StripPercentSigns(string expression)
        {
            if (expression.Length >= 2 && expression.StartsWith("%", StringComparison.Ordinal) && expression.EndsWith("%", StringComparison.Ordinal)
                && expression.IndexOf('%', 1, expression.Length - 2) < 0)
            {
                return expression.Substring(1, expression.Length - 2);
            }

            return expression;
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
