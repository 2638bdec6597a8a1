// Back end replacement (stand-in for the servers of the video-rental service that cannot be had): the heartbeat, GET https://<HeartBeatServiceHost>:<port>/<op>/deviceId/<key>/userId/<id>/contentId/<id>/timecode/<s>.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace MelnoDex.Backend;

/// <summary>
/// Sessions per account, device key and title. startPlay and stopPlay answer the header CryptoHelper
/// reads: Base64 of AES-CBC-PKCS7 (key and IV: UTF-8 bytes of HeartBeatKey, HeartBeatIV) of a flat
/// JSON object of strings: status, and for a live session sessionId, question, pingFrequency.
/// pingHeartBeat answers, as the client's PingHeartBeatAsync returns it, the next question in clear
/// (the status when it is not OK). A ping must send back the last question, plain or encrypted.
/// </summary>
public class HeartBeat(Store store)
{
    public const string HeaderName = "SecurityQuadanorHeartBeat";

    private record Session(int ClientId, string DeviceKey, string ContentId, string Id)
    {
        public string Question;
        public DateTime LastPing;
    }

    private readonly List<Session> sessions = new();

    private HeartBeatSettings Settings => store.Data.HeartBeat;

    // Concurrent-use rule: another device of the account holds a live session.
    public bool InUseElsewhere(int clientId, string deviceKey, DateTime now) =>
        sessions.Any(s => s.ClientId == clientId && s.DeviceKey != deviceKey && (now - s.LastPing).TotalSeconds <= Settings.SessionTimeoutSeconds);

    /// <summary>
    /// Runs one operation; null when unknown. The status is returned for the log.
    /// </summary>
    public string Execute(string op, IReadOnlyDictionary<string, string> args, string question, DateTime now, out string status)
    {
        string Arg(string name) => args.TryGetValue(name, out var value) ? value : "";
        status = null;
        if (op is not ("startPlay" or "pingHeartBeat" or "stopPlay"))
            return null;
        sessions.RemoveAll(s => (now - s.LastPing).TotalSeconds > Settings.SessionTimeoutSeconds);
        var account = store.FindAccount(Arg("userId"));
        var session = sessions.FirstOrDefault(s => s.ClientId == account?.ClientId && s.DeviceKey == Arg("deviceId") && s.ContentId == Arg("contentId"));
        status = account == null ? "UNKNOWN_USER"
            : account.Devices.All(d => d.Key != Arg("deviceId")) ? "UNKNOWN_DEVICE"
            : account.Held(now).All(e => e.ProgramId != Arg("contentId")) ? "UNKNOWN_MOVIE"
            : op == "startPlay" ? (InUseElsewhere(account.ClientId, Arg("deviceId"), now) ? "ALREADY_IN_USE" : "OK")
            : session == null ? "NO_SESSION"
            : op == "pingHeartBeat" && question != session.Question && Crypt(question, false) != session.Question ? "BAD_QUESTION"
            : "OK";
        var answer = new Dictionary<string, string> { ["status"] = status };
        if (status == "OK")
        {
            if (int.TryParse(Arg("timecode"), out var timeCode))
                account.TimeCodes[Arg("contentId")] = timeCode;
            sessions.RemoveAll(s => s.ClientId == account.ClientId && s.DeviceKey == Arg("deviceId") && (op != "pingHeartBeat" || s != session));
            if (op == "startPlay")
                sessions.Add(session = new Session(account.ClientId, Arg("deviceId"), Arg("contentId"), Guid.NewGuid().ToString("N")));
            if (op != "stopPlay")
            {
                session.Question = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
                session.LastPing = now;
                answer["sessionId"] = session.Id;
                answer["question"] = session.Question;
                answer["pingFrequency"] = Settings.PingFrequency.ToString();
            }
        }
        if (op == "pingHeartBeat")
            return status == "OK" ? session.Question : status;
        return Crypt(JsonSerializer.Serialize(answer), true);
    }

    // Encrypts text to Base64, or decrypts Base64 to text (null when it is not).
    private string Crypt(string text, bool encrypt)
    {
        try
        {
            using var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(Settings.Key);
            aes.IV = Encoding.UTF8.GetBytes(Settings.IV);
            if (encrypt)
                return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV, PaddingMode.PKCS7));
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), aes.IV, PaddingMode.PKCS7));
        }
        catch (Exception) when (!encrypt)
        {
            return null;
        }
    }
}
