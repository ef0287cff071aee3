// Stand-in for the JSON viewer view model of the action plug-in host
// (AutoMate.Plugins.UI.WPF.Dialogs.Json.ViewModels): the tree of a task's JSON object, the path of
// the token the user picks, and the values the user sets (the getter/setter picker).

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using AutoMate.ActionPlugin;
using AutoMate.Constructs.v11.Json;
using Newtonsoft.Json.Linq;

namespace AutoMate.Plugins.UI.WPF.Dialogs.Json.ViewModels
{
    /// <summary>
    /// The JSON object shown by a JsonViewerView.
    /// </summary>
    public class JsonViewerViewModel : INotifyPropertyChanged
    {
        #region Private Fields

        private readonly List<KeyValuePair<string, string>> m_EditedValues = new List<KeyValuePair<string, string>>();
        private string m_SelectedJTokenPath;
        private IJsonClient m_Client;
        private ICommand m_RefreshCommand;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Shows the JSON object of the client (none when null).
        /// </summary>
        public JsonViewerViewModel(IJsonClient client, bool newClient)
        {
            Nodes = new ObservableCollection<JsonNodeViewModel>();
            LoadContext(client, newClient);
        }

        #endregion

        #region Events

        /// <summary>
        /// Asks the host to load the JSON object again: the object name and the viewer's window
        /// handle.
        /// </summary>
        public event Action<string, IntPtr> RefreshJsonClientRequested;

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// The top nodes of the tree.
        /// </summary>
        public ObservableCollection<JsonNodeViewModel> Nodes { get; private set; }

        /// <summary>
        /// True when the object is not declared in the task yet.
        /// </summary>
        public bool IsNewClient { get; private set; }

        /// <summary>
        /// The window showing the viewer, so a refresh finds the right one.
        /// </summary>
        public IntPtr WindowHandle { get; set; }

        /// <summary>
        /// The host's expression builder, for the picker.
        /// </summary>
        public IActionUIEBCallback IActionUIEBCallback { get; set; }

        /// <summary>
        /// What the user may select.
        /// </summary>
        public JsonSelectType SelectType { get; set; }

        /// <summary>
        /// How the picker opened.
        /// </summary>
        public JsonPickerMode PickerMode { get; set; }

        /// <summary>
        /// The path of the selected token (e.g. items[0].name).
        /// </summary>
        public string SelectedJTokenPath
        {
            get { return m_SelectedJTokenPath; }
            set
            {
                if (m_SelectedJTokenPath != value)
                {
                    m_SelectedJTokenPath = value;
                    RaisePropertyChanged(nameof(SelectedJTokenPath));
                }
            }
        }

        /// <summary>
        /// Asks the host for a fresh copy of the object.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                if (m_RefreshCommand == null)
                {
                    m_RefreshCommand = new RefreshCommandImpl(this);
                }
                return m_RefreshCommand;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shows the JSON object of the client; the values set so far stay shown.
        /// </summary>
        public void LoadContext(IJsonClient client, bool newClient)
        {
            m_Client = client;
            IsNewClient = newClient;
            Nodes.Clear();
            if (client != null && client.Root != null)
            {
                foreach (JsonNodeViewModel node in JsonNodeViewModel.ChildrenOf(this, client.Root))
                {
                    Nodes.Add(node);
                }
            }
        }

        /// <summary>
        /// Starts from the values set earlier, as (token path, value) pairs, and shows them.
        /// </summary>
        public void SetEditedValuesCollection(List<KeyValuePair<string, string>> values)
        {
            m_EditedValues.Clear();
            if (values != null)
            {
                m_EditedValues.AddRange(values);
            }
            LoadContext(m_Client, IsNewClient);
        }

