namespace MelnoDex.Core.Resources {
    using System.ComponentModel;
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    public class Resources : INotifyPropertyChanged
    {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private global::System.Globalization.CultureInfo resourceCulture;

        private static Resources instance;

        public Resources()
        {
            // Set default culture on start up
            resourceCulture = global::System.Threading.Thread.CurrentThread.CurrentCulture;
        }

        public static Resources Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Resources();
                }
                return instance;
            }
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MelnoDex.Core.Resources.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Recherche une chaîne de caractères localisée semblable à Disponible dans votre collection.
        /// </summary>
        public string Notifier_Downloaded {
            get {
                return ResourceManager.GetString("Notifier_Downloaded", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne de caractères localisée semblable à Sauvegarde en cours....
        /// </summary>
        public string Notifier_DownloadInProgress {
            get {
                return ResourceManager.GetString("Notifier_DownloadInProgress", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne de caractères localisée semblable à MelnoDex.
        /// </summary>
        public string Notifier_MelnoDex {
            get {
                return ResourceManager.GetString("Notifier_MelnoDex", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne de caractères localisée semblable à Prêt à visionner.
        /// </summary>
        public string Notifier_ReadyToPlay {
            get {
                return ResourceManager.GetString("Notifier_ReadyToPlay", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne de caractères localisée semblable à Appliquer par défaut.
        /// </summary>
        public string AudioChoice_ApplyByDefault {
            get {
                return ResourceManager.GetString("AudioChoice_ApplyByDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne de caractères localisée semblable à Annuler.
        /// </summary>
        public string AudioChoice_Cancel {
            get {
                return ResourceManager.GetString("AudioChoice_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne de caractères localisée semblable à Version française.
        /// </summary>
        public string AudioChoice_FrenchVersion {
            get {
                return ResourceManager.GetString("AudioChoice_FrenchVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne de caractères localisée semblable à Plusieurs langues sont disponibles pour lire vos contenus :.
        /// </summary>
        public string AudioChoice_MultipleAudioAvailable {
            get {
                return ResourceManager.GetString("AudioChoice_MultipleAudioAvailable", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne de caractères localisée semblable à Version originale.
        /// </summary>
        public string AudioChoice_OriginalVersion {
            get {
                return ResourceManager.GetString("AudioChoice_OriginalVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne de caractères localisée semblable à Sélectionnez l&apos;audio désiré.
        /// </summary>
        public string AudioChoice_SelectYourAudio {
            get {
                return ResourceManager.GetString("AudioChoice_SelectYourAudio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne de caractères localisée semblable à Visionner.
        /// </summary>
        public string AudioChoice_Validate {
            get {
                return ResourceManager.GetString("AudioChoice_Validate", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne de caractères localisée semblable à Lecture sans sous-titres.
        /// </summary>
        public string AudioChoice_WithoutSubtitles {
            get {
                return ResourceManager.GetString("AudioChoice_WithoutSubtitles", resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne de caractères localisée semblable à Lecture avec sous-titres.
        /// </summary>
        public string AudioChoice_WithSubtitles {
            get {
                return ResourceManager.GetString("AudioChoice_WithSubtitles", resourceCulture);
            }
        }

        public global::System.Globalization.CultureInfo ResourceCulture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
                Refresh();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Refresh()
        {
            OnPropertyChanged("Notifier_Downloaded");
            OnPropertyChanged("Notifier_DownloadInProgress");
            OnPropertyChanged("Notifier_MelnoDex");
            OnPropertyChanged("Notifier_ReadyToPlay");

            OnPropertyChanged("AudioChoice_ApplyByDefault");
            OnPropertyChanged("AudioChoice_Cancel");
            OnPropertyChanged("AudioChoice_FrenchVersion");
            OnPropertyChanged("AudioChoice_MultipleAudioAvailable");
            OnPropertyChanged("AudioChoice_OriginalVersion");
            OnPropertyChanged("AudioChoice_SelectYourAudio");
            OnPropertyChanged("AudioChoice_Validate");
            OnPropertyChanged("AudioChoice_WithoutSubtitles");
            OnPropertyChanged("AudioChoice_WithSubtitles");
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
