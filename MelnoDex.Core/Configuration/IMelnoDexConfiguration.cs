/*
 * Declares settable service and heartbeat settings (hosts, port, HeartBeatKey, HeartBeatIV and
 * ping frequency), plus an Initialize method for implementations to define.
 */
namespace MelnoDex.Core.Configuration
{
    public interface IMelnoDexConfiguration
    {
        string MelnoDexServiceHost { get; set; }

        string HeartBeatIV { get; set; }

        string HeartBeatKey { get; set; }

        int HeartBeatPingFrequency { get; set; }

        string HeartBeatServiceHost { get; set; }

        int HeartBeatServicePortNumber { get; set; }
        void Initialize();
    }
}
