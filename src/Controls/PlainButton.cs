/*
 * Makes the abstract ButtonBase instantiable without adding any members.
 */
using System.Windows.Controls.Primitives;
using System.Windows;

namespace AutoMate.TaskBuilder.Controls
{
    public class PlainButton : ButtonBase
    {
        public PlainButton()
        {
        }
    }
}
