/*
 * Describes one video record for data-contract serialization, together with the small types it
 * holds. Most VideoItem properties use a backing field and a setter that raises a change
 * notification through NotifyingObject only when the new value differs, so bound views refresh;
 * auto-properties such as Bookmark, DateAdded, Quality, DownloadUri and KID change silently. Only
 * members marked DataMember take part in the data contract, and their Name and Order fix the
 * element names and sequence. A Name can therefore differ from its property, and changing one
 * changes the stored format. KID reaches XML as a string attribute through KIDString.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using MelnoDex.Core.Model.MelnoDexApi;
using NExtensions.ViewModel;
using System.Xml.Serialization;

namespace MelnoDex.Core.Model
{
    /// <summary>
    /// A member with no Order sorts before all ordered ones, alphabetically by its data member
    /// name; ordered members then follow by Order, with ties broken by name. For example,
    /// ArticleId, CaptionsFontSize and DateAdded come first, Id (8) precedes DetailsUrl (9), and
    /// Restrictions precedes StreamingUri because both use Order 30. DataContractSerializer expects
    /// this sequence on reading, and an element found out of place is treated as unknown, so its
    /// member keeps its default.
    /// </summary>
    [DataContract(Namespace="")]
    public class VideoItem : NotifyingObject
    {
        /// <summary>
        /// Versions starts empty for items built in code, but DataContractSerializer creates
        /// instances without running this constructor, so a deserialized item with no Versions
        /// element has null there. Bonuses is never initialized here.
        /// </summary>
        public VideoItem()
        {
            Versions = new List<Version>();
        }
        private string actors;

        [DataMember(Name = "Actors", Order = 18)]
        public string Actors
        {
            get { return actors; }
            set
            {
                // The inequality guard means assigning the same text again, or null over null,
                // raises no notification; string comparison is by value and case-sensitive.
                if (actors != value)
                {
                    actors = value;
                    this.RaisePropertyChanged(n => n.Actors);
                }
            }
        }

        private int articleId;

        [DataMember(Name = "ArticleId")]
        public int ArticleId
        {
            get { return articleId; }
            set
            {
                if (articleId != value)
                {
                    articleId = value;
                    this.RaisePropertyChanged(n => n.ArticleId);
                }
            }
        }

        /// <summary>
        /// Bookmark has no DataMember, so it is not in the data contract and raises no notification
        /// when set.
        /// </summary>
        public int Bookmark { get; set; }

        private string country;

        /// <summary>
        /// The element is named Countries while the property is Country; renaming the property
        /// keeps the format, but changing Name does not.
        /// </summary>
        [DataMember(Name = "Countries", Order = 25)]
        public string Country
        {
            get { return country; }
            set
            {
                if (country != value)
                {
                    country = value;
                    this.RaisePropertyChanged(n => n.Country);
                }
            }
        }

        [DataMember(Name = "DateAdded")]
        public DateTime? DateAdded { get; set; }

        [DataMember]
        public DateTime? DateDownloaded { get; set; }

        private string description;

        /// <summary>
        /// Description is stored under the element name Resume.
        /// </summary>
        [DataMember(Name = "Resume", Order = 11)]
        public string Description
        {
            get { return description; }
            set
            {
                if (description != value)
                {
                    description = value;
                    this.RaisePropertyChanged(n => n.Description);
                }
            }
        }

        private Uri detailsUrl;

        [DataMember(Name = "DetailsUrl", Order = 9)]
        public Uri DetailsUrl
        {
            get { return detailsUrl; }
            set
            {
                // Uri overloads the inequality operator to compare by value, so assigning a new
                // but equal Uri instance raises nothing.
                if (detailsUrl != value)
                {
                    detailsUrl = value;
                    this.RaisePropertyChanged(n => n.DetailsUrl);
                }
            }
        }

        private string directors;

        [DataMember(Name = "Directors", Order = 26)]
        public string Directors
        {
            get { return directors; }
            set
            {
                if (directors != value)
                {
                    directors = value;
                    this.RaisePropertyChanged(n => n.Directors);
                }
            }
        }

        private double duration;

        [DataMember(Name = "Duration", Order = 12)]
        public double Duration
        {
            get { return duration; }
            set
            {
                // Once NaN is stored, every assignment raises a notification, because NaN compares
                // unequal even to itself.
                if (duration != value)
                {
                    duration = value;
                    this.RaisePropertyChanged(n => n.Duration);
                }
            }
        }

        private string id;

        [DataMember(Name = "Id", Order = 8)]
        public string Id
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                    this.RaisePropertyChanged(n => n.Id);
                }
            }
        }

        private bool isFavorite;

        [DataMember(Name = "IsFavorite")]
        public bool IsFavorite
        {
            get { return isFavorite; }
            set
            {
                if (isFavorite != value)
                {
                    isFavorite = value;
                    this.RaisePropertyChanged(n => n.IsFavorite);
                }
            }
        }

        private bool isReadyToPlay;

        [DataMember(Name = "IsReadyToPlay")]
        public bool IsReadyToPlay
        {
            get { return isReadyToPlay; }
            set
            {
                if (isReadyToPlay != value)
                {
                    isReadyToPlay = value;
                    this.RaisePropertyChanged(n => n.IsReadyToPlay);
                }
            }
        }

        private bool isDownloadOk;

        /// <summary>
        /// The element name DownloadOK differs from the property name IsDownloadOk.
        /// </summary>
        [DataMember(Name = "DownloadOK")]
        public bool IsDownloadOk
        {
            get { return isDownloadOk; }
            set
            {
                if (isDownloadOk != value)
                {
                    isDownloadOk = value;
                    this.RaisePropertyChanged(n => n.IsDownloadOk);
                }
            }
        }

        private string captionsFontSize;

        [DataMember(Name = "CaptionsFontSize")]
        public string CaptionsFontSize
        {
            get { return captionsFontSize; }
            set
            {
                if (captionsFontSize != value)
                {
                    captionsFontSize = value;
                    this.RaisePropertyChanged(n => n.CaptionsFontSize);
                }
            }
        }

        private string kind;

        [DataMember(Name = "Kinds", Order = 27)]
        public string Kind
        {
            get { return kind; }
            set
            {
                if (kind != value)
                {
                    kind = value;
                    this.RaisePropertyChanged(n => n.Kind);
                }
            }
        }

        private Uri largePosterUrl;

        [DataMember(Name = "LargePosterUrl", Order = 20)]
        public Uri LargePosterUrl
        {
            get { return largePosterUrl; }
            set
            {
                if (largePosterUrl != value)
                {
                    largePosterUrl = value;
                    this.RaisePropertyChanged(n => n.LargePosterUrl);
                }
            }
        }

        /// <summary>
        /// Not a DataMember, so license details are neither saved nor restored with the data
        /// contract.
        /// </summary>
        public LicenseDetails LicenseDetails { get; set; }

        private string music;

        [DataMember(Name = "Music", Order = 17)]
        public string Music
        {
            get { return music; }
            set
            {
                if (music != value)
                {
                    music = value;
                    this.RaisePropertyChanged(_ => _.Music);
                }
            }
        }

        private Uri oneMinuteBeforeUrl;

        [DataMember(Name = "OneMinuteBeforeUrl", Order = 23)]
        public Uri OneMinuteBeforeUrl
        {
            get { return oneMinuteBeforeUrl; }
            set
            {
                if (oneMinuteBeforeUrl != value)
                {
                    oneMinuteBeforeUrl = value;
                    this.RaisePropertyChanged(n => n.OneMinuteBeforeUrl);
                }
            }
        }

        private Uri twoMinutesAfterUrl;

        [DataMember(Name = "TwoMinutesAfterUrl", Order = 24)]
        public Uri TwoMinutesAfterUrl
        {
            get { return twoMinutesAfterUrl; }
            set
            {
                if (twoMinutesAfterUrl != value)
                {
                    twoMinutesAfterUrl = value;
                    this.RaisePropertyChanged(n => n.TwoMinutesAfterUrl);
                }
            }
        }

        private Uri pictureUrl;

        [DataMember(Name = "PictureUrl", Order = 28)]
        public Uri PictureUrl
        {
            get { return pictureUrl; }
            set
            {
                if (pictureUrl != value)
                {
                    pictureUrl = value;
                    this.RaisePropertyChanged(n => n.PictureUrl);
                }
            }
        }

        private string productionYear;

        [DataMember(Name = "ProductionYear", Order = 14)]
        public string ProductionYear
        {
            get { return productionYear; }
            set
            {
                if (productionYear != value)
                {
                    productionYear = value;
                    this.RaisePropertyChanged(_ => _.ProductionYear);
                }
            }
        }

        private int? progressValue;

        [DataMember(Name = "ProgressValue")]
        public int? ProgressValue
        {
            get { return progressValue; }
            set
            {
                // The comparison is lifted over the nullable: null to 0 raises a notification,
                // while null to null does not.
                if (progressValue != value)
                {
                    progressValue = value;
                    this.RaisePropertyChanged(n => n.ProgressValue);
                }
            }
        }

        /// <summary>
        /// Quality is serialized but, as an auto-property, raises no notification.
        /// </summary>
        [DataMember(Name = "Quality")]
        public long Quality { get; set; }

        /// <summary>
        /// Shares Order 30 with StreamingUri, so the two are ordered by name, with Restrictions
        /// first.
        /// </summary>
        [DataMember(Name = "Restrictions", Order = 30)]
        public string Restrictions { get; set; }

        private string scriptwriter;

        /// <summary>
        /// Stored under Scriptwriters.
        /// </summary>
        [DataMember(Name = "Scriptwriters", Order = 16)]
        public string Scriptwriter
        {
            get { return scriptwriter; }
            set
            {
                if (scriptwriter != value)
                {
                    scriptwriter = value;
                    this.RaisePropertyChanged(n => n.Scriptwriter);
                }
            }
        }

        [DataMember(Name = "SmallPosterUrl", Order = 21)]
        public Uri SmallPosterUrl { get; set; }

        private DownloadState state;

        /// <summary>
        /// An item read without a State element keeps the enum default, Undefined.
        /// </summary>
        [DataMember(Name = "State")]
        public DownloadState State
        {
            get { return state; }
            set
            {
                if (state != value)
                {
                    state = value;
                    this.RaisePropertyChanged(n => n.State);
                }
            }
        }

        private string synopsis;

        [DataMember(Name = "Synopsis", Order = 19)]
        public string Synopsis
        {
            get { return synopsis; }
            set
            {
                if (synopsis != value)
                {
                    synopsis = value;
                    this.RaisePropertyChanged(n => n.Synopsis);
                }
            }
        }

        private string title;

        [DataMember(Name = "Title", Order = 10)]
        public string Title
        {
            get { return title; }
            set
            {
                if (title != value)
                {
                    title = value;
                    this.RaisePropertyChanged(n => n.Title);
                }
            }
        }

        private Uri trailerUrl;

        [DataMember(Name = "TrailerUrl", Order = 22)]
        public Uri TrailerUrl
        {
            get { return trailerUrl; }
            set
            {
                if (trailerUrl != value)
                {
                    trailerUrl = value;
                    this.RaisePropertyChanged(n => n.TrailerUrl);
                }
            }
        }

        [DataMember(Name = "DownloadUri", Order = 29)]
        public Uri DownloadUri { get; set; }

        [DataMember(Name = "StreamingUri", Order = 30)]
        public Uri StreamingUri { get; set; }

        /// <summary>
        /// KID has no DataMember, so the data contract carries no key ID; KIDString exposes it as
        /// the kid XML attribute.
        /// </summary>
        public Guid? KID { get; set; }

        /// <summary>
        /// The getter writes the Guid in its default hyphenated form and gives null when KID has no
        /// value, which XmlSerializer leaves out as an attribute. The setter maps null or empty
        /// text to null and otherwise parses it, so text that is not a valid Guid throws
        /// FormatException.
        /// </summary>
        [XmlAttribute(AttributeName="kid")]
        public string KIDString
        {
            get { return KID.HasValue ? KID.Value.ToString() : null; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    KID = null;
                else
                    KID = new Guid(value);
            }
        }

        /// <summary>
        /// XmlIgnore keeps Bonuses out of XmlSerializer output, and without DataMember it is
        /// outside the data contract too, so neither serializer writes bonuses with the item.
        /// </summary>
        [XmlIgnore]
        public List<Bonus> Bonuses { get; set; }

        /// <summary>
        /// Order 15 puts Versions between ProductionYear (14) and Scriptwriters (16) in the
        /// serialized sequence.
        /// </summary>
        [DataMember(Name = "Versions", Order = 15)]
        public List<Version> Versions { set; get; }
    }

    /// <summary>
    /// Uses the default contract name and namespace, unlike the empty namespace set on VideoItem
    /// and Version.
    /// </summary>
    [DataContract]
    public class Bonus
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public Uri Uri { get; set; }
    }

    /// <summary>
    /// Inside MelnoDex.Core.Model the name Version binds to this type ahead of System.Version from
    /// a using directive; code elsewhere that imports both namespaces must qualify it.
    /// </summary>
    [DataContract(Name = "Version", Namespace = "")]
    public class Version
    {
        [DataMember(Name = "Name", Order = 1)]
        public string Name { get; set; }
    }

    /// <summary>
    /// Plain holder with no serialization attributes; VideoItem keeps it outside the data contract.
    /// </summary>
    public class LicenseDetails
    {
        public string AnalogOutputProtectionLevel { get; set; }

        public string DigitalOutputProtectionLevel { get; set; }

        public LicenseTypes LicenseType { get; set; }

        public DateTime? PurchasedDate { get; set; }

        public int? RentalDuration { get; set; }

        public DateTime? ExpirationDate { get; set; }
    }
}
