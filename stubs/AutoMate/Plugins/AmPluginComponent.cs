// Stand-in for the parameter factory of the action plug-in host (AutoMate.Plugins): makes the
// parameters of a new step of an activity, or parses those of a stored step.

namespace AutoMate.Plugins
{
    /// <summary>
    /// Creates step parameters.
    /// </summary>
    public static class AmPluginComponent
    {
        /// <summary>
        /// The parameters of a new step of the activity: its tag, its ACTIVITY id and each
        /// declared parameter with its default value.
        /// </summary>
        public static AmlParam CreateParam(ActivityInfo activity)
        {
            AmlParam aml = new AmlParam(activity.MarkupTag);
            aml.ApplyActivityConstraints(activity);
            foreach (ActivityParameter parameter in activity.Parameters)
            {
                aml.Set(parameter.Name, parameter.DefaultValue);
            }
            return aml;
        }

        /// <summary>
        /// The parameters of a stored step, parsed from its markup (not yet bound to an
        /// activity); throws a FormatException for markup that is not one XML element.
        /// </summary>
        public static AmlParam CreateParam(string markup)
        {
            return AmlParam.Parse(markup);
        }
    }
}
