/*
 * Describes one player action as a data contract whose members serialize under the short names id,
 * p_id and type.
 */
using System.Runtime.Serialization;

namespace MelnoDex.Core.Model
{
    [DataContract]
    public class PlayerAction
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "p_id")]
        public int ProgramId { get; set; }

        [DataMember(Name = "type")]
        public PlayerActionType Type { get; set; }
    }
}
