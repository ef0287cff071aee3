// Stand-in for the licence key status of the AutoMate.Licensing library: the states a licence key
// can be in. This stand-in never produces the accepting states (Valid, UserValidationPending,
// ValidationBypassed); see LicenseKeyInfo.

namespace AutoMate.Licensing
{
    /// <summary>
    /// The status of a licence key.
    /// </summary>
    public enum LicenseKeyStatusFlag
    {
        /// <summary>
        /// No licence key was found (the status of every new LicenseKeyInfo).
        /// </summary>
        NotFound = 0,

        /// <summary>
        /// A licence key was read but could not be validated.
        /// </summary>
        Invalid,

        /// <summary>
        /// The licence key is valid.
        /// </summary>
        Valid,

        /// <summary>
        /// The licence key is valid while the user's validation is pending.
        /// </summary>
        UserValidationPending,

        /// <summary>
        /// The licence key is treated as valid without validation.
        /// </summary>
        ValidationBypassed
    }
}
