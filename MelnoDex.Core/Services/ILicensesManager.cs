namespace MelnoDex.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;


    /// <summary>
    /// The LicenseManager interface.
    /// </summary>
    public interface ILicensesManager
    {
        #region Public Methods and Operators

        /// <summary>
        /// The check license.
        /// </summary>
        /// <param name="videoId">
        /// The video id.
        /// </param>
        /// <returns>
        /// The System.Threading.Tasks.Task.
        /// </returns>
        System.Threading.Tasks.Task CheckLicense(Guid videoId);

        /// <summary>
        /// The get licenses.
        /// </summary>
        /// <param name="videoId">
        /// The video id.
        /// </param>
        /// <returns>
        /// The Array.
        /// </returns>
        MediaLicense[] GetLicenses(Guid videoId);

        /// <summary>
        /// The load licenses.
        /// </summary>
        /// <param name="videoIds">
        /// The video ids.
        /// </param>
        void LoadLicenses(IEnumerable<Guid> videoIds); 
        #endregion
    }
}
