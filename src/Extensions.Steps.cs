using System.Collections.Generic;
using AutoMate.TaskBuilder.ViewModels;

namespace AutoMate.TaskBuilder
{
    /// <summary>
    /// Extension methods the program calls on its step view models.
    /// </summary>
    public static partial class Extensions
    {
        #region Steps

        /// <summary>
        /// The step followed by the steps that descend from it when it is a block.
        /// </summary>
        public static IEnumerable<StepViewModelBase> SelectWithChildren(this StepViewModelBase step)
        {
            yield return step;
            foreach (StepViewModelBase child in step.Children)
            {
                yield return child;
            }
        }

        /// <summary>
        /// The steps in their order, each collapsed block followed by the steps hidden under it;
        /// each step once.
        /// </summary>
        public static IEnumerable<StepViewModelBase> SelectWithChildren(this IEnumerable<StepViewModelBase> steps)
        {
            HashSet<StepViewModelBase> seen = new HashSet<StepViewModelBase>();
            foreach (StepViewModelBase step in steps)
            {
                IStepBlockModel block = step.Model as IStepBlockModel;
                IEnumerable<StepViewModelBase> withChildren = (block != null && !block.IsExpanded)
                    ? step.SelectWithChildren()
                    : new[] { step };
                foreach (StepViewModelBase s in withChildren)
                {
                    if (seen.Add(s))
                    {
                        yield return s;
                    }
                }
            }
        }

        #endregion
    }
}
