/*
 * Application settings persisted as a data contract: whether notifications show, and the root
 * folder of the video store.
 */
using System.Runtime.Serialization;

namespace MelnoDex.Core.Model
{
    [DataContract]
    public class Settings
    {
        [DataMember]
        public bool DisplayNotifications { get; set; }

        [DataMember]
        public string VideoStoreRoot { get; set; }
    }
}
