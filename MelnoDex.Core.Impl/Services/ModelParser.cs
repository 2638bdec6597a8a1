/*
 * Converts between XML and the video, catalog, license and player-action models: it reads server
 * replies and a per-video XML layout, and writes that layout back out. Every public method is
 * static, takes a stream from the caller, loads the whole document with XDocument, and then maps
 * elements to properties. Most methods return null, or do nothing, when the stream is null. GetXml
 * and ParseUserMovie(XElement) mirror each other, so element names, the 1/0 DownloadOK encoding
 * and the sub-item type strings must change on both sides together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using MelnoDex.Core.Model;
using MelnoDex.Core.Model.MelnoDexApi;

namespace MelnoDex.Core.Impl.Services
{
    public class ModelParser
    {
        #region Private methods

        /// <summary>
        /// Builds one VideoItem element, or returns null for a null item. Plain properties are
        /// always written, and a null value produces an empty element, which ParseUserMovie reads
        /// back as an empty string. Nullable values and optional sections are added only when
        /// present, so the reader finds no element and leaves those properties null.
        /// </summary>
        private static XElement GetXml(VideoItem videoItem)
        {
            if (videoItem == null)
                return null;

            var xml = new XElement("VideoItem",
                new XElement("IdProgramme", videoItem.Id),
                new XElement("ArticleId", videoItem.ArticleId),
                new XElement("Actors", videoItem.Actors),
                new XElement("TimeCode", videoItem.Bookmark),
                new XElement("Country", videoItem.Country),
                new XElement("Resume", videoItem.Description),
                new XElement("CoverLinkUri", videoItem.DetailsUrl),
                new XElement("Directors", videoItem.Directors),
                new XElement("DownloadUri", videoItem.DownloadUri),
                new XElement("DownloadOK", videoItem.IsDownloadOk ? 1 : 0),
                new XElement("Duration", videoItem.Duration),
                new XElement("IsFavorite", videoItem.IsFavorite),
                new XElement("IsReadyToPlay", videoItem.IsReadyToPlay),
                new XElement("Kinds", videoItem.Kind),
                new XElement("LargePosterUrl", videoItem.LargePosterUrl),
                new XElement("Music", videoItem.Music),
                new XElement("PictureUrl", videoItem.PictureUrl),
                new XElement("ProductionYear", videoItem.ProductionYear),
                new XElement("Restrictions", videoItem.Restrictions),
                new XElement("Scriptwriters", videoItem.Scriptwriter),
                new XElement("SmallPosterUrl", videoItem.SmallPosterUrl),
                new XElement("State", videoItem.State),
                new XElement("StreamingUri", videoItem.StreamingUri),
                new XElement("Synopsis", videoItem.Synopsis),
                new XElement("Title", videoItem.Title),
                new XElement("TrailerUrl", videoItem.TrailerUrl)
                );

            // XElement writes the DateTime in XML date-time form, and ParseUserMovie parses that
            // text back with DateTime.Parse.
            if (videoItem.DateDownloaded.HasValue)
                xml.Add(new XElement("DateDownloaded", videoItem.DateDownloaded));

            if (videoItem.DateAdded.HasValue)
                xml.Add(new XElement("DateAdded", videoItem.DateAdded));

            if (videoItem.KID.HasValue)
                xml.Add(new XElement("KID", videoItem.KID));

            if (videoItem.ProgressValue.HasValue)
                xml.Add(new XElement("ProgressValue", videoItem.ProgressValue));

            // The reader appends "px" when the value lacks it, so "18" written here comes back as
            // "18px".
            if (videoItem.CaptionsFontSize != null)
                xml.Add(new XElement("CaptionsFontSize", videoItem.CaptionsFontSize));

            // The section name licenceDetails and the tags ending in XSD are the exact names
            // ParseUserMovie looks up.
            if (videoItem.LicenseDetails != null)
            {
                var licenceDetails = new XElement("licenceDetails",
                    new XElement("AnalogOutputProtectionLevel", videoItem.LicenseDetails.AnalogOutputProtectionLevel),
                    new XElement("DigitalOutputProtectionLevel", videoItem.LicenseDetails.DigitalOutputProtectionLevel),
                    new XElement("PurchaseDateXSD", videoItem.LicenseDetails.PurchasedDate),
                    new XElement("RentalDurationInHour", videoItem.LicenseDetails.RentalDuration));

                // A LicenseType other than these three writes no TypeLicence element, and the
                // reader then leaves LicenseType unset.
                switch (videoItem.LicenseDetails.LicenseType)
                {
                    case LicenseTypes.Vod:
                        licenceDetails.Add(new XElement("TypeLicence", "VOD"));
                        break;
                    case LicenseTypes.Svod:
                        licenceDetails.Add(new XElement("TypeLicence", "SVOD"));
                        break;
                    case LicenseTypes.Def:
                        licenceDetails.Add(new XElement("TypeLicence", "DEF"));
                        break;
                }

                if (videoItem.LicenseDetails.ExpirationDate.HasValue)
                    licenceDetails.Add(new XElement("ExpirationDateXSD", videoItem.LicenseDetails.ExpirationDate));

                if (videoItem.LicenseDetails.PurchasedDate.HasValue)
                    licenceDetails.Add(new XElement("PurchaseDateXSD", videoItem.LicenseDetails.PurchasedDate));

                xml.Add(licenceDetails);
            }

            // Only each version's Name is kept.
            if (videoItem.Versions != null)
            {
                xml.Add(new XElement("Versions",
                    from version in videoItem.Versions
                    select new XElement("Version",
                        new XElement("Name", version.Name))));
            }

            // SubVideoItems is added even when it is empty, so reading the result back always
            // gives a non-null Bonuses list, possibly empty.
            var subVideoItems = new XElement("SubVideoItems");
            // ParseUserMovie compares the type attribute strings exactly, so "OneMinuteBefeore"
            // must be spelled the same way in both methods.
            if (videoItem.OneMinuteBeforeUrl != null)
                subVideoItems.Add(new XElement("VideoItem",
                        new XAttribute("type", "OneMinuteBefeore"),
                        new XElement("StreamingUri", videoItem.OneMinuteBeforeUrl)));

            if (videoItem.TwoMinutesAfterUrl != null)
                subVideoItems.Add(new XElement("VideoItem",
                        new XAttribute("type", "TwoMinutesAfter"),
                        new XElement("StreamingUri", videoItem.TwoMinutesAfterUrl)));

            if (videoItem.Bonuses != null)
            {
                // Each bonus becomes its own VideoItem child with type Bonus, with Uri stored as
                // StreamingUri and Name stored as Title.
                subVideoItems.Add(from bonus in videoItem.Bonuses select new XElement("VideoItem",
                        new XAttribute("type", "Bonus"),
                        new XElement("StreamingUri", bonus.Uri),
                        new XElement("Title", bonus.Name)));
            }

            xml.Add(subVideoItems);
            return xml;
        }

        #endregion

        #region Public parsing methods

        /// <summary>
        /// Updates existing items in place from a document of film elements, matching each film's
        /// id attribute against VideoItem.Id. Films with no id, or with no matching item, are
        /// skipped, and no item is added or removed. Text fields are overwritten without a check,
        /// so a film that lacks titre sets Title to null. URL fields are replaced only when their
        /// element has text.
        /// </summary>
        public static void ParseAndMergeCatalog(Stream stream, IEnumerable<VideoItem> videos)
        {
            if (stream == null)
                return;

            var document = XDocument.Load(stream);
            // Only direct children of the root named film are read; film elements nested deeper
            // are ignored.
            var films = document.Root.Elements("film");

            foreach (var film in films)
            {
                var id = (string)film.Attribute("id");
                if (string.IsNullOrEmpty(id))
                    continue;
                // A linear search per film, so the cost is films times items; when several items
                // share an id, only the first is updated.
                var video = videos.FirstOrDefault(c => c.Id == id);
                if (video != null)
                {
                    var url_filmo = (string)film.Element("url_filmo");
                    if (!string.IsNullOrEmpty(url_filmo))
                    {
                        // new Uri throws UriFormatException on text that is not an absolute URI,
                        // which ends the merge with earlier films already applied.
                        video.DetailsUrl = new Uri(url_filmo);
                    }
                    video.Title = (string)film.Element("titre");
                    video.Description = (string)film.Element("resume");
                    video.Synopsis = (string)film.Element("synopsis");
                    // The non-nullable double cast throws when duree is missing or not a number,
                    // so every matched film has to carry it.
                    video.Duration = (double)film.Element("duree");
                    video.ProductionYear = (string)film.Element("annee_production");
                    video.Scriptwriter = (string)film.Element("scenaristes");
                    video.Actors = (string)film.Element("acteurs");
                    var url_affiche_big = (string)film.Element("url_affiche_big");
                    if (!string.IsNullOrEmpty(url_affiche_big))
                    {
                        video.LargePosterUrl = new Uri(url_affiche_big);
                    }
                    var url_affiche_small = (string)film.Element("url_affiche_small");
                    if (!string.IsNullOrEmpty(url_affiche_small))
                    {
                        video.SmallPosterUrl = new Uri(url_affiche_small);
                    }
                    var url_ba = (string)film.Element("url_ba");
                    if (!string.IsNullOrEmpty(url_ba))
                    {
                        video.TrailerUrl = new Uri(url_ba);
                    }
                    var url_1minavant = (string)film.Element("url_1minavant");
                    if (!string.IsNullOrEmpty(url_1minavant))
                    {
                        video.OneMinuteBeforeUrl = new Uri(url_1minavant);
                    }
                    var url_2minapres = (string)film.Element("url_2minapres");
                    if (!string.IsNullOrEmpty(url_2minapres))
                    {
                        video.TwoMinutesAfterUrl = new Uri(url_2minapres);
                    }
                    var photo_fiche = (string)film.Element("photo_fiche");
                    if (!string.IsNullOrEmpty(photo_fiche))
                    {
                        video.PictureUrl = new Uri(photo_fiche);
                    }
                    video.Country = (string)film.Element("pays");
                    video.Directors = (string)film.Element("realisateurs");
                    video.Kind = (string)film.Element("genre");
                    video.Music = (string)film.Element("musiques");
                }
            }
        }

        /// <summary>
        /// Creates a new list with one item per film element, in document order. Unlike
        /// ParseAndMergeCatalog, it keeps films with no id attribute, giving those items a null Id.
        /// Every item gets the caller's isFavorite value.
        /// </summary>
        public static List<VideoItem> ParseCatalog(Stream stream, bool isFavorite)
        {
            if (stream == null)
                return null;

            var items = new List<VideoItem>();

            var document = XDocument.Load(stream);
            var films = document.Root.Elements("film");

            foreach (var film in films)
            {
                var item = new VideoItem();
                item.Id = (string)film.Attribute("id");
                var url_filmo = (string)film.Element("url_filmo");
                if (!string.IsNullOrEmpty(url_filmo))
                {
                    // As in the merge, a non-absolute URL makes new Uri throw and stops the whole
                    // parse.
                    item.DetailsUrl = new Uri(url_filmo);
                }
                item.Title = (string)film.Element("titre");
                item.Description = (string)film.Element("resume");
                item.Synopsis = (string)film.Element("synopsis");
                // Same rule as the merge: a missing or non-numeric duree element makes this cast
                // throw.
                item.Duration = (double)film.Element("duree");
                item.ProductionYear = (string)film.Element("annee_production");
                item.Scriptwriter = (string)film.Element("scenaristes");
                item.Actors = (string)film.Element("acteurs");
                var url_affiche_big = (string)film.Element("url_affiche_big");
                if (!string.IsNullOrEmpty(url_affiche_big))
                {
                    item.LargePosterUrl = new Uri(url_affiche_big);
                }
                var url_affiche_small = (string)film.Element("url_affiche_small");
                if (!string.IsNullOrEmpty(url_affiche_small))
                {
                    item.SmallPosterUrl = new Uri(url_affiche_small);
                }
                var url_ba = (string)film.Element("url_ba");
                if (!string.IsNullOrEmpty(url_ba))
                {
                    item.TrailerUrl = new Uri(url_ba);
                }
                var url_1minavant = (string)film.Element("url_1minavant");
                if (!string.IsNullOrEmpty(url_1minavant))
                {
                    item.OneMinuteBeforeUrl = new Uri(url_1minavant);
                }
                var url_2minapres = (string)film.Element("url_2minapres");
                if (!string.IsNullOrEmpty(url_2minapres))
                {
                    item.TwoMinutesAfterUrl = new Uri(url_2minapres);
                }
                var photo_fiche = (string)film.Element("photo_fiche");
                if (!string.IsNullOrEmpty(photo_fiche))
                {
                    item.PictureUrl = new Uri(photo_fiche);
                }
                item.Country = (string)film.Element("pays");
                item.Directors = (string)film.Element("realisateurs");
                item.Kind = (string)film.Element("genre");
                item.Music = (string)film.Element("musiques");
                item.IsFavorite = isFavorite;

                items.Add(item);
            }

            return items;
        }

        /// <summary>
        /// Returns -1 for a null stream. Otherwise it returns the id_client value under the root,
        /// or 0 when there is no root or no id_client element, so -1 and 0 mark different outcomes.
        /// </summary>
        public static int ParseCheckEmailPasswordResponse(Stream resultStream)
        {
            if (resultStream == null)
                return -1;

            var document = XDocument.Load(resultStream);
            if (document.Root == null)
                return 0;

            // The int? cast gives null for a missing element, which GetValueOrDefault turns into
            // 0; text that is not an integer makes the cast throw.
            return ((int?)document.Root.Element("id_client")).GetValueOrDefault();
        }

        /// <summary>
        /// Collects the text of every id_programme element at any depth below the root, in document
        /// order, keeping duplicates.
        /// </summary>
        public static IEnumerable<string> ParseFavoritesResponse(Stream resultStream)
        {
            if (resultStream == null)
                return null;

            var document = XDocument.Load(resultStream);
            var favorites = new List<string>();
            foreach (var x in document.Root.Descendants("id_programme"))
            {
                favorites.Add(x.Value);
            }

            return favorites;
        }

        /// <summary>
        /// Reads start-up parameters: the video type, a bonus URL only for bonus videos, optional
        /// user info, and an optional embedded VideoItem in the same layout GetXml writes.
        /// </summary>
        public static InitializationParams ParseInitializationParams(Stream stream)
        {
            if (stream == null)
                return null;

            var document = XDocument.Load(stream);

            var root = document.Root;

            var initParams = new InitializationParams();

            VideoType videoType;
            // Parsing ignores case, so "bonustype" matches BonusType; missing or unknown text
            // leaves VideoType at the value the new object starts with.
            if (Enum.TryParse((string)root.Element("VideoType"), true, out videoType))
                initParams.VideoType = videoType;

            if (initParams.VideoType == VideoType.BonusType)
                initParams.BonusUrl = (string)root.Element("BonusUrl");

            var user = root.Element("User");
            if (user != null)
            {
                // ClientId uses a non-nullable int cast, so a User element without a numeric
                // ClientId throws.
                initParams.UserInfo = new UserAppInfo
                    {
                        ClientId = (int)user.Element("ClientId"),
                        DeviceDetails = (string)user.Element("DeviceDetails")
                    };
            }

            var vod = root.Element("VideoItem");
            if (vod != null)
            {
                initParams.Video = ParseUserMovie(vod);
            }

            return initParams;
        }

        /// <summary>
        /// Maps a license server reply onto GetLicenseResponse and adds the device-limit details
        /// only for one status value.
        /// </summary>
        public static GetLicenseResponse ParseLicenseResponse(Stream resultStream)
        {
            if (resultStream == null)
                return null;

            GetLicenseResponse licenseResponse = new GetLicenseResponse();

            XDocument document = XDocument.Load(resultStream);

            var isSuccess = (string)document.Root.Element("bl_ok");
            // Only the exact text "1" means success; "true", " 1" or a missing bl_ok all give
            // false.
            licenseResponse.IsSuccess = (isSuccess == "1");
            licenseResponse.Status = (string)document.Root.Element("const_status");
            licenseResponse.DeviceKey = (string)document.Root.Element("device_id");

            licenseResponse.Message = (string)document.Root.Element("str_message");
            // str_erreur is used only when str_message is missing or empty.
            if (string.IsNullOrEmpty(licenseResponse.Message))
                licenseResponse.Message = (string)document.Root.Element("str_erreur");

            var deviceId = (string)document.Root.Element("db_id_device_client");
            int deviceIdValue;
            // DeviceId is set only when the text is a valid integer; otherwise it keeps whatever
            // value the new response object holds.
            if (!string.IsNullOrEmpty(deviceId) && int.TryParse(deviceId, out deviceIdValue))
            {
                licenseResponse.DeviceId = deviceIdValue;
            }

            var evnelinProgramId = (string)document.Root.Element("db_id_evnelin_programme");
            int evnelinPrograIdValue;
            // Same rule as DeviceId: the program id is stored only when db_id_evnelin_programme
            // parses as an integer.
            if (!string.IsNullOrEmpty(evnelinProgramId) && int.TryParse(evnelinProgramId, out evnelinPrograIdValue))
            {
                licenseResponse.AtawadProgramId = evnelinPrograIdValue;
            }

            licenseResponse.License = (string)document.Root.Element("str_licence");

            // nb_changes_left, next_change_ok and liste_devices are read only for this status and
            // ignored for any other, even when present.
            if (licenseResponse.Status == "ADD_DEVICE_TOO_MANY_DEVICES")
            {
                int changesLeftCount;
                // For example, <nb_changes_left>2</nb_changes_left> sets ChangesLeftCount to 2,
                // while missing or non-numeric text leaves it unset.
                if (document.Root.Element("nb_changes_left") != null && int.TryParse((string)document.Root.Element("nb_changes_left"), out changesLeftCount))
                {
                    licenseResponse.ChangesLeftCount = changesLeftCount;
                }

                DateTime nextChange;
                // DateTime.TryParse reads the text with the current culture; text it cannot read
                // leaves NextChange unset instead of throwing.
                if (document.Root.Element("next_change_ok") != null && DateTime.TryParse((string)document.Root.Element("next_change_ok"), out nextChange))
                {
                    licenseResponse.NextChange = nextChange;
                }

                if (document.Root.Element("liste_devices") != null)
                {
                    // Every child of liste_devices becomes a Device whatever its element name; a
                    // missing id or details child gives a null field.
                    foreach (var element in document.Root.Element("liste_devices").Elements())
                    {

                        Device device = new Device
                            {
                                Id = (string)element.Element("id"),
                                Details = (string)element.Element("details")
                            };
                        licenseResponse.Devices.Add(device);
                    }
                }
            }

            return licenseResponse;
        }

        /// <summary>
        /// Returns the text of each p_id element directly under the root, in order; an empty p_id
        /// yields an empty string.
        /// </summary>
        public static List<string> ParsePendingDownloads(Stream resultStream)
        {
            if (resultStream == null)
                return null;

            XDocument document = XDocument.Load(resultStream);
            var items = new List<string>();
            foreach (var x in document.Root.Elements("p_id"))
            {
                items.Add((string)x);
            }

            return items;
        }

        /// <summary>
        /// Returns the id attribute of every filminfo element at any depth; each filminfo needs
        /// that attribute, because its Value is read directly.
        /// </summary>
        public static IEnumerable<string> ParseRecommendationsResponse(Stream resultStream)
        {
            if (resultStream == null)
                return null;

            XDocument document = XDocument.Load(resultStream);
            var items = new List<string>();
            foreach (var filminfo in document.Root.Descendants("filminfo"))
            {
                items.Add(filminfo.Attribute("id").Value);
            }

            return items;
        }

        /// <summary>
        /// Parses each direct VideoItem child of the root, which is the layout the collection
        /// overload of WriteXml produces.
        /// </summary>
        public static IList<VideoItem> ParseUserMoviesResponse(Stream resultStream)
        {
            if (resultStream == null)
                return null;

            var videoItems = new List<VideoItem>();
            XDocument document = XDocument.Load(resultStream);
            var videoElements = document.Root.Elements("VideoItem");
            foreach (var videoElement in videoElements)
            {
                var videoItem = ParseUserMovie(videoElement);
                videoItems.Add(videoItem);
            }

            return videoItems;
        }

        /// <summary>
        /// Reads the layout GetXml writes, and also accepts bonuses given as a list of url
        /// elements. Missing elements leave properties null, zero or false. Duration is the
        /// exception: its non-nullable cast needs a numeric Duration element.
        /// </summary>
        public static VideoItem ParseUserMovie(System.Xml.Linq.XElement videoElement)
        {
            if (videoElement == null)
                return null;

            var videoItem = new VideoItem();
            videoItem.Id = (string)videoElement.Element("IdProgramme");
            // A missing ArticleId becomes 0.
            videoItem.ArticleId = ((int?)videoElement.Element("ArticleId")).GetValueOrDefault();
            videoItem.Duration = (double)videoElement.Element("Duration");
            videoItem.ProductionYear = (string)videoElement.Element("ProductionYear");
            videoItem.Kind = (string)videoElement.Element("Kinds");
            videoItem.Country = (string)videoElement.Element("Country");
            videoItem.Restrictions = (string)videoElement.Element("Restrictions");
            videoItem.Directors = (string)videoElement.Element("Directors");
            videoItem.Scriptwriter = (string)videoElement.Element("Scriptwriters");
            videoItem.Music = (string)videoElement.Element("Music");
            videoItem.Actors = (string)videoElement.Element("Actors");
            videoItem.Description = (string)videoElement.Element("Resume");
            videoItem.Synopsis = (string)videoElement.Element("Synopsis");
            videoItem.Title = (string)videoElement.Element("Title");
            // The Guid? cast yields null when KID is absent and throws on text that is not a GUID.
            videoItem.KID = (Guid?)videoElement.Element("KID");

            var state = (string)videoElement.Element("State");
            DownloadState downloadState;
            if (!string.IsNullOrEmpty(state))
            {
                // This Enum.TryParse overload matches case-sensitively, and an unknown name leaves
                // State unchanged.
                if (Enum.TryParse(state, out downloadState))
                    videoItem.State = downloadState;
            }

            var dateDownloaded = (string)videoElement.Element("DateDownloaded");
            if (!string.IsNullOrEmpty(dateDownloaded))
                videoItem.DateDownloaded = DateTime.Parse(dateDownloaded);

            int timeCode;
            // Bookmark is set only when TimeCode is a whole number; empty or other text leaves it
            // unchanged.
            if (int.TryParse((string)videoElement.Element("TimeCode"), out timeCode))
                videoItem.Bookmark = timeCode;
            videoItem.DateAdded = (DateTime?)videoElement.Element("DateAdded");
            videoItem.ProgressValue = (int?)videoElement.Element("ProgressValue");
            // The bool? cast accepts XML boolean text such as true, false, 1 or 0; a missing
            // element gives false.
            videoItem.IsFavorite = (bool?)videoElement.Element("IsFavorite") ?? false;
            videoItem.IsReadyToPlay = (bool?)videoElement.Element("IsReadyToPlay") ?? false;
            // A missing element casts to null, and null == 1 is false, so only an explicit 1 marks
            // the download as done.
            videoItem.IsDownloadOk = (int?)videoElement.Element("DownloadOK") == 1;
            videoItem.CaptionsFontSize = (string)videoElement.Element("CaptionsFontSize");
            // Ensures a pixel unit: "18" becomes "18px", and "18px" stays as it is.
            if (videoItem.CaptionsFontSize != null && !videoItem.CaptionsFontSize.EndsWith("px"))
            {
                videoItem.CaptionsFontSize += "px";
            }

            var trailerUrl = (string)videoElement.Element("TrailerUrl");
            if (!string.IsNullOrEmpty(trailerUrl))
            {
                Uri uri;
                // TryCreate with UriKind.Absolute drops relative or malformed text without error,
                // so a bad stored URL simply leaves the property unset; the same rule holds for
                // each URL below.
                if (Uri.TryCreate(trailerUrl, UriKind.Absolute, out uri))
                    videoItem.TrailerUrl = uri;
            }

            var picture=(string)videoElement.Element("PictureUrl");
            if (!string.IsNullOrEmpty(picture))
            {
                Uri uri;
                if (Uri.TryCreate(picture, UriKind.Absolute, out uri))
                    videoItem.PictureUrl = uri;
            }

            var coverlink = (string)videoElement.Element("CoverLinkUri");
            if (!string.IsNullOrEmpty(coverlink))
            {
                Uri uri;
                if (Uri.TryCreate(coverlink, UriKind.Absolute, out uri))
                    videoItem.DetailsUrl = uri;
            }

            var download = (string)videoElement.Element("DownloadUri");
            if (!string.IsNullOrEmpty(download))
            {
                Uri uri;
                if (Uri.TryCreate(download, UriKind.Absolute, out uri))
                    videoItem.DownloadUri = uri;
            }

            var streaming = (string)videoElement.Element("StreamingUri");
            if (!string.IsNullOrEmpty(streaming))
            {
                Uri uri;
                if (Uri.TryCreate(streaming, UriKind.Absolute, out uri))
                    videoItem.StreamingUri = uri;
            }

            var smallPoster = (string)videoElement.Element("SmallPosterUrl");
            if (!string.IsNullOrEmpty(smallPoster))
            {
                Uri uri;
                if (Uri.TryCreate(smallPoster, UriKind.Absolute, out uri))
                    videoItem.SmallPosterUrl = uri;
            }

            var largePoster = (string)videoElement.Element("LargePosterUrl");
            if (!string.IsNullOrEmpty(largePoster))
            {
                Uri uri;
                if (Uri.TryCreate(largePoster, UriKind.Absolute, out uri))
                    videoItem.LargePosterUrl = uri;
            }

            var licenseDetailsElement = videoElement.Element("licenceDetails");
            if (licenseDetailsElement != null)
            {
                // The license object is created whenever the section exists, even if it is empty.
                videoItem.LicenseDetails = new LicenseDetails();
                videoItem.LicenseDetails.AnalogOutputProtectionLevel = (string)licenseDetailsElement.Element("AnalogOutputProtectionLevel");
                videoItem.LicenseDetails.DigitalOutputProtectionLevel = (string)licenseDetailsElement.Element("DigitalOutputProtectionLevel");
                var rentalDurationInHourOfDay = (string)licenseDetailsElement.Element("RentalDurationInHour");
                int intValue;
                // Applied only when the text parses as an integer, then read again through the
                // int? cast, which gives the same number.
                if (!string.IsNullOrEmpty(rentalDurationInHourOfDay) && int.TryParse(rentalDurationInHourOfDay, out intValue))
                {
                    videoItem.LicenseDetails.RentalDuration = (int?)licenseDetailsElement.Element("RentalDurationInHour");
                }
                videoItem.LicenseDetails.PurchasedDate = (DateTime?)licenseDetailsElement.Element("PurchaseDateXSD");
                videoItem.LicenseDetails.ExpirationDate = (DateTime?)licenseDetailsElement.Element("ExpirationDateXSD");

                var type = (string)licenseDetailsElement.Element("TypeLicence");
                // Matching is exact and case-sensitive, so "vod" or any other value leaves
                // LicenseType unset.
                switch (type)
                {
                    case "VOD":
                        videoItem.LicenseDetails.LicenseType = LicenseTypes.Vod;
                        break;
                    case "SVOD":
                        videoItem.LicenseDetails.LicenseType = LicenseTypes.Svod;
                        break;
                    case "DEF":
                        videoItem.LicenseDetails.LicenseType = LicenseTypes.Def;
                        break;
                }
            }

            var versions = videoElement.Element("Versions");
            if (versions != null)
            {
                // A Versions element with no Version children still yields an empty, non-null
                // list.
                videoItem.Versions = new List<Model.Version>();
                foreach (var versionElement in versions.Elements("Version"))
                {
                    var version = new Model.Version
                    {
                        Name = (string)versionElement.Element("Name")
                    };
                    videoItem.Versions.Add(version);
                }
            }

            var subVideoItems = videoElement.Element("SubVideoItems");
            if (subVideoItems != null)
            {
                // Bonuses is replaced with a new list whenever SubVideoItems exists, even an empty
                // one.
                videoItem.Bonuses = new List<Bonus>();
                foreach (var subVideoItem in subVideoItems.Elements("VideoItem"))
                {
                    var url = (string)subVideoItem.Element("StreamingUri");
                    if (!string.IsNullOrEmpty(url))
                    {
                        Uri uri;
                        // Sub-items without an absolute StreamingUri are skipped whatever their
                        // type.
                        if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                        {
                            var type = (string)subVideoItem.Attribute("type");
                            // Types are compared exactly; an unknown type is ignored, and a
                            // repeated minute-clip type is overwritten by the later entry.
                            if (type == "OneMinuteBefeore")
                                videoItem.OneMinuteBeforeUrl = uri;
                            if (type == "TwoMinutesAfter")
                                videoItem.TwoMinutesAfterUrl = uri;
                            if (type == "Bonus")
                            {
                                var bonus = new Bonus
                                {
                                    Uri = uri,
                                    Name = (string)subVideoItem.Element("Title")
                                };
                                videoItem.Bonuses.Add(bonus);
                            }
                        }
                    }

                }
            }

            // This url-list layout is read after SubVideoItems, and when present it replaces any
            // bonuses collected there.
            var bonuses = videoElement.Element("bonuses");
            if (bonuses != null)
            {
                videoItem.Bonuses = new List<Bonus>();
                // Names count only accepted URLs: with three url elements where the second is not
                // absolute, the names are "Bonus 1" and "Bonus 2".
                int index = 1;
                foreach (var urlElement in bonuses.Elements("url"))
                {
                    var url = (string)urlElement;
                    if (!string.IsNullOrEmpty(url))
                    {
                        Uri uri;
                        if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                        {
                            var bonus = new Bonus
                                {
                                    Uri = uri,
                                    Name = string.Format("Bonus {0}", index++)
                                };
                            videoItem.Bonuses.Add(bonus);
                        }
                    }
                }
            }
            return videoItem;
        }

        /// <summary>
        /// Loads the stream and parses its root element as a single VideoItem.
        /// </summary>
        public static VideoItem ParseUserMovie(Stream stream)
        {
            if (stream == null)
                return null;

            XDocument document = XDocument.Load(stream);
            if (document != null)
                return ParseUserMovie(document.Root);

            return null;
        }

        /// <summary>
        /// Writes one item as the document root. XmlWriter.Create with default settings leaves the
        /// stream open when the writer is disposed, and disposing it flushes the XML, so the caller
        /// still owns the stream.
        /// </summary>
        public static void WriteXml(Stream stream, VideoItem videoItem)
        {
            if (stream == null)
                return;

            var document = new XDocument(GetXml(videoItem));

            using (var xw = XmlWriter.Create(stream))
            {
                document.WriteTo(xw);
            }
        }

        /// <summary>
        /// Writes a VideoItems root with one child per item, using GetXml. The sequence is
        /// enumerated once while the document is built, and XElement ignores null content, so null
        /// items add nothing.
        /// </summary>
        public static void WriteXml(Stream stream, IEnumerable<VideoItem> videos)
        {
            if (stream == null)
                return;

            var document = new XDocument(
                new XElement("VideoItems",
                             from video in videos
                             select GetXml(video)
                    )
                );

            using (var xw = XmlWriter.Create(stream))
            {
                document.WriteTo(xw);
            }
        }

        /// <summary>
        /// Reads every action element at any depth. A missing id or p_id becomes 0, and each action
        /// must have a type child, because its Value is read directly.
        /// </summary>
        public static IList<PlayerAction> ParsePlayerActionsResponse(Stream resultStream)
        {
            if (resultStream == null)
                return null;

            XDocument document = XDocument.Load(resultStream);

            var items = new List<PlayerAction>();
            foreach (var actionElement in document.Root.Descendants("action"))
            {
                var playerAction = new PlayerAction
                    {
                        Id = ((int?)actionElement.Element("id")).GetValueOrDefault(),
                        ProgramId = ((int?)actionElement.Element("p_id")).GetValueOrDefault(),
                    };

                // Any type text other than DOWNLOAD, including PLAY in another letter case, stays
                // Play.
                PlayerActionType type = PlayerActionType.Play;
                switch (actionElement.Element("type").Value)
                {
                    case "DOWNLOAD":
                        type = PlayerActionType.Download;
                        break;
                    case "PLAY":
                        type = PlayerActionType.Play;
                        break;
                }
                playerAction.Type = type;
                items.Add(playerAction);
            }

            return items;
        }
        #endregion
    }
}
