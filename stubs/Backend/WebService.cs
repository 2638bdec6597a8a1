// Back end replacement (stand-in for the servers of the video-rental service that cannot be had): the web service operations, POST https://<MelnoDexServiceHost>/<op>.
using System.Xml.Linq;

namespace MelnoDex.Backend;

public class WebService(Store store, HeartBeat heartBeat)
{
    private static readonly Dictionary<string, string> LicenceMessages = new()
    {
        ["ADD_DEVICE_TOO_MANY_DEVICES"] = "Vous avez atteint le nombre maximum d'appareils autorisés.",
        ["NO_DEVICE_ID"] = "Cet appareil n'a pas pu être identifié.",
        ["UNKNOWN_MOVIE"] = "Cette vidéo est introuvable.",
        ["NOT_A_SUBSCRIBER"] = "Vous n'êtes pas abonné à ce service.",
        ["ALREADY_IN_USE"] = "Votre compte est déjà en cours d'utilisation sur un autre appareil."
    };

    public static bool Changes(string op) => op.StartsWith("remove") || op is "getLicence" or "updateTimeCode" or "webPlayerTracking" or "errorTracker" or "webPlayerDeleteAction";

    private static XElement El(string name, params object[] content) => new XElement(name, content);

    // Absent rather than empty: empty ArticleId, Duration or URL values break the client's parsers.
    private static XElement Opt(string name, object value) => value == null || value as string == "" ? null : new XElement(name, value);

    private static XElement Done(bool ok) => El("response", El("bl_ok", ok ? 1 : 0));

    /// <summary>
    /// Runs one operation; null when unknown. Logical failures are answers too (bl_ok 0,
    /// id_client 0...): the client turns any non-2xx status into an exception.
    /// </summary>
    public XElement Execute(string op, IReadOnlyDictionary<string, string> args)
    {
        string Arg(string name) => args.TryGetValue(name, out var value) ? value : "";
        var now = DateTime.Now;
        var data = store.Data;
        var account = store.FindAccount(Arg("id_client"));
        var held = account?.Held(now).ToList() ?? new List<Entitlement>();
        switch (op)
        {
            case "checkEmailPassword":
                account = data.Accounts.FirstOrDefault(a => string.Equals(a.Email, Arg("email").Trim(), StringComparison.OrdinalIgnoreCase) && a.Password == Arg("password"));
                return El("response", El("id_client", account?.ClientId ?? 0));
            case "getUserIdFromToken":
                account = data.Accounts.FirstOrDefault(a => a.Tokens.Contains(Arg("token")));
                return El("response", El("id_client", account?.ClientId ?? 0));
            case "getUserMoviesFull":
                return El("VideoItems", held.Where(e => Arg("id_movie") == "" || e.ProgramId == Arg("id_movie"))
                    .Select(e => VideoItem(account, e, store.FindMovie(e.ProgramId), Arg("device_is_mac") == "1")));
            case "getCatalogue":
                return El("catalogue", Arg("str_ids").Split(',').Select(id => store.FindMovie(id.Trim())).Where(m => m != null).Distinct().Select(Film));
            case "getFavoris":
                return El("favoris", account?.Favorites.Select(id => El("favori", El("id_programme", id))));
            case "getRecommandationsForUser":
                return Recommendations(account?.Recommendations.Where(id => held.All(e => e.ProgramId != id)));
            case "getRecommandationsForMovie":
                return Recommendations(store.FindMovie(Arg("idprogramme"))?.Recommendations);
            case "getLicence":
                return Licence(account, held.FirstOrDefault(e => e.ArticleId.ToString() == Arg("id_article")), Arg("device_details").Trim(), Arg("bl_is_streaming") == "1", now);
            case "removeDevice":
                return RemoveDevice(account, Arg("str_id_device"), now);
            case "getPendingDownloads":
                return El("pendingDownloads", account?.PendingDownloads.Select(id => El("p_id", id)));
            case "removePendingDownload":
                return Done(account != null && account.PendingDownloads.Remove(Arg("id_programme")));
            case "removeUserMovie":
                held.Where(e => e.ProgramId == Arg("id_programme")).ToList().ForEach(e => e.Removed = true);
                return Done(held.Any(e => e.Removed));
            case "updateTimeCode":
                if (account == null || store.FindMovie(Arg("id_programme")) == null || !int.TryParse(Arg("timecode"), out var timeCode))
                    return Done(false);
                account.TimeCodes[Arg("id_programme")] = timeCode;
                return Done(true);
            case "webPlayerTracking":
                store.Log(data.Tracking, string.Join(" ", new[] { "id_client", "id_programme", "timecode", "debit", "id_session" }.Select(k => k + "=" + Arg(k))));
                return Done(true);
            case "errorTracker":
                store.Log(data.Reports, Arg("error_json"));
                return Done(true);
            case "webPlayerGetActions":
                return El("actions", account?.Actions.Select(a => El("action", El("id", a.Id), El("p_id", a.ProgramId), El("type", a.Type))));
            case "webPlayerDeleteAction":
                // The request names no account: the action is looked for in every account.
                return Done(data.Accounts.Sum(a => a.Actions.RemoveAll(x => x.Id.ToString() == Arg("id_action"))) > 0);
        }
        return null;
    }

