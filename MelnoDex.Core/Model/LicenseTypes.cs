using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace MelnoDex.Core.Model
{
    [DataContract]
    public enum LicenseTypes
    {
        [XmlEnum(Name = "0")]
        [EnumMember]
        None,
        [XmlEnum(Name = "1")]
        [EnumMember]
        Vod,
        /// <summary>
        /// Svod is written as "SVOD" by the data contract serialiser but as "2" by
        /// XmlSerializer, so the two formats never agree on this member.
        /// </summary>
        [XmlEnum(Name = "2")]
        [EnumMember(Value = "SVOD")]
        Svod,
        [XmlEnum(Name = "3")]
        [EnumMember]
        Def
    }
}