        /// <summary>
        /// The values set, as (token path, value) pairs.
        /// </summary>
        public List<KeyValuePair<string, string>> GetSetValueCollection()
        {
            return m_EditedValues.ToList();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The value set for the path, or null.
        /// </summary>
        internal string GetEditedValue(string path)
        {
            int index = m_EditedValues.FindIndex(pair => pair.Key == path);
            return index < 0 ? null : m_EditedValues[index].Value;
        }

        /// <summary>
        /// Records a value set by the user for the path.
        /// </summary>
        internal void SetEditedValue(string path, string value)
        {
            int index = m_EditedValues.FindIndex(pair => pair.Key == path);
            KeyValuePair<string, string> pair = new KeyValuePair<string, string>(path, value);
            if (index < 0)
            {
                m_EditedValues.Add(pair);
            }
            else
            {
                m_EditedValues[index] = pair;
            }
        }

        #endregion

        #region Private Methods

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Nested Types

        private class RefreshCommandImpl : ICommand
        {
            private readonly JsonViewerViewModel m_Owner;

            public RefreshCommandImpl(JsonViewerViewModel owner)
            {
                m_Owner = owner;
            }

            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public void Execute(object parameter)
            {
                m_Owner.RefreshJsonClientRequested?.Invoke(m_Owner.m_Client?.ObjectName, m_Owner.WindowHandle);
            }
        }

        #endregion
    }

    /// <summary>
    /// One token of the JSON tree.
    /// </summary>
    public class JsonNodeViewModel : INotifyPropertyChanged
    {
        #region Private Fields

        private readonly JsonViewerViewModel m_Owner;
        private bool m_IsSelected;
        private bool m_IsExpanded;
        private string m_Value;

        #endregion

        #region Constructor(s)

        private JsonNodeViewModel(JsonViewerViewModel owner, string name, JToken token)
        {
            m_Owner = owner;
            Path = token.Path;
            IsLeaf = token is JValue;
            Header = IsLeaf ? name : string.Format("{0} {1}", name, token.Type == JTokenType.Array ? "[ ]" : "{ }");
            m_Value = IsLeaf ? (owner.GetEditedValue(Path) ?? ((JValue)token).Value?.ToString() ?? "null") : string.Empty;
            Children = new ObservableCollection<JsonNodeViewModel>(ChildrenOf(owner, token));
        }

        #endregion

        #region Events

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// The token's name (property name or [index]) and kind.
        /// </summary>
        public string Header { get; private set; }

        /// <summary>
        /// The token's path.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// True for a value (not an object or array).
        /// </summary>
        public bool IsLeaf { get; private set; }

        /// <summary>
        /// The tokens inside an object or array.
        /// </summary>
        public ObservableCollection<JsonNodeViewModel> Children { get; private set; }

        /// <summary>
        /// The value of a leaf; setting it records the value for the picker.
        /// </summary>
        public string Value
        {
            get { return m_Value; }
            set
            {
                if (IsLeaf && m_Value != value)
                {
                    m_Value = value;
                    m_Owner.SetEditedValue(Path, value);
                    RaisePropertyChanged(nameof(Value));
                }
            }
        }

        /// <summary>
        /// Selecting a node makes its path the selected one.
        /// </summary>
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                if (m_IsSelected != value)
                {
                    m_IsSelected = value;
                    if (value)
                    {
                        m_Owner.SelectedJTokenPath = Path;
                    }
                    RaisePropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// Whether the node shows its children.
        /// </summary>
        public bool IsExpanded
        {
            get { return m_IsExpanded; }
            set
            {
                if (m_IsExpanded != value)
                {
                    m_IsExpanded = value;
                    RaisePropertyChanged(nameof(IsExpanded));
                }
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The nodes of the tokens inside an object or array (none for a value).
        /// </summary>
        internal static IEnumerable<JsonNodeViewModel> ChildrenOf(JsonViewerViewModel owner, JToken token)
        {
            JObject jObject = token as JObject;
            if (jObject != null)
            {
                return jObject.Properties().Select(property => new JsonNodeViewModel(owner, property.Name, property.Value)).ToList();
            }

            JArray jArray = token as JArray;
            if (jArray != null)
            {
                return jArray.Select((item, index) => new JsonNodeViewModel(owner, "[" + index + "]", item)).ToList();
            }

            return Enumerable.Empty<JsonNodeViewModel>();
        }

        #endregion

        #region Private Methods

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
