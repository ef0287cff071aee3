// Stand-in for the base construct of the AutoMate.Constructs.v11 library: a named object.

namespace AutoMate.Constructs.v11
{
    /// <summary>
    /// A named construct.
    /// </summary>
    public class ObjectConstruct
    {
        /// <summary>
        /// Gets or sets the name of the construct.
        /// </summary>
        public string Name { get; set; }
    }
}
