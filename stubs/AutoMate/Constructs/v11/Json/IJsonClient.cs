// Stand-in for the JSON object access of the AutoMate.Constructs.v11.Json library: a named JSON
// object of a task, read through Newtonsoft.Json.

using Newtonsoft.Json.Linq;

namespace AutoMate.Constructs.v11.Json
{
    /// <summary>
    /// Gives access to a named JSON object.
    /// </summary>
    public interface IJsonClient
    {
        /// <summary>
        /// Gets the name of the JSON object.
        /// </summary>
        string ObjectName { get; }

        /// <summary>
        /// Gets the root token of the JSON object.
        /// </summary>
        JToken Root { get; }
    }
}
