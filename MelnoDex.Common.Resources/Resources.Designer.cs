namespace MelnoDex.Common.Resources {
    using System;
    
    
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    
    public class Resources : System.ComponentModel.INotifyPropertyChanged {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private System.Globalization.CultureInfo resourceCulture;
        
        private static Resources instance;

        public Resources() {
            resourceCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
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
                    resourceMan = new System.Resources.ResourceManager("MelnoDex.Common.Resources.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public string DownloadView_LicenseError {
            get {
                return ResourceManager.GetString("DownloadView_LicenseError", resourceCulture);
            }
        }
        
        
        public string DownloadView_LicenseErrorDetails {
            get {
                return ResourceManager.GetString("DownloadView_LicenseErrorDetails", resourceCulture);
            }
        }
        
        public string DownloadView_LicenseError_AlreadyInUse {
            get {
                return ResourceManager.GetString("DownloadView_LicenseError_AlreadyInUse", resourceCulture);
            }
        }
        
        public string DownloadView_LicenseError_Echec {
            get {
                return ResourceManager.GetString("DownloadView_LicenseError_Echec", resourceCulture);
            }
        }
        
        public string DownloadView_LicenseError_InvalidKey {
            get {
                return ResourceManager.GetString("DownloadView_LicenseError_InvalidKey", resourceCulture);
            }
        }
        
        public string DownloadView_LicenseError_NoDeviceID {
            get {
                return ResourceManager.GetString("DownloadView_LicenseError_NoDeviceID", resourceCulture);
            }
        }
        
        public string DownloadView_LicenseError_NoFrenchIP {
            get {
                return ResourceManager.GetString("DownloadView_LicenseError_NoFrenchIP", resourceCulture);
            }
        }
        
        public string DownloadView_LicenseError_NoPornAccess {
            get {
                return ResourceManager.GetString("DownloadView_LicenseError_NoPornAccess", resourceCulture);
            }
        }
        
        public string DownloadView_LicenseError_NoProxy {
            get {
                return ResourceManager.GetString("DownloadView_LicenseError_NoProxy", resourceCulture);
            }
        }
        
        public string DownloadView_LicenseError_NotSubscriber {
            get {
                return ResourceManager.GetString("DownloadView_LicenseError_NotSubscriber", resourceCulture);
            }
        }
        
        public string DownloadView_LicenseError_TooManyDevices1 {
            get {
                return ResourceManager.GetString("DownloadView_LicenseError_TooManyDevices1", resourceCulture);
            }
        }
        
        public string DownloadView_LicenseError_TooManyDevices2 {
            get {
                return ResourceManager.GetString("DownloadView_LicenseError_TooManyDevices2", resourceCulture);
            }
        }
        
        public string DownloadView_LicenseError_UnknownDevice {
            get {
                return ResourceManager.GetString("DownloadView_LicenseError_UnknownDevice", resourceCulture);
            }
        }
        
        public string DownloadView_LicenseError_UnknownMovie {
            get {
                return ResourceManager.GetString("DownloadView_LicenseError_UnknownMovie", resourceCulture);
            }
        }

        public string Player_Error_6000 {
            get {
                return ResourceManager.GetString("Player_Error_6000", resourceCulture);
            }
        }

        public string Player_Error_6001 {
            get {
                return ResourceManager.GetString("Player_Error_6001", resourceCulture);
            }
        }

        public string Player_Error_6002 {
            get {
                return ResourceManager.GetString("Player_Error_6002", resourceCulture);
            }
        }

        public string Player_Error_6003 {
            get {
                return ResourceManager.GetString("Player_Error_6003", resourceCulture);
            }
        }

        public string Player_Error_6004 {
            get {
                return ResourceManager.GetString("Player_Error_6004", resourceCulture);
            }
        }

        public string Player_Error_6005 {
            get {
                return ResourceManager.GetString("Player_Error_6005", resourceCulture);
            }
        }

        public string Player_Error_6006 {
            get {
                return ResourceManager.GetString("Player_Error_6006", resourceCulture);
            }
        }

        public string Player_Error_6007 {
            get {
                return ResourceManager.GetString("Player_Error_6007", resourceCulture);
            }
        }

        public string Player_Error_6008 {
            get {
                return ResourceManager.GetString("Player_Error_6008", resourceCulture);
            }
        }

        public string Player_Error_6013 {
            get {
                return ResourceManager.GetString("Player_Error_6013", resourceCulture);
            }
        }

        public string Player_Error_6017 {
            get {
                return ResourceManager.GetString("Player_Error_6017", resourceCulture);
            }
        }

        public string Player_Error_6021 {
            get {
                return ResourceManager.GetString("Player_Error_6021", resourceCulture);
            }
        }

        public string Player_Error_6023 {
            get {
                return ResourceManager.GetString("Player_Error_6023", resourceCulture);
            }
        }

        public string Player_Error_6030 {
            get {
                return ResourceManager.GetString("Player_Error_6030", resourceCulture);
            }
        }

        public string Player_Error_6031 {
            get {
                return ResourceManager.GetString("Player_Error_6031", resourceCulture);
            }
        }
        
        public string Player_Error_6032 {
            get {
                return ResourceManager.GetString("Player_Error_6032", resourceCulture);
            }
        }

        public string Player_Error_6033 {
            get {
                return ResourceManager.GetString("Player_Error_6033", resourceCulture);
            }
        }

        public string Player_Error_6034 {
            get {
                return ResourceManager.GetString("Player_Error_6034", resourceCulture);
            }
        }

        public string Player_Error_6035 {
            get {
                return ResourceManager.GetString("Player_Error_6035", resourceCulture);
            }
        }

        public string Player_Error_6036 {
            get {
                return ResourceManager.GetString("Player_Error_6036", resourceCulture);
            }
        }

        public string Player_Error_6208 {
            get {
                return ResourceManager.GetString("Player_Error_6208", resourceCulture);
            }
        }

        public System.Globalization.CultureInfo ResourceCulture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
                Refresh();
            }
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void Refresh()
        {
            OnPropertyChanged("DownloadView_LicenseError");
            OnPropertyChanged("DownloadView_LicenseErrorDetails");
            OnPropertyChanged("DownloadView_LicenseError_AlreadyInUse");
            OnPropertyChanged("DownloadView_LicenseError_Echec");
            OnPropertyChanged("DownloadView_LicenseError_InvalidKey");
            OnPropertyChanged("DownloadView_LicenseError_NoDeviceID");
            OnPropertyChanged("DownloadView_LicenseError_NoFrenchIP");
            OnPropertyChanged("DownloadView_LicenseError_NoPornAccess");
            OnPropertyChanged("DownloadView_LicenseError_NoProxy");
            OnPropertyChanged("DownloadView_LicenseError_NotSubscriber");
            OnPropertyChanged("DownloadView_LicenseError_TooManyDevices1");
            OnPropertyChanged("DownloadView_LicenseError_TooManyDevices2");
            OnPropertyChanged("DownloadView_LicenseError_UnknownDevice");
            OnPropertyChanged("DownloadView_LicenseError_UnknownMovie");
            OnPropertyChanged("Player_Error_6000");
            OnPropertyChanged("Player_Error_6001");
            OnPropertyChanged("Player_Error_6002");
            OnPropertyChanged("Player_Error_6003");
            OnPropertyChanged("Player_Error_6004");
            OnPropertyChanged("Player_Error_6005");
            OnPropertyChanged("Player_Error_6006");
            OnPropertyChanged("Player_Error_6007");
            OnPropertyChanged("Player_Error_6008");
            OnPropertyChanged("Player_Error_6013");
            OnPropertyChanged("Player_Error_6017");
            OnPropertyChanged("Player_Error_6021");
            OnPropertyChanged("Player_Error_6023");
            OnPropertyChanged("Player_Error_6030");
            OnPropertyChanged("Player_Error_6031");
            OnPropertyChanged("Player_Error_6032");
            OnPropertyChanged("Player_Error_6033");
            OnPropertyChanged("Player_Error_6034");
            OnPropertyChanged("Player_Error_6035");
            OnPropertyChanged("Player_Error_6036");
            OnPropertyChanged("Player_Error_6208");
        }

        protected virtual void OnPropertyChanged(String propertyName)
        {
            if (!object.ReferenceEquals(PropertyChanged, null))
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