    private static XElement Recommendations(IEnumerable<string> ids) => El("recommandations", ids?.Select(id => El("filminfo", new XAttribute("id", id))));

    private static XElement Film(Movie m) => El("film", new XAttribute("id", m.Id),
        El("titre", m.Title), Opt("url_filmo", m.DetailsUrl), El("resume", m.Resume), El("synopsis", m.Synopsis), El("duree", m.Duration),
        El("annee_production", m.Year), El("scenaristes", m.Scriptwriters), El("acteurs", m.Actors), El("realisateurs", m.Directors),
        El("musiques", m.Music), El("pays", m.Country), El("genre", m.Kinds), Opt("url_affiche_big", m.LargePoster),
        Opt("url_affiche_small", m.SmallPoster), Opt("photo_fiche", m.Picture), Opt("url_ba", m.Trailer),
        Opt("url_1minavant", m.OneMinuteBefore), Opt("url_2minapres", m.TwoMinutesAfter));

    private static XElement VideoItem(Account account, Entitlement e, Movie m, bool isMac)
    {
        var download = isMac && m.DownloadMac != null ? m.DownloadMac : m.Download;
        XElement Sub(string type, string url, string title = null) => url == null ? null : El("VideoItem", new XAttribute("type", type), El("StreamingUri", url), Opt("Title", title));
        return El("VideoItem",
            El("IdProgramme", m.Id), El("ArticleId", e.ArticleId), El("Title", m.Title), El("Duration", m.Duration),
            El("ProductionYear", m.Year), El("Kinds", m.Kinds), El("Country", m.Country), El("Restrictions", m.Restrictions),
            El("Directors", m.Directors), El("Scriptwriters", m.Scriptwriters), El("Music", m.Music), El("Actors", m.Actors),
            El("Resume", m.Resume), El("Synopsis", m.Synopsis), El("KID", m.Kid), El("TimeCode", account.TimeCodes.GetValueOrDefault(m.Id)),
            El("DateAdded", e.PurchaseDate), El("IsFavorite", account.Favorites.Contains(m.Id)), El("IsReadyToPlay", false),
            El("DownloadOK", e.DownloadOk && download != null ? 1 : 0), Opt("CaptionsFontSize", e.CaptionsFontSize),
            Opt("CoverLinkUri", m.DetailsUrl), Opt("PictureUrl", m.Picture), Opt("SmallPosterUrl", m.SmallPoster), Opt("LargePosterUrl", m.LargePoster),
            Opt("TrailerUrl", m.Trailer), Opt("StreamingUri", m.Streaming), Opt("DownloadUri", download),
            El("licenceDetails", El("AnalogOutputProtectionLevel", e.AnalogOpl), El("DigitalOutputProtectionLevel", e.DigitalOpl),
                El("TypeLicence", e.Type), Opt("RentalDurationInHour", e.RentalHours), El("PurchaseDateXSD", e.PurchaseDate), Opt("ExpirationDateXSD", e.ExpirationDate)),
            El("Versions", m.Versions.Select(v => El("Version", El("Name", v)))),
            El("SubVideoItems", Sub("OneMinuteBefeore", m.OneMinuteBefore), Sub("TwoMinutesAfter", m.TwoMinutesAfter), m.Bonuses.Select(b => Sub("Bonus", b.Url, b.Title))));
    }

