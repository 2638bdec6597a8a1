/*
 * Holds the user's app info in one UserAppInfo object: client id, audio and caption languages,
 * notification time, language prompt flag, volume and device fields. The constructor loads it from
 * userInfo.dat, and SaveUserInfo rewrites it in full. Authenticate and GetUserIdFromToken post to
 * the service host from the injected configuration and parse an integer id from the response. A
 * positive id goes into ClientId, whose setter sends ClientIdChangedMessage and saves.
 * IsUserAuthenticated and Logout work only through ClientId, treating any value above zero as
 * signed in.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoDex.Core.Configuration;
using MelnoDex.Core.Messaging;
using MelnoDex.Core.Model;
using MelnoDex.Core.Services;
using GalaSoft.MvvmLight.Messaging;
using NExtensions.InversionOfControl;
using System.IO;
using System.Runtime.Serialization;

namespace MelnoDex.Core.Impl.Services
{
    /// <summary>
    /// Singleton. The constructor loads userInfo.dat from LocalApplicationData\MelnoDex or builds
    /// defaults. Each setter saves immediately, but only when the value actually changes.
    /// </summary>
    [Singleton]
    public class UserInfoManager : IUserInfoManager
    {
        /// <summary>
        /// LoadUserInfo and SaveUserInfo each build the path under LocalApplicationData from this
        /// name and appFolder.
        /// </summary>
        private const string  userInfoFileName = "userInfo.dat";
        private static readonly string appFolder = "MelnoDex";
        /// <summary>
        /// Endpoint names and form field names passed to WebServiceHelper.ExecutePostRequest.
        /// </summary>
        private const string CheckEmailPasswordUrl = "checkEmailPassword";
        private const string EmailParam = "email";
        private const string PasswordParam = "password";
        private const string GetUserIdFromTokenUrl = "getUserIdFromToken";
        private const string TokenParam = "token";

        /// <summary>
        /// Assigned by the constructor through LoadUserInfo; every property below reads or writes
        /// it directly.
        /// </summary>
        private UserAppInfo userAppInfo;


        /// <summary>
        /// Filled by Ninject property injection, which happens after the constructor runs.
        /// LoadUserInfo does not use it, but both service calls need it to be set.
        /// </summary>
        [Ninject.Inject]
        public IMelnoDexConfiguration MelnoDexConfiguration
        {
            get; set;
        }

        public bool IsUserAuthenticated
        {
            get
            {
                // This is zero after Logout and on fresh defaults; any positive id counts as
                // signed in.
                return ClientId > 0;
            }
        }
        /// <summary>
        /// Exceptions from the request or the parser are not caught here and reach the caller. The
        /// finally block still closes the response stream.
        /// </summary>
        public async Task<bool> Authenticate(string email, string password)
        {
            var parameters = new List<KeyValuePair<string, string>>{
                                                                        new KeyValuePair<string, string>(EmailParam,email),
                                                                        new KeyValuePair<string, string>(PasswordParam,password),
                                                                    };
            Stream responseStream = null;
            try
            {
                responseStream = await WebServiceHelper.ExecutePostRequest(MelnoDexConfiguration.MelnoDexServiceHost,
                                                          CheckEmailPasswordUrl, parameters, true);
                var result = ModelParser.ParseCheckEmailPasswordResponse(responseStream);
                // A zero or negative id means the credentials were rejected. ClientId keeps its
                // previous value, so a failed attempt does not sign out a user who is already
                // signed in.
                if(result <= 0) return false;
                ClientId = result;
                return true;
            }
            finally
            {
                if(responseStream != null)
                {
                    responseStream.Close();
                }
            }
        }

        public async Task<bool> GetUserIdFromToken(string token)
        {
            var parameters = new List<KeyValuePair<string, string>>{
                                                                        new KeyValuePair<string, string>(TokenParam,token)
                                                                    };
            Stream responseStream = null;
            try
            {
                responseStream = await WebServiceHelper.ExecutePostRequest(MelnoDexConfiguration.MelnoDexServiceHost,
                                                          GetUserIdFromTokenUrl, parameters, true);
                // The token endpoint's response is read with the same parser as the email/password
                // check.
                var result = ModelParser.ParseCheckEmailPasswordResponse(responseStream);
                if(result <= 0) return false;
                ClientId = result;
                return true;
            }
            catch
            {
                // Any failure still notifies subscribers with ClientIdChangedMessage although
                // ClientId is unchanged. The error becomes false rather than being thrown.
                IoC.Get<IMessenger>().Send(new ClientIdChangedMessage());
                return false;
            }
            finally
            {
                if(responseStream != null)
                {
                    responseStream.Close();
                }
            }
        }
        public void Logout()
        {
            // This goes through the setter, so it sends ClientIdChangedMessage and saves, unless
            // ClientId was already 0.
            ClientId = 0;
        }

        private UserAppInfo GenerateDefaultUserInfo()
        {
            var deviceDetails = GetDeviceDetails();
            // ClientId, DeviceKey and DeviceId are not set here, so a new install starts signed
            // out.
            return new UserAppInfo
                   {
                       AudioLanguage = "fr",
                       ClosedCaptionLanguage = "off",
                       NotificationTime = 48,
                       AskForLanguageEachTime = true,
                       VolumeLevel = 0.5,
                       DeviceDetails = deviceDetails
                   };
        }
        private string GetDeviceDetails()
        {
            var type = Environment.OSVersion.Platform;
            string platform = "Other";
            // Every Windows variant maps to "Windows", Unix to "Linux" and MacOSX to "MacOS"; any
            // other PlatformID keeps "Other".
            switch(type)
            {
                //WIndows
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                case PlatformID.Win32Windows:
                case PlatformID.Win32S:
                    platform = "Windows";
                    break;
                case PlatformID.Unix:
                    platform = "Linux";
                    break;
                case PlatformID.MacOSX:
                    platform = "MacOS";
                    break;
            }

            // The result is the platform word, a space and today's local date as eight digits in
            // yyyyMMdd order, e.g. "Windows" followed by year, month and day.
            return string.Format("{0} {1}", platform, DateTime.Today.ToString("yyyyMMdd"));
        }
        private void LoadUserInfo()
        {
            var userInfoFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                             appFolder, userInfoFileName);
            // A missing file yields defaults without writing them; the file first appears when a
            // setter saves.
            if(!File.Exists(userInfoFilePath))
            {
                userAppInfo = GenerateDefaultUserInfo();
                return;
            }
            // Opened read/write with OpenOrCreate although this method only reads; the existence
            // check above means the file is already present.
            using(Stream file = File.Open(userInfoFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                try
                {
                    var serialiser = new DataContractSerializer(typeof(UserAppInfo));
                    userAppInfo = serialiser.ReadObject((file)) as UserAppInfo;
                }
                catch
                {
                    // A corrupt or incompatible file is replaced by defaults in memory only. The
                    // bad file stays on disk until the next save overwrites it.
                    userAppInfo = GenerateDefaultUserInfo();
                }
            }
        }

        private void SaveUserInfo()
        {
            var appFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                             appFolder);
            // File.Open does not create missing folders, so the app folder is created before the
            // first save.
            if(!Directory.Exists(appFolderPath))
            {
                Directory.CreateDirectory(appFolderPath);
            }
            using(Stream file = File.Open(Path.Combine(appFolderPath, userInfoFileName), FileMode.OpenOrCreate, FileAccess.ReadWrite))
            {
                var serializer = new DataContractSerializer(typeof(UserAppInfo));
                serializer.WriteObject(file, userAppInfo);
                // OpenOrCreate keeps the old contents, so the file is cut to what was just
                // written. If the old XML was 500 bytes and the new one 420, the trailing 80 bytes
                // of stale data are removed.
                file.SetLength(file.Position);
            }
        }

        public UserInfoManager()
        {
            LoadUserInfo();
        }

        public int ClientId 
        {
            get { return userAppInfo.ClientId; }
            set
            {
                // The message goes out before the file is written, so subscribers reading ClientId
                // already see the new value.
                if(userAppInfo.ClientId != value)
                {
                    userAppInfo.ClientId = value;
                    IoC.Get<IMessenger>().Send(new ClientIdChangedMessage());
                    SaveUserInfo();
                }
            }
        }

        public string AudioLanguage
        {
            get { return userAppInfo.AudioLanguage; }
            set
            {
                if(userAppInfo.AudioLanguage != value)
                {
                    userAppInfo.AudioLanguage = value;
                    SaveUserInfo();
                }
            }
        }

        public string ClosedCaptionLanguage
        {
            get { return userAppInfo.ClosedCaptionLanguage; }
            set
            {
                if(userAppInfo.ClosedCaptionLanguage != value)
                {
                    userAppInfo.ClosedCaptionLanguage = value;
                    SaveUserInfo();
                }
            }
        }

        public int NotificationTime
        {
            get { return userAppInfo.NotificationTime; }
            set
            {
                if(userAppInfo.NotificationTime != value)
                {
                    userAppInfo.NotificationTime = value;
                    SaveUserInfo();
                }
            }
        }

        public bool AskForLanguageEachTime
        {
            // A stored null reads as true.
            get { return userAppInfo.AskForLanguageEachTime == null || userAppInfo.AskForLanguageEachTime.Value; }
            set
            {
                // This compares a bool? with a bool, and a stored null never equals the value. So
                // the first assignment always saves, even when it is true.
                if(userAppInfo.AskForLanguageEachTime != value)
                {
                    userAppInfo.AskForLanguageEachTime = value;
                    SaveUserInfo();
                }
            }
        }

        public double VolumeLevel
        {
            // Null reads as 0.5, the same as the default built by GenerateDefaultUserInfo.
            get { return userAppInfo.VolumeLevel == null ? 0.5 : userAppInfo.VolumeLevel.Value; }
            set
            {
                // As with AskForLanguageEachTime, a stored null makes any assignment, including
                // 0.5, count as a change that saves.
                if(userAppInfo.VolumeLevel != value)
                {
                    userAppInfo.VolumeLevel = value;
                    SaveUserInfo();
                }
            }
        }

        public string DeviceDetails
        {
            get { return userAppInfo.DeviceDetails; }
            set
            {
                // String != compares by value, so assigning an equal string does not save.
                if(userAppInfo.DeviceDetails != value)
                {
                    userAppInfo.DeviceDetails = value;
                    SaveUserInfo();
                }
            }
        }

        public string DeviceKey
        {
            get { return userAppInfo.DeviceKey; }
            set
            {
                if(userAppInfo.DeviceKey != value)
                {
                    userAppInfo.DeviceKey = value;
                    SaveUserInfo();
                }
            }
        }

        public int DeviceId
        {
            get { return userAppInfo.DeviceId; }
            set
            {
                // Only a different id is stored and saved; setting the same DeviceId twice writes
                // the file once.
                if(userAppInfo.DeviceId != value)
                {
                    userAppInfo.DeviceId = value;
                    SaveUserInfo();
                }
            }
        }
    }
}
