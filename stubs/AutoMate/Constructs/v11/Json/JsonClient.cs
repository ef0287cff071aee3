// Stand-in for the JSON client of the AutoMate.Constructs.v11.Json library: a JSON object parsed
// from its text.

using System;
using Newtonsoft.Json.Linq;

namespace AutoMate.Constructs.v11.Json
{
    /// <summary>
    /// A named JSON object parsed from its text.
    /// </summary>
    public class JsonClient : IJsonClient
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the JsonClient class; malformed JSON throws
        /// <see cref="Newtonsoft.Json.JsonReaderException"/>.
        /// </summary>
        /// <param name="json">The JSON text; null or blank gives an empty object.</param>
        public JsonClient(string json)
        {
            Root = string.IsNullOrWhiteSpace(json) ? new JObject() : JToken.Parse(json);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the name of the JSON object.
        /// </summary>
        public string ObjectName { get; set; }

        /// <summary>
        /// Gets the root token of the JSON object.
        /// </summary>
        public JToken Root { get; private set; }
        #endregion
    }
}