    /// <summary>
    /// Licence server stand-in: works out which refusal applies, never gives a licence. A new
    /// device (known by device_details only) is registered while under the account's limit; the
    /// device's key and number go back (kept by the client for the heartbeat). Past every check,
    /// NO_DEVICE_ID: only a real licence server can read the device's PlayReady certificate.
    /// </summary>
    private XElement Licence(Account account, Entitlement entitlement, string deviceDetails, bool isStreaming, DateTime now)
    {
        var device = account?.Devices.FirstOrDefault(d => d.Details == deviceDetails);
        var status = account == null ? "NOT_A_SUBSCRIBER"
            : deviceDetails == "" ? "NO_DEVICE_ID"
            : entitlement == null ? "UNKNOWN_MOVIE"
            : entitlement.Type == "SVOD" && !account.IsSubscriber ? "NOT_A_SUBSCRIBER" : null;
        if (status == null && device == null && account.Devices.Count < account.MaxDevices)
        {
            var number = store.Data.Accounts.SelectMany(a => a.Devices).Max(d => (int?)d.Number) + 1 ?? 1;
            account.Devices.Add(device = new Device { Id = $"D-{account.ClientId}-{number}", Details = deviceDetails, Key = "DEVKEY-" + Guid.NewGuid().ToString("N")[..12], Number = number });
        }
        status ??= device == null ? "ADD_DEVICE_TOO_MANY_DEVICES"
            : isStreaming && heartBeat.InUseElsewhere(account.ClientId, device.Key, now) ? "ALREADY_IN_USE" : "NO_DEVICE_ID";
        var answer = El("response", El("bl_ok", 0), El("const_status", status), El("str_message", LicenceMessages[status]),
            El("str_erreur", "Serveur de licences de remplacement : aucune licence n'est délivrée."),
            Opt("device_id", device?.Key), Opt("db_id_device_client", device?.Number), Opt("db_id_evnelin_programme", entitlement?.ProgramId));
        if (status == "ADD_DEVICE_TOO_MANY_DEVICES")
            answer.Add(El("nb_changes_left", account.ChangesLeft(now)), El("next_change_ok", account.NextChange(now).ToString("s")),
                El("liste_devices", account.Devices.Select(d => El("device", El("id", d.Id), El("details", d.Details)))));
        return answer;
    }

    // Read strictly by the client: this element order, explicit end tags (never <x/>).
    private static XElement RemoveDevice(Account account, string deviceId, DateTime now)
    {
        var device = account?.Devices.FirstOrDefault(d => d.Id == deviceId);
        var status = device == null ? "UNKNOW_DEVICE" : account.ChangesLeft(now) == 0 ? "TOO_MANY_CHANGES" : device.HasLicence ? "DEVICE_HAS_LICENCE" : "";
        if (status == "")
        {
            account.Devices.Remove(device);
            account.DeviceChanges.Add(now);
        }
        var error = status switch
        {
            "UNKNOW_DEVICE" => "Appareil inconnu pour ce compte.",
            "TOO_MANY_CHANGES" => "Prochain changement le " + account.NextChange(now).ToString("dd/MM/yyyy") + ".",
            "DEVICE_HAS_LICENCE" => "Un appareil utilise déjà votre licence.",
            _ => ""
        };
        return El("removeDevice", El("bl_ok", status == "" ? 1 : 0), El("str_erreur", error), El("const_status", status));
    }
}
