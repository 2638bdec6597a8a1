namespace MelnoDex.Resources {
    using System.Diagnostics;
    using System.Windows.Markup;
    using System.Resources;
    
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources : System.ComponentModel.INotifyPropertyChanged {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private System.Globalization.CultureInfo resourceCulture;

        private static Resources instance;
        
        public Resources() {
            this.resourceCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
        }
        
        public static Resources Instance {
            get {
                if (instance == null) {
                    instance = new Resources();
                }
                return instance;
            }
        }

        public static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("MelnoDex.Resources.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        public string LoginPage_Title {
            get {
                return ResourceManager.GetString("LoginPage_Title");
            }
        }

        public string LoginPage_EmailLabel {
            get {
                return ResourceManager.GetString("LoginPage_EmailLabel");
            }
        }
        
        public string LoginPage_PasswordLabel {
            get {
                return ResourceManager.GetString("LoginPage_PasswordLabel");
            }
        }

        public string LoginPage_ValidateButton {
            get {
                return ResourceManager.GetString("LoginPage_ValidateButton");
            }
        }

        public string LoginPage_Error_Empty_fields {
            get {
                return ResourceManager.GetString("LoginPage_Error_Empty_fields");
            }
        }

        public string LoginPage_Error_Login {
            get {
                return ResourceManager.GetString("LoginPage_Error_Login");
            }
        }

        public string DetailsView_1minBefore_Button {
            get {
                return ResourceManager.GetString("DetailsView_1minBefore_Button");
            }
        }

        public string DetailsView_2minAfter_Button {
            get {
                return ResourceManager.GetString("DetailsView_2minAfter_Button");
            }
        }

        public string DetailsView_Delete_Button {
            get {
                return ResourceManager.GetString("DetailsView_Delete_Button");
            }
        }

        public string DetailsView_Download_Button {
            get {
                return ResourceManager.GetString("DetailsView_Download_Button");
            }
        }

        public string HomeView_Alfred_Tab {
            get {
                return ResourceManager.GetString("HomeView_Alfred_Tab");
            }
        }

        public string HomeView_ConfirmDeleteVideo {
            get {
                return ResourceManager.GetString("HomeView_ConfirmDeleteVideo");
            }
        }

        public string HomeView_Favorites_Tab {
            get {
                return ResourceManager.GetString("HomeView_Favorites_Tab");
            }
        }

        public string HomeView_Movies_Tab {
            get {
                return ResourceManager.GetString("HomeView_Movies_Tab");
            }
        }

        public string HomeView_Movie_Download {
            get {
                return ResourceManager.GetString("HomeView_Movie_Download");
            }
        }

        public string HomeView_Movie_Tab {
            get {
                return ResourceManager.GetString("HomeView_Movie_Tab");
            }
        }
        
        public string SettingsView_Account {
            get {
                return ResourceManager.GetString("SettingsView_Account");
            }
        }

        public string SettingsView_Account_Update {
            get {
                return ResourceManager.GetString("SettingsView_Account_Update");
            }
        }

        public string SettingsView_Account_Logout {
            get {
                return ResourceManager.GetString("SettingsView_Account_Logout");
            }
        }

        public string SettingsView_AudioLanguage_VO {
            get {
                return ResourceManager.GetString("SettingsView_AudioLanguage_VO");
            }
        }

        public string SettingsView_AudioLanguage_FR {
            get {
                return ResourceManager.GetString("SettingsView_AudioLanguage_FR");
            }
        }

        public string SettingsView_Cancel_Button {
            get {
                return ResourceManager.GetString("SettingsView_Cancel_Button");
            }
        }

        public string SettingsView_ClosedCaptionLanguage_EN {
            get {
                return ResourceManager.GetString("SettingsView_ClosedCaptionLanguage_EN");
            }
        }

        public string SettingsView_ClosedCaptionLanguage_FR {
            get {
                return ResourceManager.GetString("SettingsView_ClosedCaptionLanguage_FR");
            }
        }

        public string SettingsView_ClosedCaptionLanguage_None {
            get {
                return ResourceManager.GetString("SettingsView_ClosedCaptionLanguage_None");
            }
        }

        public string SettingsView_Languages {
            get {
                return ResourceManager.GetString("SettingsView_Languages");
            }
        }

        public string SettingsView_Languages_Details {
            get {
                return ResourceManager.GetString("SettingsView_Languages_Details");
            }
        }

        public string SettingsView_Notification {
            get {
                return ResourceManager.GetString("SettingsView_Notification");
            }
        }

        public string SettingsView_NotificationItems_1Day {
            get {
                return ResourceManager.GetString("SettingsView_NotificationItems_1Day");
            }
        }

        public string SettingsView_NotificationItems_1Hours {
            get {
                return ResourceManager.GetString("SettingsView_NotificationItems_1Hours");
            }
        }

        public string SettingsView_NotificationItems_8Hours {
            get {
                return ResourceManager.GetString("SettingsView_NotificationItems_8Hours");
            }
        }

        public string SettingsView_Notification_Details {
            get {
                return ResourceManager.GetString("SettingsView_Notification_Details");
            }
        }

        public string SettingsView_Storage {
            get {
                return ResourceManager.GetString("SettingsView_Storage");
            }
        }

        public string SettingsView_Storage_Details {
            get {
                return ResourceManager.GetString("SettingsView_Storage_Details");
            }
        }

        public string SettingsView_Valid_Button {
            get {
                return ResourceManager.GetString("SettingsView_Valid_Button");
            }
        }

        public string HomeView_AllVideosFilterName {
            get {
                return ResourceManager.GetString("HomeView_AllVideosFilterName");
            }
        }

        public string HomeView_DownloadedVideosFilterName {
            get {
                return ResourceManager.GetString("HomeView_DownloadedVideosFilterName");
            }
        }

        public string HomeView_BonusesVideosFilterName {
            get {
                return ResourceManager.GetString("HomeView_BonusesVideosFilterName");
            }
        }
        
        public string HomeView_PurchasedVideosFilterName {
            get {
                return ResourceManager.GetString("HomeView_PurchasedVideosFilterName");
            }
        }
        
        public string HomeView_RentedVideosFilterName {
            get {
                return ResourceManager.GetString("HomeView_RentedVideosFilterName");
            }
        }

        public string DetailsView_Actors_Label {
            get {
                return ResourceManager.GetString("DetailsView_Actors_Label");
            }
        }

        public string DetailsView_Description_Label {
            get {
                return ResourceManager.GetString("DetailsView_Description_Label");
            }
        }

        public string DetailsView_Directors_Label {
            get {
                return ResourceManager.GetString("DetailsView_Directors_Label");
            }
        }

        public string DetailsView_Duration_Label {
            get {
                return ResourceManager.GetString("DetailsView_Duration_Label");
            }
        }

        public string DetailsView_ProductionYear_Label {
            get {
                return ResourceManager.GetString("DetailsView_ProductionYear_Label");
            }
        }
        
        public string HomeView_Favorite_Tab {
            get {
                return ResourceManager.GetString("HomeView_Favorite_Tab");
            }
        }

        public string MainView_DownloadInProgress {
            get {
                return ResourceManager.GetString("MainView_DownloadInProgress");
            }
        }

        public string MainView_DownloadsInProgress {
            get {
                return ResourceManager.GetString("MainView_DownloadsInProgress");
            }
        }

        public string DetailsView_Country_Label {
            get {
                return ResourceManager.GetString("DetailsView_Country_Label");
            }
        }

        public string DetailsView_Music_Label {
            get {
                return ResourceManager.GetString("DetailsView_Music_Label");
            }
        }

        public string DetailsView_ProductionStudio_Label {
            get {
                return ResourceManager.GetString("DetailsView_ProductionStudio_Label");
            }
        }

        public string DetailsView_ScriptWriter_Label {
            get {
                return ResourceManager.GetString("DetailsView_ScriptWriter_Label");
            }
        }

        public string DetailsView_Bonus_Label {
            get {
                return ResourceManager.GetString("DetailsView_Bonus_Label");
            }
        }

        public string DetailsView_Detail_Hyperlink {
            get {
                return ResourceManager.GetString("DetailsView_Detail_Hyperlink");
            }
        }
        
        public string HomeView_SortByAToZ {
            get {
                return ResourceManager.GetString("HomeView_SortByAToZ");
            }
        }
        
        public string HomeView_SortByDate {
            get {
                return ResourceManager.GetString("HomeView_SortByDate");
            }
        }

        public string VideoViewModel_ConfirmDelete_DeleteButton {
            get {
                return ResourceManager.GetString("VideoViewModel_ConfirmDelete_DeleteButton");
            }
        }

        public string VideoViewModel_Close {
            get {
                return ResourceManager.GetString("VideoViewModel_Close");
            }
        }

        public string VideoViewModel_CanNotDownload {
            get {
                return ResourceManager.GetString("VideoViewModel_CanNotDownload");
            }
        }
        
        public string VideoViewModel_ConfirmDelete_Description1 {
            get {
                return ResourceManager.GetString("VideoViewModel_ConfirmDelete_Description1");
            }
        }
        
        public string VideoViewModel_ConfirmDelete_Description2 {
            get {
                return ResourceManager.GetString("VideoViewModel_ConfirmDelete_Description2");
            }
        }

        public string HomeView_SearchResult_Plural {
            get {
                return ResourceManager.GetString("HomeView_SearchResult_Plural");
            }
        }

        public string HomeView_SearchResult_Singular {
            get {
                return ResourceManager.GetString("HomeView_SearchResult_Singular");
            }
        }

        public string HomeView_AlfredRecommendsYou {
            get {
                return ResourceManager.GetString("HomeView_AlfredRecommendsYou");
            }
        }

        public string SettingsView_NotificationItems_2Day {
            get {
                return ResourceManager.GetString("SettingsView_NotificationItems_2Day");
            }
        }

        public string DetailsView_Trailer_Button {
            get {
                return ResourceManager.GetString("DetailsView_Trailer_Button");
            }
        }

        public string SettingsView_AskEachTime {
            get {
                return ResourceManager.GetString("SettingsView_AskEachTime");
            }
        }

        public string PlayerView_OneMinuteBeforeMovie {
            get {
                return ResourceManager.GetString("PlayerView_OneMinuteBeforeMovie");
            }
        }

        public string PlayerView_Trailer {
            get {
                return ResourceManager.GetString("PlayerView_Trailer");
            }
        }

        public string PlayerView_TwoMinutesAfterMovie {
            get {
                return ResourceManager.GetString("PlayerView_TwoMinutesAfterMovie");
            }
        }

        public string SettingsView_Store_MyVideos {
            get {
                return ResourceManager.GetString("SettingsView_Store_MyVideos");
            }
        }

        public string SettingsView_Store_DefiningFolder {
            get {
                return ResourceManager.GetString("SettingsView_Store_DefiningFolder");
            }
        }
        
        public string VideoViewModel_LicenseExpired_Line {
            get {
                return ResourceManager.GetString("VideoViewModel_LicenseExpired_Line");
            }
        }
        
        public string Application_Permission_Message {
            get {
                return ResourceManager.GetString("Application_Permission_Message");
            }
        }

        public string ExceptionManager_BadRequest {
            get {
                return ResourceManager.GetString("ExceptionManager_BadRequest");
            }
        }

        public string ExceptionManager_CommunicationFailed {
            get {
                return ResourceManager.GetString("ExceptionManager_CommunicationFailed");
            }
        }

        public string ExceptionManager_ErrorOccurred {
            get {
                return ResourceManager.GetString("ExceptionManager_ErrorOccurred");
            }
        }

        public string ExceptionManager_NoSendReportButton {
            get {
                return ResourceManager.GetString("ExceptionManager_NoSendReportButton");
            }
        }

        public string ExceptionManager_SendErrorReport {
            get {
                return ResourceManager.GetString("ExceptionManager_SendErrorReport");
            }
        }

        public string ExceptionManager_SendReportButton {
            get {
                return ResourceManager.GetString("ExceptionManager_SendReportButton");
            }
        }

        public string ExceptionManager_UnableToContactServer {
            get {
                return ResourceManager.GetString("ExceptionManager_UnableToContactServer");
            }
        }

        public string ExceptionManager_VerifyConnection {
            get {
                return ResourceManager.GetString("ExceptionManager_VerifyConnection");
            }
        }

        public string Recommendations_Label {
            get {
                return ResourceManager.GetString("Recommendations_Label");
            }
        }

        public string SettingsView_NotificationItems_1Week {
            get {
                return ResourceManager.GetString("SettingsView_NotificationItems_1Week");
            }
        }

        public string SettingsView_NotificationItems_3Day {
            get {
                return ResourceManager.GetString("SettingsView_NotificationItems_3Day");
            }
        }
        
        public string String1 {
            get {
                return ResourceManager.GetString("String1");
            }
        }
        
        public string VideoViewModel_ConfirmRemove_Description1 {
            get {
                return ResourceManager.GetString("VideoViewModel_ConfirmRemove_Description1");
            }
        }
        
        public string VideoViewModel_ConfirmRemove_Description2 {
            get {
                return ResourceManager.GetString("VideoViewModel_ConfirmRemove_Description2");
            }
        }
        
        public string VideoViewModel_ConfirmRemove_RemoveButton {
            get {
                return ResourceManager.GetString("VideoViewModel_ConfirmRemove_RemoveButton");
            }
        }
        
        public string DetailsView_Remove_Button {
            get {
                return ResourceManager.GetString("DetailsView_Remove_Button");
            }
        }
        
        public string Recommendations_Hide {
            get {
                return ResourceManager.GetString("Recommendations_Hide");
            }
        }
        
        public string Deeplink_No_ClientId {
            get {
                return ResourceManager.GetString("Deeplink_No_ClientId");
            }
        }

        public System.Globalization.CultureInfo ResourceCulture {
            get {
                return this.resourceCulture;
            }
            set {
                resourceCulture = value;
                this.Refresh();
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void Refresh()
        {
            this.OnPropertyChanged("LoginPage_Title");
            this.OnPropertyChanged("LoginPage_EmailLabel");
            this.OnPropertyChanged("LoginPage_PasswordLabel");
            this.OnPropertyChanged("LoginPage_ValidateButton");
            this.OnPropertyChanged("LoginPage_Error_Empty_fields");
            this.OnPropertyChanged("LoginPage_Error_Login");
            this.OnPropertyChanged("DetailsView_1minBefore_Button");
            this.OnPropertyChanged("DetailsView_2minAfter_Button");
            this.OnPropertyChanged("DetailsView_Delete_Button");
            this.OnPropertyChanged("DetailsView_Download_Button");
            this.OnPropertyChanged("HomeView_Alfred_Tab");
            this.OnPropertyChanged("HomeView_ConfirmDeleteVideo");
            this.OnPropertyChanged("HomeView_Favorites_Tab");
            this.OnPropertyChanged("HomeView_Movies_Tab");
            this.OnPropertyChanged("HomeView_Movie_Download");
            this.OnPropertyChanged("HomeView_Movie_Tab");
            this.OnPropertyChanged("SettingsView_Account");
            this.OnPropertyChanged("SettingsView_Account_Update");
            this.OnPropertyChanged("SettingsView_Account_Logout");
            this.OnPropertyChanged("SettingsView_AudioLanguage_VO");
            this.OnPropertyChanged("SettingsView_AudioLanguage_FR");
            this.OnPropertyChanged("SettingsView_Cancel_Button");
            this.OnPropertyChanged("SettingsView_ClosedCaptionLanguage_EN");
            this.OnPropertyChanged("SettingsView_ClosedCaptionLanguage_FR");
            this.OnPropertyChanged("SettingsView_ClosedCaptionLanguage_None");
            this.OnPropertyChanged("SettingsView_Languages");
            this.OnPropertyChanged("SettingsView_Languages_Details");
            this.OnPropertyChanged("SettingsView_Notification");
            this.OnPropertyChanged("SettingsView_NotificationItems_1Day");
            this.OnPropertyChanged("SettingsView_NotificationItems_1Hours");
            this.OnPropertyChanged("SettingsView_NotificationItems_8Hours");
            this.OnPropertyChanged("SettingsView_Notification_Details");
            this.OnPropertyChanged("SettingsView_Storage");
            this.OnPropertyChanged("SettingsView_Storage_Details");
            this.OnPropertyChanged("SettingsView_Valid_Button");
            this.OnPropertyChanged("HomeView_AllVideosFilterName");
            this.OnPropertyChanged("HomeView_DownloadedVideosFilterName");
            this.OnPropertyChanged("HomeView_BonusesVideosFilterName");
            this.OnPropertyChanged("HomeView_PurchasedVideosFilterName");
            this.OnPropertyChanged("HomeView_RentedVideosFilterName");
            this.OnPropertyChanged("DetailsView_Actors_Label");
            this.OnPropertyChanged("DetailsView_Description_Label");
            this.OnPropertyChanged("DetailsView_Directors_Label");
            this.OnPropertyChanged("DetailsView_Duration_Label");
            this.OnPropertyChanged("DetailsView_ProductionYear_Label");
            this.OnPropertyChanged("HomeView_Favorite_Tab");
            this.OnPropertyChanged("MainView_DownloadInProgress");
            this.OnPropertyChanged("MainView_DownloadsInProgress");
            this.OnPropertyChanged("DetailsView_Country_Label");
            this.OnPropertyChanged("DetailsView_Music_Label");
            this.OnPropertyChanged("DetailsView_ProductionStudio_Label");
            this.OnPropertyChanged("DetailsView_ScriptWriter_Label");
            this.OnPropertyChanged("DetailsView_Bonus_Label");
            this.OnPropertyChanged("DetailsView_Detail_Hyperlink");
            this.OnPropertyChanged("HomeView_SortByAToZ");
            this.OnPropertyChanged("HomeView_SortByDate");
            this.OnPropertyChanged("VideoViewModel_ConfirmDelete_DeleteButton");
            this.OnPropertyChanged("VideoViewModel_Close");
            this.OnPropertyChanged("VideoViewModel_CanNotDownload");
            this.OnPropertyChanged("VideoViewModel_ConfirmDelete_Description1");
            this.OnPropertyChanged("VideoViewModel_ConfirmDelete_Description2");
            this.OnPropertyChanged("HomeView_SearchResult_Plural");
            this.OnPropertyChanged("HomeView_SearchResult_Singular");
            this.OnPropertyChanged("HomeView_AlfredRecommendsYou");
            this.OnPropertyChanged("SettingsView_NotificationItems_2Day");
            this.OnPropertyChanged("DetailsView_Trailer_Button");
            this.OnPropertyChanged("SettingsView_AskEachTime");
            this.OnPropertyChanged("PlayerView_OneMinuteBeforeMovie");
            this.OnPropertyChanged("PlayerView_Trailer");
            this.OnPropertyChanged("PlayerView_TwoMinutesAfterMovie");
            this.OnPropertyChanged("SettingsView_Store_MyVideos");
            this.OnPropertyChanged("SettingsView_Store_DefiningFolder");
            this.OnPropertyChanged("VideoViewModel_LicenseExpired_Line");
            this.OnPropertyChanged("Application_Permission_Message");
            this.OnPropertyChanged("ExceptionManager_BadRequest");
            this.OnPropertyChanged("ExceptionManager_CommunicationFailed");
            this.OnPropertyChanged("ExceptionManager_ErrorOccurred");
            this.OnPropertyChanged("ExceptionManager_NoSendReportButton");
            this.OnPropertyChanged("ExceptionManager_SendErrorReport");
            this.OnPropertyChanged("ExceptionManager_SendReportButton");
            this.OnPropertyChanged("ExceptionManager_UnableToContactServer");
            this.OnPropertyChanged("ExceptionManager_VerifyConnection");
            this.OnPropertyChanged("Recommendations_Label");
            this.OnPropertyChanged("SettingsView_NotificationItems_1Week");
            this.OnPropertyChanged("SettingsView_NotificationItems_3Day");
            this.OnPropertyChanged("String1");
            this.OnPropertyChanged("VideoViewModel_ConfirmRemove_Description1");
            this.OnPropertyChanged("VideoViewModel_ConfirmRemove_Description2");
            this.OnPropertyChanged("VideoViewModel_ConfirmRemove_RemoveButton");
            this.OnPropertyChanged("DetailsView_Remove_Button");
            this.OnPropertyChanged("Recommendations_Hide");
            this.OnPropertyChanged("Deeplink_No_ClientId");
        }

        protected virtual void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
