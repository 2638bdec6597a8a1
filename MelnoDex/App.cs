/*
 * Keeps an out-of-browser Silverlight client current and sets up its runtime. The constructor
 * starts an update check that runs only out of browser: it reads a stored Last-Modified value,
 * asks the server for the package headers, and when the package is newer it downloads it and
 * overwrites each matching installed application.xap. The user is then asked to relaunch. Startup
 * builds the shell, keeps a single running instance where the platform allows it, registers and
 * starts services, merges styles and shows the main view. Window placement is saved to isolated
 * storage settings.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Messaging;
using Microsoft.Runtime.CompilerServices;
using NExtensions;
using NExtensions.Connectivity;
using NExtensions.InversionOfControl;
using MelnoDex.Core;
using MelnoDex.Core.Configuration;
using MelnoDex.Core.Impl.Services;
using MelnoDex.Core.Messaging;
using MelnoDex.Core.Services;
using MelnoDex.Utils;
using MelnoDex.Views;
using GalaSoft.MvvmLight.Messaging;

namespace MelnoDex
{
    public partial class App : Application
   {
   /// <summary>
   /// Isolated storage keys for the saved window rectangle and maximized flag, written together by
   /// StoreWindowProperties.
   /// </summary>
   private const string LastWindowConfigurationKey = "OOB_WINDOW_PROPERTIES";
   private const string LastWindowStateKey = "OOB_WINDOW_STATE";
   /// <summary>
   /// Kept in a field so the named receiver keeps listening and blocks a second instance for the
   /// app's lifetime.
   /// </summary>
   private LocalMessageReceiver singleInstanceReceiver;
   
   public App()
   {
      Startup += OnApplicationStartup;
      Exit += OnApplicationExit;
      this.UnhandledException += OnApplicationUnhandledException;

      InitializeComponent();
#pragma warning disable 4014
      // The task is not awaited, so the constructor returns at once; the continuation runs on the
      // UI thread because it shows a MessageBox and closes the window.
      CheckUpdateAndDownload().ContinueWith(t =>
                                                {
                                                   // Result is true only after a newer package was
                                                   // written; every failure path ends in false, so
                                                   // reading Result does not throw here.
                                                   if (t.Result)
                                                   {
                                                      MessageBox.Show("L'application MelnoDex a été mise à jour, veuillez relancer l'application pour finaliser l'installation.");
                                                      Application.Current.MainWindow.Close();
                                                   }
                                                }, TaskScheduler.FromCurrentSynchronizationContext());
#pragma warning restore 4014
   }

      public async Task<bool> CheckUpdateAndDownload()
      {
         var tcs = new TaskCompletionSource<bool>();
         // In the browser there is no installed package to replace, so the check ends as false
         // without any network call.
         if (!this.IsRunningOutOfBrowser)
         {
            tcs.TrySetResult(false);
         }
         else
         {
            try
            {
               var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MelnoDex", "update");
               DateTime? lastUpdateDateParsed=null; 
               // A missing or unparsable stamp file leaves the date null, which forces a download
               // below.
               try
               {
                  DateTime value;
                  if (DateTime.TryParse(File.ReadAllText(path), out value))
                  {
                     lastUpdateDateParsed = value;
                  }
               }
               catch
               {
               }

               var appUri = Application.Current.Host.Source;
               var webRequest = WebRequest.CreateHttp(appUri);
               // HEAD fetches only the headers, so the Last-Modified date is checked without
               // downloading the package.
               webRequest.Method = "HEAD"; 
               
               using var response = (HttpWebResponse)await webRequest.GetResponseAsync();
               String lmd = response.Headers[HttpRequestHeader.LastModified];

               DateTime lastModifiedTime;
               // If the header is absent or unparsable, lastModifiedTime stays DateTime.MinValue,
               // which is never newer than a stored date.
               DateTime.TryParse(lmd, out lastModifiedTime);
               // With a null stored date the lifted comparison is false, so the null test alone
               // triggers the update on first run.
               if (lastModifiedTime > lastUpdateDateParsed || lastUpdateDateParsed==null)
               {
                  using var xap = await new WebClient().OpenReadTaskAsync(appUri);
                  var stream = new MemoryStream();
                  xap.CopyTo(stream);
                  UpdateApplication(stream.ToArray());
                  Directory.CreateDirectory(Path.GetDirectoryName(path));
                  // The raw header string is stored, so the next run parses the same text and
                  // compares like with like.
                  File.WriteAllText(path, lmd);
                  tcs.TrySetResult(true);
               }
            }
            catch
            {
            }
            finally
            {
               // Ensures the task completes as false when no update was needed or any step threw.
               if (!tcs.Task.IsCompleted)
                  tcs.TrySetResult(false);
            }
         }
         return await tcs.Task;
      }

      private void UpdateApplication(byte[] xapBytes)
      {
         // Get the URI of the current application.
         var appUri = Application.Current.Host.Source;

         // Get the folder that includes the application and the URI fragment.
         var applicationFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
         var directoryPattern = Path.Combine(applicationFolder, "Microsoft", "Silverlight", "OutOfBrowser");
         // Out-of-browser install folders end with the host name, so this pattern narrows the
         // search to installs from this server.
         var directories = Directory.EnumerateDirectories(directoryPattern, "*."+appUri.Host);
         var enumerable = directories as string[] ?? directories.ToArray();
         foreach (string path in enumerable)
         {
            // Check if this is the correct folder by looking at the URI in System.Windows.Application.
            string metaFile = Path.Combine(path, "metadata");
            if (File.Exists(metaFile))
            {
               // The metadata file is read as UTF-16; only folders whose metadata mentions this
               // app's source URI are overwritten, and every such folder is.
               var text = File.ReadAllText(metaFile, Encoding.Unicode);
               if (text.IndexOf(appUri.OriginalString, StringComparison.OrdinalIgnoreCase) >= 0)
               {
                  // This is the correct folder so write the file.
                  File.WriteAllBytes(Path.Combine(path, "application.xap"), xapBytes);
               }
            }
         }
      }

      public void StoreWindowProperties(bool isMaximized, Rect rect)
      {
         // Both keys are removed and reassigned, then Save persists them together.
         IsolatedStorageSettings.ApplicationSettings.Remove(LastWindowStateKey);
         IsolatedStorageSettings.ApplicationSettings.Remove(LastWindowConfigurationKey);
         IsolatedStorageSettings.ApplicationSettings[LastWindowStateKey] = isMaximized;
         IsolatedStorageSettings.ApplicationSettings[LastWindowConfigurationKey] = rect;
         IsolatedStorageSettings.ApplicationSettings.Save();
      }

      private void OnApplicationExit(object sender, EventArgs e)
      {
      }

      private void OnApplicationStartup(object sender, StartupEventArgs e)
      {
         var shell = new Shell(true);
         this.RootVisual = shell;


         // rechercher d'autre instance ouverte de l'application
         // Note: pas possible sur mac
         if (this.IsRunningOutOfBrowser && Environment.OSVersion.Platform != PlatformID.MacOSX)
            try
            {
               (this.singleInstanceReceiver = new LocalMessageReceiver("MelnoDexV2SingleInstance")).Listen();
            }
            catch (ListenFailedException)
            {
               // Listen fails when another instance already owns the receiver name, so this
               // instance closes itself.
               MainWindow.Close();
            }

         // Registered before assembly initialization and the service calls that follow.
         IoC.Register<IMessenger>(Messenger.Default);


         Initializer.InitializeAssemblies(typeof(App).Assembly,
                                          typeof(ISharedDownloadListManager).Assembly,
                                          typeof(SharedDownloadListManager).Assembly,
                                          typeof(INetworkConnectivity).Assembly);


         // initialisation du réseau
         IoC.Get<INetworkConnectivity>().Start();

         // initialisation de la config
         IoC.Get<IMelnoDexConfiguration>().Initialize();

         // initialisation liens directes
         DeeplinkHandler.Initialize();

         // initialisation des videos téléchargés
         IoC.Get<IRecordedVideosManager>().LoadRecords();

         // Styles are merged before MainView is created so its resources can be found.
         Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/MelnoDex.Common;component/Styles/CommonStyles.xaml", UriKind.Relative) });
         Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/MelnoDex;component/Common/StandardStyles.xaml", UriKind.Relative) });

         // Without elevated permissions the local file access used by the update path is
         // unavailable, so the user is warned.
         if (!this.HasElevatedPermissions)
         {
            MessageBox.Show(MelnoDex.Resources.Resources.Instance.Application_Permission_Message);
         }
         shell.Content = new MainView();
         ((System.Windows.Media.Animation.Storyboard)shell.Resources["HideSplashscreenSB"]).Begin();
      }

      private void OnApplicationUnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
      {
         // Marking every unhandled exception as handled keeps the application running instead of
         // tearing it down.
         e.Handled = true;
      }
   }
}
