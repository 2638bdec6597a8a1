/*
 * Holds user and device preferences as a data contract: languages, device identity, notification
 * timing, language prompting and playback volume.
 */
using System.Runtime.Serialization;

namespace MelnoDex.Core.Model
{
    [DataContract]
    public class UserAppInfo
    {
        [DataMember]
        public string AudioLanguage { get; set; }

        [DataMember]
        public int ClientId { get; set; }

        [DataMember]
        public string ClosedCaptionLanguage { get; set; }

        [DataMember]
        public string DeviceDetails { get; set; }

        [DataMember]
        public int DeviceId { get; set; }

        [DataMember]
        public string DeviceKey { get; set; }

        [DataMember]
        public int NotificationTime { get; set; }

        /// <summary>
        /// Nullable, so an unset preference stays distinct from false. VolumeLevel likewise tells
        /// unset apart from zero.
        /// </summary>
        [DataMember]
        public bool? AskForLanguageEachTime { get; set; }

        [DataMember]
        public double? VolumeLevel { get; set; }
    }
}
