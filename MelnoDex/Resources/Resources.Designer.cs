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
                return ResourceManager.GetString("LoginPage_Title", resourceCulture);
            }
        }

        public string LoginPage_EmailLabel {
            get {
                return ResourceManager.GetString("LoginPage_EmailLabel", resourceCulture);
            }
        }
        
        public string LoginPage_PasswordLabel {
            get {
                return ResourceManager.GetString("LoginPage_PasswordLabel", resourceCulture);
            }
        }

        public string LoginPage_ValidateButton {
            get {
                return ResourceManager.GetString("LoginPage_ValidateButton", resourceCulture);
            }
        }

        public string LoginPage_Error_Empty_fields {
            get {
                return ResourceManager.GetString("LoginPage_Error_Empty_fields", resourceCulture);
            }
        }

        public string LoginPage_Error_Login {
            get {
                return ResourceManager.GetString("LoginPage_Error_Login", resourceCulture);
            }
        }

        public string DetailsView_1minBefore_Button {
            get {
                return ResourceManager.GetString("DetailsView_1minBefore_Button", resourceCulture);
            }
        }

        public string DetailsView_2minAfter_Button {
            get {
                return ResourceManager.GetString("DetailsView_2minAfter_Button", resourceCulture);
            }
        }

        public string DetailsView_Delete_Button {
            get {
                return ResourceManager.GetString("DetailsView_Delete_Button", resourceCulture);
            }
        }

        public string DetailsView_Download_Button {
            get {
                return ResourceManager.GetString("DetailsView_Download_Button", resourceCulture);
            }
        }

        public string HomeView_Alfred_Tab {
            get {
                return ResourceManager.GetString("HomeView_Alfred_Tab", resourceCulture);
            }
        }

        public string HomeView_ConfirmDeleteVideo {
            get {
                return ResourceManager.GetString("HomeView_ConfirmDeleteVideo", resourceCulture);
            }
        }

        public string HomeView_Favorites_Tab {
            get {
                return ResourceManager.GetString("HomeView_Favorites_Tab", resourceCulture);
            }
        }

        public string HomeView_Movies_Tab {
            get {
                return ResourceManager.GetString("HomeView_Movies_Tab", resourceCulture);
            }
        }

        public string HomeView_Movie_Download {
            get {
                return ResourceManager.GetString("HomeView_Movie_Download", resourceCulture);
            }
        }

        public string HomeView_Movie_Tab {
            get {
                return ResourceManager.GetString("HomeView_Movie_Tab", resourceCulture);
            }
        }
        
        public string SettingsView_Account {
            get {
                return ResourceManager.GetString("SettingsView_Account", resourceCulture);
            }
        }

        public string SettingsView_Account_Update {
            get {
                return ResourceManager.GetString("SettingsView_Account_Update", resourceCulture);
            }
        }

        public string SettingsView_Account_Logout {
            get {
                return ResourceManager.GetString("SettingsView_Account_Logout", resourceCulture);
            }
        }

        public string SettingsView_AudioLanguage_VO {
            get {
                return ResourceManager.GetString("SettingsView_AudioLanguage_VO", resourceCulture);
            }
        }

        public string SettingsView_AudioLanguage_FR {
            get {
                return ResourceManager.GetString("SettingsView_AudioLanguage_FR", resourceCulture);
            }
        }

        public string SettingsView_Cancel_Button {
            get {
                return ResourceManager.GetString("SettingsView_Cancel_Button", resourceCulture);
            }
        }

        public string SettingsView_ClosedCaptionLanguage_EN {
            get {
                return ResourceManager.GetString("SettingsView_ClosedCaptionLanguage_EN", resourceCulture);
            }
        }

        public string SettingsView_ClosedCaptionLanguage_FR {
            get {
                return ResourceManager.GetString("SettingsView_ClosedCaptionLanguage_FR", resourceCulture);
            }
        }

        public string SettingsView_ClosedCaptionLanguage_None {
            get {
                return ResourceManager.GetString("SettingsView_ClosedCaptionLanguage_None", resourceCulture);
            }
        }

        public string SettingsView_Languages {
            get {
                return ResourceManager.GetString("SettingsView_Languages", resourceCulture);
            }
        }

        public string SettingsView_Languages_Details {
            get {
                return ResourceManager.GetString("SettingsView_Languages_Details", resourceCulture);
            }
        }

        public string SettingsView_Notification {
            get {
                return ResourceManager.GetString("SettingsView_Notification", resourceCulture);
            }
        }

        public string SettingsView_NotificationItems_1Day {
            get {
                return ResourceManager.GetString("SettingsView_NotificationItems_1Day", resourceCulture);
            }
        }

        public string SettingsView_NotificationItems_1Hours {
            get {
                return ResourceManager.GetString("SettingsView_NotificationItems_1Hours", resourceCulture);
            }
        }

        public string SettingsView_NotificationItems_8Hours {
            get {
                return ResourceManager.GetString("SettingsView_NotificationItems_8Hours", resourceCulture);
            }
        }

        public string SettingsView_Notification_Details {
            get {
                return ResourceManager.GetString("SettingsView_Notification_Details", resourceCulture);
            }
        }

        public string SettingsView_Storage {
            get {
                return ResourceManager.GetString("SettingsView_Storage", resourceCulture);
            }
        }

        public string SettingsView_Storage_Details {
            get {
                return ResourceManager.GetString("SettingsView_Storage_Details", resourceCulture);
            }
        }

        public string SettingsView_Valid_Button {
            get {
                return ResourceManager.GetString("SettingsView_Valid_Button", resourceCulture);
            }
        }

        public string HomeView_AllVideosFilterName {
            get {
                return ResourceManager.GetString("HomeView_AllVideosFilterName", resourceCulture);
            }
        }

        public string HomeView_DownloadedVideosFilterName {
            get {
                return ResourceManager.GetString("HomeView_DownloadedVideosFilterName", resourceCulture);
            }
        }

        public string HomeView_BonusesVideosFilterName {
            get {
                return ResourceManager.GetString("HomeView_BonusesVideosFilterName", resourceCulture);
            }
        }
        
        public string HomeView_PurchasedVideosFilterName {
            get {
                return ResourceManager.GetString("HomeView_PurchasedVideosFilterName", resourceCulture);
            }
        }
        
        public string HomeView_RentedVideosFilterName {
            get {
                return ResourceManager.GetString("HomeView_RentedVideosFilterName", resourceCulture);
            }
        }

        public string DetailsView_Actors_Label {
            get {
                return ResourceManager.GetString("DetailsView_Actors_Label", resourceCulture);
            }
        }

        public string DetailsView_Description_Label {
            get {
                return ResourceManager.GetString("DetailsView_Description_Label", resourceCulture);
            }
        }

        public string DetailsView_Directors_Label {
            get {
                return ResourceManager.GetString("DetailsView_Directors_Label", resourceCulture);
            }
        }

        public string DetailsView_Duration_Label {
            get {
                return ResourceManager.GetString("DetailsView_Duration_Label", resourceCulture);
            }
        }

        public string DetailsView_ProductionYear_Label {
            get {
                return ResourceManager.GetString("DetailsView_ProductionYear_Label", resourceCulture);
            }
        }
        
        public string HomeView_Favorite_Tab {
            get {
                return ResourceManager.GetString("HomeView_Favorite_Tab", resourceCulture);
            }
        }

        public string MainView_DownloadInProgress {
            get {
                return ResourceManager.GetString("MainView_DownloadInProgress", resourceCulture);
            }
        }

        public string MainView_DownloadsInProgress {
            get {
                return ResourceManager.GetString("MainView_DownloadsInProgress", resourceCulture);
            }
        }

        public string DetailsView_Country_Label {
            get {
                return ResourceManager.GetString("DetailsView_Country_Label", resourceCulture);
            }
        }

        public string DetailsView_Music_Label {
            get {
                return ResourceManager.GetString("DetailsView_Music_Label", resourceCulture);
            }
        }

        public string DetailsView_ProductionStudio_Label {
            get {
                return ResourceManager.GetString("DetailsView_ProductionStudio_Label", resourceCulture);
            }
        }

        public string DetailsView_ScriptWriter_Label {
            get {
                return ResourceManager.GetString("DetailsView_ScriptWriter_Label", resourceCulture);
            }
        }

        public string DetailsView_Bonus_Label {
            get {
                return ResourceManager.GetString("DetailsView_Bonus_Label", resourceCulture);
            }
        }

        public string DetailsView_Detail_Hyperlink {
            get {
                return ResourceManager.GetString("DetailsView_Detail_Hyperlink", resourceCulture);
            }
        }
        
        public string HomeView_SortByAToZ {
            get {
                return ResourceManager.GetString("HomeView_SortByAToZ", resourceCulture);
            }
        }
        
        public string HomeView_SortByDate {
            get {
                return ResourceManager.GetString("HomeView_SortByDate", resourceCulture);
            }
        }

        public string VideoViewModel_ConfirmDelete_DeleteButton {
            get {
                return ResourceManager.GetString("VideoViewModel_ConfirmDelete_DeleteButton", resourceCulture);
            }
        }

        public string VideoViewModel_Close {
            get {
                return ResourceManager.GetString("VideoViewModel_Close", resourceCulture);
            }
        }

        public string VideoViewModel_CanNotDownload {
            get {
                return ResourceManager.GetString("VideoViewModel_CanNotDownload", resourceCulture);
            }
        }
        
        public string VideoViewModel_ConfirmDelete_Description1 {
            get {
                return ResourceManager.GetString("VideoViewModel_ConfirmDelete_Description1", resourceCulture);
            }
        }
        
        public string VideoViewModel_ConfirmDelete_Description2 {
            get {
                return ResourceManager.GetString("VideoViewModel_ConfirmDelete_Description2", resourceCulture);
            }
        }

        public string HomeView_SearchResult_Plural {
            get {
                return ResourceManager.GetString("HomeView_SearchResult_Plural", resourceCulture);
            }
        }

        public string HomeView_SearchResult_Singular {
            get {
                return ResourceManager.GetString("HomeView_SearchResult_Singular", resourceCulture);
            }
        }

        public string HomeView_AlfredRecommendsYou {
            get {
                return ResourceManager.GetString("HomeView_AlfredRecommendsYou", resourceCulture);
            }
        }

        public string SettingsView_NotificationItems_2Day {
            get {
                return ResourceManager.GetString("SettingsView_NotificationItems_2Day", resourceCulture);
            }
        }

        public string DetailsView_Trailer_Button {
            get {
                return ResourceManager.GetString("DetailsView_Trailer_Button", resourceCulture);
            }
        }

        public string SettingsView_AskEachTime {
            get {
                return ResourceManager.GetString("SettingsView_AskEachTime", resourceCulture);
            }
        }

        public string PlayerView_OneMinuteBeforeMovie {
            get {
                return ResourceManager.GetString("PlayerView_OneMinuteBeforeMovie", resourceCulture);
            }
        }

        public string PlayerView_Trailer {
            get {
                return ResourceManager.GetString("PlayerView_Trailer", resourceCulture);
            }
        }

        public string PlayerView_TwoMinutesAfterMovie {
            get {
                return ResourceManager.GetString("PlayerView_TwoMinutesAfterMovie", resourceCulture);
            }
        }

        public string SettingsView_Store_MyVideos {
            get {
                return ResourceManager.GetString("SettingsView_Store_MyVideos", resourceCulture);
            }
        }

        public string SettingsView_Store_DefiningFolder {
            get {
                return ResourceManager.GetString("SettingsView_Store_DefiningFolder", resourceCulture);
            }
        }
        
        public string VideoViewModel_LicenseExpired_Line {
            get {
                return ResourceManager.GetString("VideoViewModel_LicenseExpired_Line", resourceCulture);
            }
        }
        
        public string Application_Permission_Message {
            get {
                return ResourceManager.GetString("Application_Permission_Message", resourceCulture);
            }
        }

        public string ExceptionManager_BadRequest {
            get {
                return ResourceManager.GetString("ExceptionManager_BadRequest", resourceCulture);
            }
        }

        public string ExceptionManager_CommunicationFailed {
            get {
                return ResourceManager.GetString("ExceptionManager_CommunicationFailed", resourceCulture);
            }
        }

        public string ExceptionManager_ErrorOccurred {
            get {
                return ResourceManager.GetString("ExceptionManager_ErrorOccurred", resourceCulture);
            }
        }

        public string ExceptionManager_NoSendReportButton {
            get {
                return ResourceManager.GetString("ExceptionManager_NoSendReportButton", resourceCulture);
            }
        }

        public string ExceptionManager_SendErrorReport {
            get {
                return ResourceManager.GetString("ExceptionManager_SendErrorReport", resourceCulture);
            }
        }

        public string ExceptionManager_SendReportButton {
            get {
                return ResourceManager.GetString("ExceptionManager_SendReportButton", resourceCulture);
            }
        }

        public string ExceptionManager_UnableToContactServer {
            get {
                return ResourceManager.GetString("ExceptionManager_UnableToContactServer", resourceCulture);
            }
        }

        public string ExceptionManager_VerifyConnection {
            get {
                return ResourceManager.GetString("ExceptionManager_VerifyConnection", resourceCulture);
            }
        }

        public string Recommendations_Label {
            get {
                return ResourceManager.GetString("Recommendations_Label", resourceCulture);
            }
        }

        public string SettingsView_NotificationItems_1Week {
            get {
                return ResourceManager.GetString("SettingsView_NotificationItems_1Week", resourceCulture);
            }
        }

        public string SettingsView_NotificationItems_3Day {
            get {
                return ResourceManager.GetString("SettingsView_NotificationItems_3Day", resourceCulture);
            }
        }
        
        public string String1 {
            get {
                return ResourceManager.GetString("String1", resourceCulture);
            }
        }
        
        public string VideoViewModel_ConfirmRemove_Description1 {
            get {
                return ResourceManager.GetString("VideoViewModel_ConfirmRemove_Description1", resourceCulture);
            }
        }
        
        public string VideoViewModel_ConfirmRemove_Description2 {
            get {
                return ResourceManager.GetString("VideoViewModel_ConfirmRemove_Description2", resourceCulture);
            }
        }
        
        public string VideoViewModel_ConfirmRemove_RemoveButton {
            get {
                return ResourceManager.GetString("VideoViewModel_ConfirmRemove_RemoveButton", resourceCulture);
            }
        }
        
        public string DetailsView_Remove_Button {
            get {
                return ResourceManager.GetString("DetailsView_Remove_Button", resourceCulture);
            }
        }
        
        public string Recommendations_Hide {
            get {
                return ResourceManager.GetString("Recommendations_Hide", resourceCulture);
            }
        }
        
        public string Deeplink_No_ClientId {
            get {
                return ResourceManager.GetString("Deeplink_No_ClientId", resourceCulture);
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
