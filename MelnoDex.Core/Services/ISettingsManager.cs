namespace MelnoDex.Core.Services
{
    using System;

    /// <summary>
    /// The SettingsManager interface.
    /// </summary>
    public interface ISettingsManager
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether display notifications.
        /// </summary>
        bool DisplayNotifications { get; set; }

        /// <summary>
        /// Gets or sets the video store root.
        /// </summary>
        string VideoStoreRoot { get; set; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        string Version { get; }

        #endregion
    }
}
