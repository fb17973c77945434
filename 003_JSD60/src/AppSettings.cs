#pragma warning disable 1591

namespace JSD60 {
    /// <summary>
    /// Application wide settings
    /// </summary>
    public static class AppSettings {
        /// <summary>
        /// Shared process-wide and null until assigned.
        /// </summary>
        public static string selectedLanguage;
    }
}

#pragma warning restore 1591
