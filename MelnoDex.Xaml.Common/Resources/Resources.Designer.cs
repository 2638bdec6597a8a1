namespace MelnoDex.Xaml.Common.Resources {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources : System.ComponentModel.INotifyPropertyChanged
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private global::System.Globalization.CultureInfo resourceCulture;

        private static Resources instance = null;


        public Resources()
        {
            this.resourceCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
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
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MelnoDex.Xaml.Common.Resources.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Un appareil utilise déjà votre licence.
        /// </summary>
        public string DevicesView_Error_LicenceExist
        {
            get
            {
                return ResourceManager.GetString("DevicesView_Error_LicenceExist", this.resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à La suppression du matériel a échouée..
        /// </summary>
        public string DevicesView_Error_Unknown
        {
            get
            {
                return ResourceManager.GetString("DevicesView_Error_Unknown", this.resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Vous pouvez installer sur un maximum de 5 ordinateurs, tablettes ou téléphones..
        /// </summary>
        public string DevicesView_MaxDevices
        {
            get
            {
                return ResourceManager.GetString("DevicesView_MaxDevices", this.resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Prochain changement le {0}.
        /// </summary>
        public string DevicesView_NextChangeDate
        {
            get
            {
                return ResourceManager.GetString("DevicesView_NextChangeDate", this.resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à
        ///Il vous reste {0} changement(s) possible(s) ce mois-ci.
        /// </summary>
        public string DevicesView_RemainingChanges
        {
            get
            {
                return ResourceManager.GetString("DevicesView_RemainingChanges", this.resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer une machine.
        /// </summary>
        public string DevicesView_RemovedDevice
        {
            get
            {
                return ResourceManager.GetString("DevicesView_RemovedDevice", this.resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pour retirer un appareil de votre licence, veuillez choisir dans la liste ci-dessous quel appareil vous souhaitez supprimer..
        /// </summary>
        public string DevicesView_RemovedDeviceDescription1
        {
            get
            {
                return ResourceManager.GetString("DevicesView_RemovedDeviceDescription1", this.resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Pour installer une nouvelle machine, il suffit ensuite de réinstaller l&apos;application avec le compte correspondant..
        /// </summary>
        public string DevicesView_RemovedDeviceDescription2
        {
            get
            {
                return ResourceManager.GetString("DevicesView_RemovedDeviceDescription2", this.resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Fermer.
        /// </summary>
        public string DevicesView_RemovedDevice_Close_Button
        {
            get
            {
                return ResourceManager.GetString("DevicesView_RemovedDevice_Close_Button", this.resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Confirmer la suppression de l&apos;appareil.
        /// </summary>
        public string DevicesView_RemovedDevice_ConfirmText
        {
            get
            {
                return ResourceManager.GetString("DevicesView_RemovedDevice_ConfirmText", this.resourceCulture);
            }
        }

        /// <summary>
        ///   Recherche une chaîne localisée semblable à Supprimer.
        /// </summary>
        public string DevicesView_RemovedDevice_Delete_Button
        {
            get
            {
                return ResourceManager.GetString("DevicesView_RemovedDevice_Delete_Button", this.resourceCulture);
            }
        }

        /// <summary>
        /// La culture de la ressource actuelle de cette classe de ressource fortement typée.
        ///</summary>
        public global::System.Globalization.CultureInfo ResourceCulture
        {
            get
            {
                return this.resourceCulture;
            }
            set
            {
                this.resourceCulture = value;
                this.Refresh();
            }
        }

        /// <summary>
        /// Refresh resources property
        ///</summary>
        public void Refresh()
        {
            this.OnPropertyChanged("DevicesView_Error_LicenceExist");
            this.OnPropertyChanged("DevicesView_Error_Unknown");
            this.OnPropertyChanged("DevicesView_MaxDevices");
            this.OnPropertyChanged("DevicesView_NextChangeDate");
            this.OnPropertyChanged("DevicesView_RemainingChanges");
            this.OnPropertyChanged("DevicesView_RemovedDevice");
            this.OnPropertyChanged("DevicesView_RemovedDeviceDescription1");
            this.OnPropertyChanged("DevicesView_RemovedDeviceDescription2");
            this.OnPropertyChanged("DevicesView_RemovedDevice_Close_Button");
            this.OnPropertyChanged("DevicesView_RemovedDevice_ConfirmText");
            this.OnPropertyChanged("DevicesView_RemovedDevice_Delete_Button");
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
