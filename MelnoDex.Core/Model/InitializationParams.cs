/*
 * Carries player startup data as a data contract with an empty XML namespace. Only the three
 * DataMember properties are serialized.
 */
using System.Runtime.Serialization;

namespace MelnoDex.Core.Model
{
    [DataContract(Namespace = "")]
    public class InitializationParams
    {
        /// <summary>
        /// Lacks DataMember, so data-contract serialization skips it.
        /// </summary>
        public string BonusUrl { get; set; }

        [DataMember(Order = 1, Name = "User")]
        public MelnoDex.Core.Model.UserAppInfo UserInfo { get; set; }

        [DataMember(Order = 3, Name = "VideoItem")]
        public VideoItem Video { get; set; }

        /// <summary>
        /// Order puts VideoType between User and VideoItem, whatever the declaration order.
        /// </summary>
        [DataMember(Order = 2, Name = "VideoType")]
        public VideoType VideoType { get; set; }
    }
}
