// Stand-in for the licence key information of the AutoMate.Licensing library. There is no licence
// service here, so this stand-in always refuses: its status is never one of the accepting states,
// no edition or component is ever enabled, and nothing (a key file, a switch, a setting, a date)
// can change that. The program's start-up therefore opens NoAccessWindow, which is correct.

using System;
using System.Xml.Linq;

namespace AutoMate.Licensing
{
    /// <summary>
    /// The information held by a licence key. In this stand-in every licence is refused.
    /// </summary>
    public class LicenseKeyInfo
    {
        #region Member Variables
        /// <summary>
        /// Only ever NotFound or Invalid; no code path assigns an accepting state.
        /// </summary>
        private LicenseKeyStatusFlag m_StatusFlag = LicenseKeyStatusFlag.NotFound;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the status of the licence key: NotFound until a key is read, Invalid after, since
        /// no licence service is present to validate it.
        /// </summary>
        public LicenseKeyStatusFlag StatusFlag
        {
            get { return m_StatusFlag; }
        }

        /// <summary>
        /// Gets the OEM level of the licence; always 0 (none).
        /// </summary>
        public int OEM
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets the number of developer seats of the licence; always 0 (none).
        /// </summary>
        public int BPA_Dev
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets the number of enterprise management seats of the licence; always 0 (none).
        /// </summary>
        public int BPA_Enterprise_Management
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets the number of premium seats of the licence; always 0 (none).
        /// </summary>
        public int AM_Premium
        {
            get { return 0; }
        }

        /// <summary>
        /// Gets a value indicating whether local administration is licensed; always false.
        /// </summary>
        public bool LocalAdministrationEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether the step recorder is licensed; always false.
        /// </summary>
        public bool StepRecorderEnabled
        {
            get { return false; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Tells whether the given licensed component is active; no component is.
        /// </summary>
        /// <param name="componentId">The licence id of the component.</param>
        /// <returns>Always false.</returns>
        public bool IsComponentActive(object componentId)
        {
            return false;
        }

        /// <summary>
        /// Reads a licence key from its XML text. The text must be well-formed XML (malformed text
        /// throws <see cref="System.Xml.XmlException"/>); its content is never validated, because
        /// no licence service is present, so the key ends up Invalid.
        /// </summary>
        /// <param name="xml">The XML text of the licence key.</param>
        public void DeserializeFromXmlToThis(string xml)
        {
            if (xml == null)
            {
                throw new ArgumentNullException("xml");
            }

            XDocument.Parse(xml);
            m_StatusFlag = LicenseKeyStatusFlag.Invalid;
        }
        #endregion
    }
}
