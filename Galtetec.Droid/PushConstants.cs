namespace Galtetec.Droid
{
    using Android;

    /// <summary>
    /// Class PushConstants.
    /// </summary>
    public static class PushConstants
    {
        #region Constants

        /// <summary>
        /// The bundle identifier
        /// </summary>
        public const string BundleId = "com.weldenor.galtetec";

        /// <summary>
        /// The project number
        /// </summary>
        public const string ProjectNumber = "YOUR_PUSH_PROJECT_NUMBER";
        #endregion
    }
}
