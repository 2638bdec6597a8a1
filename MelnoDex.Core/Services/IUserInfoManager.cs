/*
 * Declares per-user session state (client and device identity, language choices, volume and
 * notification time) plus sign-in by email and password or by token, and logout.
 */
namespace MelnoDex.Core.Services
{
    using System.Threading.Tasks;

    public interface IUserInfoManager
    {
        #region Public Properties

        bool AskForLanguageEachTime { get; set; }

        string AudioLanguage { get; set; }

        int ClientId { get; set; }

        string ClosedCaptionLanguage { get; set; }

        string DeviceDetails { get; set; }

        int DeviceId { get; set; }

        string DeviceKey { get; set; }

        /// <summary>
        /// Has no setter here, so callers cannot set it directly.
        /// </summary>
        bool IsUserAuthenticated { get; }

        int NotificationTime { get; set; }

        double VolumeLevel { get; set; }

        #endregion

        #region Public Methods and Operators

        Task<bool> Authenticate(string email, string password);

        Task<bool> GetUserIdFromToken(string token);

        void Logout();

        #endregion
    }
}
