// Stand-in for the licensing manager (a COM service) of the AutoMate.Constructs.v11.Licensing
// library. No licence service is present here, so it always refuses: the licence it hands back
// has no key (status NotFound) and enables nothing.

using AutoMate.Licensing;

namespace AutoMate.Constructs.v11.Licensing
{
    /// <summary>
    /// Asks the licence service for the installed licence key. In this stand-in the answer is
    /// always a refused licence.
    /// </summary>
    public class LicensingManagerCOMWrapper
    {
        #region Methods
        /// <summary>
        /// Replaces the given licence with the one the licence service holds; here always a new,
        /// refused licence (status NotFound), whatever was passed in.
        /// </summary>
        /// <param name="info">The licence to replace.</param>
        public void GetLicenseKeyInfo(ref LicenseKeyInfo info)
        {
            info = new LicenseKeyInfo();
        }
        #endregion
    }
}
