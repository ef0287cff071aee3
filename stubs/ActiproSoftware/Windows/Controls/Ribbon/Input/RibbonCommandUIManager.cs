// Stand-in for the command UI registry of the ribbon library
// (ActiproSoftware.Windows.Controls.Ribbon.Input.RibbonCommandUIManager): it attaches a caption and
// images to commands that are not RibbonCommands (e.g. WPF's ApplicationCommands), which ribbon
// buttons then show.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.Ribbon.Input
{
    /// <summary>
    /// Holds the UI providers registered for commands.
    /// </summary>
    public static class RibbonCommandUIManager
    {
        private static readonly Dictionary<ICommand, RibbonCommandUIProvider> s_Providers = new Dictionary<ICommand, RibbonCommandUIProvider>();

        /// <summary>
        /// Registers (or replaces) the caption and images of a command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="provider">Its caption and images.</param>
        public static void Register(ICommand command, RibbonCommandUIProvider provider)
        {
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }
            lock (s_Providers)
            {
                s_Providers[command] = provider;
            }
        }

        /// <summary>
        /// Gets the provider of a command: its own for a RibbonCommand, else the registered one,
        /// else null.
        /// </summary>
        internal static RibbonCommandUIProvider GetUIProvider(ICommand command)
        {
            var ribbonCommand = command as RibbonCommand;
            if (ribbonCommand != null)
            {
                return ribbonCommand.UIProvider;
            }
            if (command == null)
            {
                return null;
            }
            lock (s_Providers)
            {
                RibbonCommandUIProvider provider;
                return s_Providers.TryGetValue(command, out provider) ? provider : null;
            }
        }
    }
}
