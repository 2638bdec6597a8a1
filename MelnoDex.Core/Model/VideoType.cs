/*
 * Video categories for data contract serialisation. Each member has an explicit EnumMember value
 * equal to its name, so renaming a member leaves its serialised text unchanged.
 */
using System.Runtime.Serialization;

namespace MelnoDex.Core.Model
{
    [DataContract]
    public enum VideoType
    {
        [EnumMember(Value = "None")]
        None,
        [EnumMember(Value = "MovieType")]
        MovieType,
        [EnumMember(Value = "BonusType")]
        BonusType,
        [EnumMember(Value = "OneMinuteBeforeType")]
        OneMinuteBeforeType,
        [EnumMember(Value = "TwoMinutesAfterType")]
        TwoMinutesAfterType,
        [EnumMember(Value = "TrailerType")]
        TrailerType
    }
}
