/*
 * Holds one plugin action for display: its name, help ID, category, tag, info, active and
 * available flags, and the activities it offers. An icon written to ImageIcon is saved to a memory
 * stream and decoded into an icon decoder, which ImageSource then exposes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AutoMate.Plugins;

namespace AutoMate.TaskBuilder.ViewModels
{
    public class PluginActionModel
    {
        private MemoryStream? m_IconStream;
        private IconBitmapDecoder? m_ImageSource;

        public PluginActionModel()
        {
            Activities = new List<PluginActivityModel>();
        }

        public string? Name { get; set; }
        public int HelpID { get; set; }
        public ActionCategory Category { get; set; }
        public Icon? ImageIcon
        {
            set
            {
                m_IconStream = new MemoryStream();
                value.Save(m_IconStream);
                // Save leaves the position at the end, so the stream is rewound for the decoder to
                // read from the start.
                m_IconStream.Position = 0;
                m_ImageSource = (IconBitmapDecoder)BitmapDecoder.Create(m_IconStream, BitmapCreateOptions.None, BitmapCacheOption.None);
            }
        }

        public IconBitmapDecoder? ImageSource => m_ImageSource;

        public string? Tag { get; set; }

        public ActionInfo? Info { get; set; }

        public PluginActivityModel? DefaultActivity { get; set; }
        public List<PluginActivityModel> Activities { get; private set; }

        public bool IsActive { get; set; }
        public bool IsAvailable { get; set; }

        /// <summary>
        /// True only with two or more activities; zero or one gives false.
        /// </summary>
        public bool IsMultiActivity => Activities.Count > 1;
    }
}
