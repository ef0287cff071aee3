using AutoMate.TaskBuilder.ViewModels;

namespace BelveNex.TaskBuilder.Constructs
{
    /// <summary>
    /// A construct representing a function or step definition
    /// </summary>
    public class TypeDefinitionConstruct
    {
        /// <summary>
        /// Gets the function.
        /// </summary>
        /// <value>The function.</value>
        public FunctionViewModel Function { get; private set; }

        /// <summary>
        /// Gets the step.
        /// </summary>
        /// <value>The step.</value>
        public StepModelBase Step { get; private set; }

        /// <summary>
        /// Gets the name of the type.
        /// </summary>
        /// <value>The name of the type.</value>
        public string TypeName { get; private set; }

        /// <summary>
        /// Gets the definition text.
        /// </summary>
        /// <value>The definition text.</value>
        public string DefinitionText { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeDefinitionConstruct"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="definition">The definition.</param>
        /// <param name="function">The function.</param>
        /// <param name="step">The step.</param>
        public TypeDefinitionConstruct(string name, string definition, FunctionViewModel function, StepModelBase step)
        {
            // No argument is checked, so any of the four values may be null; a caller may fill
            // either Function or Step, or both.
            TypeName = name;
            DefinitionText = definition;
            Function = function;
            Step = step;
        }
    }
}
