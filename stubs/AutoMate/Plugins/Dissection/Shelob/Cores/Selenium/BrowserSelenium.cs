// Stand-in for the browser automation core of the action plug-in host
// (AutoMate.Plugins.Dissection.Shelob.Cores.Selenium): the browser driver update that start-up
// asks for. The stand-in downloads nothing and changes nothing.

namespace AutoMate.Plugins.Dissection.Shelob.Cores.Selenium
{
    /// <summary>
    /// Browser driver upkeep.
    /// </summary>
    public static class BrowserSelenium
    {
        /// <summary>
        /// Brings the browser drivers up to date without asking the user; the stand-in has no
        /// drivers and does nothing.
        /// </summary>
        public static void UpdateBrowserDriversSilently()
        {
        }
    }
}
