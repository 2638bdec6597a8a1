using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelnoDex.Core.Resources;
using MelnoDex.Core.Services;
using Microsoft.MediaPlatform.EnhancedMovies.Cache;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Plugins;
using Microsoft.SilverlightMediaFramework.Plugins.Primitives;
using Microsoft.SilverlightMediaFramework.Plugins.SmoothStreaming;
using Microsoft.SilverlightMediaFramework.Utilities.Metadata;
using NExtensions.InversionOfControl;

namespace MelnoDex.Core.Player.Controls
{
    /// <summary>
    ///     Player contrôle custom pour MelnoDex (gestion des liens, détail titre, etc).
    /// </summary>
    public class Player : SMFPlayer
    {
        #region DependencyProperty

        /// <summary>
        ///     The AudioSelectionVisibility property.
        /// </summary>
        public static readonly DependencyProperty AudioSelectionVisibilityProperty =
            DependencyProperty.Register("AudioSelectionVisibility", typeof (Visibility), typeof (Player), null);

        /// <summary>
        ///     The CanChooseAudio property.
        /// </summary>
        public static readonly DependencyProperty CanChooseAudioProperty =
            DependencyProperty.Register("CanChooseAudio", typeof (bool), typeof (Player), null);

        public static readonly DependencyProperty IsStreamedProperty =
            DependencyProperty.Register("IsStreamed", typeof (bool), typeof (Player), null);

        /// <summary>
        ///     The AvailableCaptions property.
        /// </summary>
        public static readonly DependencyProperty AvailableCaptionsProperty =
            DependencyProperty.Register("AvailableCaptions", typeof (Dictionary<string, string>), typeof (Player),
                new PropertyMetadata((d, e) => ((Player) d).RefreshCanChooseAudio()));

        /// <summary>
        ///     The AvailableLanguages property.
        /// </summary>
        public static readonly DependencyProperty AvailableLanguagesProperty =
            DependencyProperty.Register("AvailableLanguages", typeof (Dictionary<string, string>), typeof (Player),
                new PropertyMetadata((d, e) => ((Player) d).RefreshCanChooseAudio()));

        public static readonly DependencyProperty DetailContextProperty =
            DependencyProperty.Register("DetailContext", typeof (object), typeof (Player), null);

        public static readonly DependencyProperty DetailTemplateProperty =
            DependencyProperty.Register("DetailTemplate", typeof (DataTemplate), typeof (Player), null);

        public static readonly DependencyProperty IsClosedCaptionsEnabledProperty =
            DependencyProperty.Register("IsClosedCaptionsEnabled", typeof (bool), typeof (Player), null);

        public static readonly DependencyProperty IsDownloadingProperty =
            DependencyProperty.Register("IsDownloading", typeof (bool), typeof (Player), null);

        public static readonly DependencyProperty BitrateMonitorVisibilityProperty =
            DependencyProperty.Register("BitrateMonitorVisibility", typeof(Visibility), typeof(Player), null);
        /// <summary>
        ///     The SelectedAudio property.
        /// </summary>
        public static readonly DependencyProperty SelectedAudioProperty =
            DependencyProperty.Register("SelectedAudio", typeof (KeyValuePair<string, string>), typeof (Player),
                new PropertyMetadata((d, e) => ((Player) d).OnSelectedAudioChanged((KeyValuePair<string, string>) e.OldValue, (KeyValuePair<string, string>) e.NewValue)));

        /// <summary>
        ///     The SelectedCaption property.
        /// </summary>
        public static readonly DependencyProperty SelectedCaptionProperty =
            DependencyProperty.Register("SelectedCaption", typeof (KeyValuePair<string, string>), typeof (Player), 
                new PropertyMetadata((d, e) => ((Player) d).OnSelectedCaptionChanged((KeyValuePair<string, string>)e.OldValue,  (KeyValuePair<string, string>)e.NewValue)));
        
        /// <summary>
        /// Gets or sets the audio selection visibility
        /// </summary>
        public Visibility AudioSelectionVisibility
        {
            get { return (Visibility) GetValue(AudioSelectionVisibilityProperty); }
            set { SetValue(AudioSelectionVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets or sets the can choose audio.
        /// </summary>
        public bool CanChooseAudio
        {
            get { return (bool) GetValue(CanChooseAudioProperty); }
            set { SetValue(CanChooseAudioProperty, value); }
        }

        public bool IsStreamed
        {
            get { return (bool)GetValue(IsStreamedProperty); }
            set { SetValue(IsStreamedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the list of available captions.
        /// </summary>
        public Dictionary<string, string> AvailableCaptions
        {
            get { return (Dictionary<string, string>) GetValue(AvailableCaptionsProperty); }
            set { SetValue(AvailableCaptionsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the list of available languages.
        /// </summary>
        public Dictionary<string, string> AvailableLanguages
        {
            get { return (Dictionary<string, string>) GetValue(AvailableLanguagesProperty); }
            set { SetValue(AvailableLanguagesProperty, value); }
        }

        /// <summary>
        /// Gets the current item detail context.
        /// </summary>
        public object DetailContext
        {
            get { return GetValue(DetailContextProperty); }
            set { SetValue(DetailContextProperty, value); }
        }

        /// <summary>
        /// Gets the current item detail template.
        /// </summary>
        public DataTemplate DetailTemplate
        {
            get { return (DataTemplate) GetValue(DetailTemplateProperty); }
            set { SetValue(DetailTemplateProperty, value); }
        }

        public bool IsClosedCaptionsEnabled
        {
            get { return (bool) GetValue(IsClosedCaptionsEnabledProperty); }
            set { SetValue(IsClosedCaptionsEnabledProperty, value); }
        }

        public bool IsDownloading
        {
            get { return (bool) GetValue(IsDownloadingProperty); }
            set { SetValue(IsDownloadingProperty, value); }
        }

        public Visibility BitrateMonitorVisibility
        {
            get { return (Visibility)GetValue(BitrateMonitorVisibilityProperty); }
            set { SetValue(BitrateMonitorVisibilityProperty, value); }
        }

        /// <summary>
        /// Gets the seek to position command.
        /// </summary>
        public NExtensions.Input.Command<double> SeekToPositionCommand
        {
            // A new command instance is created on every read.
            get { return new NExtensions.Input.Command<double>(SeekToPosition); }
        }

        public KeyValuePair<string, string> SelectedAudio
        {
            get { return (KeyValuePair<string, string>) GetValue(SelectedAudioProperty); }
            set { SetValue(SelectedAudioProperty, value); }
        }

        public KeyValuePair<string, string> SelectedCaption
        {
            get { return (KeyValuePair<string, string>) GetValue(SelectedCaptionProperty); }
            set { SetValue(SelectedCaptionProperty, value); }
        }

        #endregion

        #region Fields

        public const string FRENCH_AUDIO = "fr";
        public const string ORIGINAL_AUDIO = "vo";

        public const string CAPTIONS_ON = "on";
        public const string CAPTIONS_OFF = "off";

        private static readonly string[] allowedCaptionStreamSubTypes = { "CAPT", "SUBT", "SMPTE-TT-608" };

        private bool LaunchDownloadForTheFirstTime = true;

        #endregion

        #region Ctor

        public Player()
        {
            DefaultStyleKey = typeof (Player);

            AudioSelectionVisibility = Visibility.Collapsed;

            // Registered on the root visual, so the space bar toggles play and pause anywhere on
            // the page. Events already marked handled are not received. Dispose removes it.
            Application.Current.RootVisual.AddHandler(KeyDownEvent, new KeyEventHandler(OnKeyDown), false);
        }

        /// <summary>
        /// Handler keydown sur la page pour le pause/play sur la barre espace
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space && CurrentPlaylistItem != null)
            {
                if (PlayState == MediaPluginState.Playing)
                {
                    Pause();
                }
                else
                {
                    // Exceptions from Play are swallowed, so a key press never interrupts the
                    // page.
                    try
                    {
                        Play();
                    }
                    catch { }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Met à jour la possibilité de choisir la langue et les sous-titres.
        /// </summary>
        private void RefreshCanChooseAudio()
        {
            // && binds tighter than ||, so this reads as: captions available, or languages
            // available.
            CanChooseAudio = AvailableCaptions != null && AvailableCaptions.Any() ||
                             AvailableLanguages != null && AvailableLanguages.Any();
            AudioSelectionVisibility = CanChooseAudio ? Visibility.Visible : Visibility.Collapsed;
        }

        public override void Dispose()
        {
            try
            {
                // Unhook the progress event so the asset manager no longer calls back into a
                // disposed player.
                if (currentDownloader != null)
                {
                    currentDownloader.DownloadProgress -= mgr_DownloadProgress;
                    currentDownloader = null;
                }

                // The root visual outlives the player, so its key handler is removed.
                Application.Current.RootVisual.RemoveHandler(KeyDownEvent, new KeyEventHandler(OnKeyDown));

                seekBlocker = null;
                downloadSlider = null;
            }
            catch
            {
            }

            base.Dispose();
        }

        /// <summary>
        /// Selects the streams.
        /// </summary>
        public void SelectAudioStreams()
        {
            // An empty or missing audio key counts as French.
            var frenchAudio = String.IsNullOrEmpty(SelectedAudio.Key) || SelectedAudio.Key == FRENCH_AUDIO;

            var showCaptions = SelectedCaption.Key == CAPTIONS_ON;

            // sélection de la langue
            var smoothPlugin = ActiveAdaptiveMediaPlugin as SmoothStreamingMediaPlugin;
            if (smoothPlugin == null || smoothPlugin.CurrentSegment == null)
            {
                return;
            }
            var streams = new List<IMediaStream>();

            if (showCaptions)
            {
                // sélectionne la première idoine avec le bon SubType
                var captionStream =
                    smoothPlugin.CurrentSegment.AvailableStreams
                        .FirstOrDefault(
                            mediaStream => mediaStream.Type == StreamType.CC && allowedCaptionStreamSubTypes.Any(
                                                 i => string.Equals(i, mediaStream.SubType, StringComparison.CurrentCultureIgnoreCase)));
                // No caption stream of an allowed subtype: nothing is added.
                if (captionStream != null)
                {
                    streams.Add(captionStream);
                }
                // Captions stream selected but the built-in caption display is hidden. Without
                // captions the feature is disabled.
                CaptionsVisibility = FeatureVisibility.Hidden;
            }
            else
            {
                CaptionsVisibility = FeatureVisibility.Disabled;
            }

            // sélectionne la première idoine avec la bonne langue et fallback sur langue du premier.
            IMediaStream currentAudioStream = (smoothPlugin.CurrentSegment.AvailableStreams
                                              .FirstOrDefault(
                                                  d => d.Type == StreamType.Audio && frenchAudio == IsFrenchStream(d))) ??
                                              smoothPlugin.CurrentSegment.AvailableStreams
                                                  .FirstOrDefault(d => d.Type == StreamType.Audio);
            // An item without audio stream adds none.
            if (currentAudioStream != null)
            {
                streams.Add(currentAudioStream);
            }
           
            // Only the difference with the current selection is applied. Text streams are never
            // unselected, and nothing is changed when both lists are empty.
            IMediaStream[] newStreamsToSelect =
                streams.Where(d => !smoothPlugin.CurrentSegment.SelectedStreams.Contains(d)).ToArray();
            IMediaStream[] streamsToUnselect = smoothPlugin.CurrentSegment.SelectedStreams
                .Where(d => !streams.Contains(d) && d.Type != StreamType.Text).ToArray();

            if (newStreamsToSelect.Length != 0 || streamsToUnselect.Length != 0)
            {
                smoothPlugin.ModifySegmentSelectedStreams(smoothPlugin.CurrentSegment, newStreamsToSelect,
                    streamsToUnselect);
            }
        }

        #endregion

        #region Methods overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Both template parts are optional; each use checks them for null.
            seekBlocker = GetTemplateChild("SeekBlocker") as Grid;
            downloadSlider = GetTemplateChild("DownloadSlider") as Slider;
        }

        protected override void OnManifestReady()
        {
            base.OnManifestReady();

            // Suppresses the SelectedAudio and SelectedCaption change handlers while the
            // selections are reset and restored. The flag is cleared in the dispatched callback
            // just before a single SelectAudioStreams call.
            isSettingInitialStreams = true;

            // Modifie l'initialisation des langues : si on revient en arrière, on garde
            // les langues choisies. Sinon, on on remet sur l'initialisation à partir des préférences.
            string previousAudioKey = null;
            string previousCaptionsKey = null;
            // The earlier choice is restored only when both an audio key and a caption key were
            // set.
            if (SelectedAudio.Key != null && (SelectedCaption.Key != null))
            {
                previousAudioKey = SelectedAudio.Key;
                previousCaptionsKey = SelectedCaption.Key;
            }

            SelectedAudio = new KeyValuePair<string, string>();
            SelectedCaption = new KeyValuePair<string, string>();

            SetAvailableOptions();

            var userInfo = IoC.Get<IUserInfoManager>();

            // Pas d'initialisation en mode design.
            if (userInfo == null)
            {
                return;
            }
            // The user settings are recorded on the first manifest. On later manifests, a change
            // in those settings discards the earlier choice so the new preferences win.
            if (!string.IsNullOrEmpty(previousAudioUserSettings) && !string.IsNullOrEmpty(previousCaptionsUserSettings))
            {
                if (previousAudioUserSettings != userInfo.AudioLanguage || previousCaptionsUserSettings != userInfo.ClosedCaptionLanguage)
                {
                    // si user settings différents, on oublie le retour
                    previousAudioKey = null;
                    previousCaptionsKey = null;
                }
            }
            else
            {
                previousAudioUserSettings = userInfo.AudioLanguage;
                previousCaptionsUserSettings = userInfo.ClosedCaptionLanguage;
            }

            // Deferred to the dispatcher, so the selections are applied after the rest of this
            // method has run.
            Deployment.Current.Dispatcher.InvokeAsync(() =>
            {
                // Récupération de la langue audio.
                if (previousAudioKey != null && AvailableLanguages.ContainsKey(previousAudioKey))
                {
                    SelectedAudio = AvailableLanguages.FirstOrDefault(d => d.Key == previousAudioKey);
                }
                else if (!string.IsNullOrEmpty(userInfo.AudioLanguage) && AvailableLanguages != null &&
                      AvailableLanguages.ContainsKey(userInfo.AudioLanguage))
                {
                    SelectedAudio = AvailableLanguages.FirstOrDefault(d => d.Key == userInfo.AudioLanguage);
                }

                // Des sous-titres sur le chemin, il y en a rarement...
                if (previousCaptionsKey != null && AvailableCaptions.ContainsKey(previousCaptionsKey))
                {
                    SelectedCaption = AvailableCaptions.FirstOrDefault(d => d.Key == previousCaptionsKey);
                }
                else if (!string.IsNullOrEmpty(userInfo.ClosedCaptionLanguage) && AvailableCaptions != null)
                {
                    if (AvailableCaptions.ContainsKey(userInfo.ClosedCaptionLanguage))
                    {
                        SelectedCaption = AvailableCaptions.FirstOrDefault(d => d.Key == userInfo.ClosedCaptionLanguage);
                    }
                    else if (AvailableCaptions.Count == 1)
                    {
                        if (userInfo.ClosedCaptionLanguage == CAPTIONS_ON)
                        {

                            SelectedCaption = AvailableCaptions.First();
                        }
                    }
                }
                isSettingInitialStreams = false;
                SelectAudioStreams();
            });

            var visual = ActiveAdaptiveMediaPlugin.VisualElement;

            var smoothVisual = visual as Microsoft.Web.Media.SmoothStreaming.SmoothStreamingMediaElement;
            if (smoothVisual != null)
            {
                var currentSegment = smoothVisual.CurrentSegmentIndex;
                if (currentSegment != null)
                {
                    var video =
                        smoothVisual.ManifestInfo.Segments[
                            smoothVisual.CurrentSegmentIndex.Value].AvailableStreams.First(
                                d => d.Type == System.Windows.Media.MediaStreamType.Video);
                    var tracks =
                        video.AvailableTracks.OrderByDescending(d => d.Bitrate).ToArray();

                    // Tracks are ordered by bitrate, highest first. Streamed items keep all tracks
                    // for adaptive switching; otherwise only the highest-bitrate track is
                    // selected.
                    video.SelectTracks(IsStreamed ? tracks : tracks.Take(1).ToArray(), true);
                }
            }
        }

        protected override void OnStreamUnselected(IAdaptiveMediaPlugin mediaPlugin, IMediaStream stream)
        {
            base.OnStreamUnselected(mediaPlugin, stream);
        }

        /// <summary>
        /// Called when the available streams for the playing item have been set
        /// </summary>
        private void SetAvailableOptions()
        {
            // A single audio stream offers no language choice, so the dictionary is left empty and
            // the selector is hidden.
            if (AvailableAudioStreams == null || AvailableAudioStreams.Count() <= 1)
            {
                AvailableLanguages = new Dictionary<string, string>();
            }
            else
            {
                AvailableLanguages = new Dictionary<string, string>
                {
                    {FRENCH_AUDIO, MelnoDex.Core.Resources.Resources.Instance.AudioChoice_FrenchVersion},
                    {ORIGINAL_AUDIO, MelnoDex.Core.Resources.Resources.Instance.AudioChoice_OriginalVersion},
                };
            }

            if (AvailableCaptionStreams == null || !AvailableCaptionStreams.Any())
            {
                AvailableCaptions = new Dictionary<string, string>();
            }
            else
            {
                AvailableCaptions = new Dictionary<string, string>
                {
                    {CAPTIONS_OFF, MelnoDex.Core.Resources.Resources.Instance.AudioChoice_WithoutSubtitles},
                    {CAPTIONS_ON, MelnoDex.Core.Resources.Resources.Instance.AudioChoice_WithSubtitles},
                };
            }
        }

        #endregion

        protected override object SelectAdaptiveCacheProvider()
        {
            // When no local cache applies, the base provider is used.
            return InitCacheAndDownloadProgress() ?? base.SelectAdaptiveCacheProvider();
        }

        /// <summary>
        /// Determine si un flux est en français.
        /// </summary>
        /// <param name="mediaStream"></param>
        /// <returns></returns>
        private static bool IsFrenchStream(IMediaStream mediaStream)
        {
            // A case-insensitive substring match of "fr" on the language or the name, so any value
            // containing those letters counts as French.
            return !String.IsNullOrEmpty(mediaStream.Language) &&
                   mediaStream.Language.IndexOf(FRENCH_AUDIO, StringComparison.OrdinalIgnoreCase) >= 0 ||
                   !String.IsNullOrEmpty(mediaStream.Name) &&
                   mediaStream.Name.IndexOf(FRENCH_AUDIO, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Appelé quand l'audio change.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        private void OnSelectedAudioChanged(KeyValuePair<string, string> oldValue, KeyValuePair<string, string> newValue)
        {
            // appel uniquement si on est en runtime (on sélectionne les flux au chargement)
            if (!isSettingInitialStreams)
            {
                SelectAudioStreams();
            }

            // affichage des sous-titres activés/désactivés
            // An empty key counts as French, as in SelectAudioStreams.
            IsClosedCaptionsEnabled = String.IsNullOrEmpty(newValue.Key) || newValue.Key == FRENCH_AUDIO;

            // hors version française, les sous-titres sont imposés
            if (!IsClosedCaptionsEnabled)
            {
                SelectedCaption = AvailableCaptions.FirstOrDefault(d => d.Key == CAPTIONS_ON);
            }
        }

        /// <summary>
        /// Appelé quand les sous-titres changent
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        private void OnSelectedCaptionChanged(KeyValuePair<string, string> oldValue, KeyValuePair<string, string> newValue)
        {
            // Clearing the displayed captions here keeps them showing after the next stream
            // change.
            Captions.Clear(); // pour que les sous-titres restent sur le changement stream suivant..
            // appel uniquement si on est en runtime (on sélectionne les flux au chargement)
            if (!isSettingInitialStreams)
            {
                SelectAudioStreams();
            }
        }

        // Handle MEDIA OPENED for download progress:
        protected override void OnMediaOpened()
        {
            base.OnMediaOpened();

            if (currentDownloader != null && currentDownloader.AssetLog != null)
            {
                // Comportement par défaut : on repart au début si on a pas tout télécharger
                // ou si on reprend le visionnage d'un vidéo (cas où on supprime la vidéo et recharge le player une fois celle-ci effacée)
                // en mettant le curseur à -2 on est pas remis au début si l'utilisateur reprend la main avant le téléchargement complet
                if ((((EndPosition.TotalSeconds * currentDownloader.AssetLog.TotalProgress) / 100) - 120 < PlaybackPosition.TotalSeconds) ||
                    LaunchDownloadForTheFirstTime)
                {
                    LaunchDownloadForTheFirstTime = false;
                    SeekToPosition( TimeSpan.Zero);
                }

               HandleDownloadProgress(currentDownloader.AssetLog.TotalProgress);
            }
        }

        /// <summary>
        /// Gestion de l'affichage pour la barre de téléchargement
        /// </summary>
        /// <param name="progress"></param>
        private void HandleDownloadProgress(double progress)
        {
            // An exact value of 100 is kept as is, so a complete download unlocks the whole bar
            // with no margin.
            if (progress == 100)
            {
                // Notification au cas où on était en cours de téléchargement.
                IsDownloading = false;
            }
            else
            {
                // on prend 2mn de marge avant d'autoriser le saut
                var newProgress = (EndPosition.TotalSeconds * progress / 100 - 120) / EndPosition.TotalSeconds * 100;
                progress = Math.Max(0, newProgress);
            }

            if (downloadSlider != null)
            {
                downloadSlider.Value = progress;
            }

            // Largeur de la zone de saut : avant et après la zone téléchargée
            if (seekBlocker != null && seekBlocker.ColumnDefinitions.Count >= 2)
            {
                // The two star columns split the blocker in the proportion progress : 100 -
                // progress, so the first column covers the playable part.
                seekBlocker.ColumnDefinitions[0].Width = new GridLength(progress, GridUnitType.Star);
                seekBlocker.ColumnDefinitions[1].Width = new GridLength(100 - progress, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Called when cache download progress.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mgr_DownloadProgress(object sender, PIFFDownloadProgressEventArgs e)
        {
            // A null playlist item means playback stopped. The handler detaches itself and drops
            // the manager, so later events are ignored.
            if (CurrentPlaylistItem == null)
            {
                // Item most likely stopped.
                PIFFAssetManager mgr = sender as PIFFAssetManager;
                if (mgr != null)
                {
                    mgr.DownloadProgress -= mgr_DownloadProgress;
                }
                currentDownloader = null;
                return;
            }

            HandleDownloadProgress(e.TotalPercentDownloaded);
        }

        protected override void OnPlaybackPositionChanged()
        {
            if (downloadSlider != null)
            {
                // The slider value already includes the margin, so this is the last playable
                // second. For example, 46.67 % of 3600 s is about 1680 s.
                double progressMax =( EndPosition.TotalSeconds * downloadSlider.Value) / 100;
                // The bitrate monitor is shown only once playback goes past the playable part.
                var bitrateVisibility = PlaybackPosition.TotalSeconds <= progressMax ? Visibility.Collapsed : Visibility.Visible;

                BitrateMonitorVisibility = bitrateVisibility;
          
                // Empêche de lire sur des zones non téléchargées (sauf pour le streaming : le concept de téléchargement est caduc) :
                if (currentDownloader != null && currentDownloader.AssetLog != null)
                {
                    var isStreaming = false;
                    // Streamed items skip the playback limit; a missing or unparsable
                    // "isStreaming" value counts as not streamed.
                    if (!bool.TryParse(((string)(CurrentPlaylistItem.CustomMetadata.Where(d => d.Key == "isStreaming").Select(d => d.Value)).FirstOrDefault()), out isStreaming))
                    {
                        isStreaming = false;
                    }
                    if (!isStreaming)
                    {
                        var playing = PlayState == MediaPluginState.Playing;

                        if (playing)
                        {
                            // While nothing is playable yet (margin not reached), playback is sent
                            // back to the start instead of being paused.
                            if (progressMax <= 0)
                            {
                                SeekToPosition(TimeSpan.Zero);
                            }
                            else if (PlaybackPosition.TotalSeconds > progressMax)
                            {
                                Pause();
                            }
                        }
                    }
                }
            }

            base.OnPlaybackPositionChanged();
        }

        #region Fields

        private PIFFAssetManager currentDownloader;
        private bool isSettingInitialStreams;
        private Slider downloadSlider;
        private Grid seekBlocker;
        private string previousAudioUserSettings;
        private string previousCaptionsUserSettings;

        #endregion

        /// <summary>
        /// Init the smooth streaming cache and the 
        /// MetaData that need to be pass through AssetInfo
        /// </summary>
        /// <returns></returns>
        private SmoothStreamingCacheImpl InitCacheAndDownloadProgress()
        {
            SmoothStreamingCacheImpl ret = null;
            var currentPlaylistItem = CurrentPlaylistItem;

            // A missing or unparsable "isStreaming" value means false.
            bool isStreaming;
            if (!bool.TryParse(((string)(currentPlaylistItem.CustomMetadata.Where(d => d.Key == "isStreaming").Select(d => d.Value)).FirstOrDefault()), out isStreaming))
            {
                isStreaming = false;
            }

            bool isSmooth;
            if (!bool.TryParse(((string)(currentPlaylistItem.CustomMetadata.Where(d => d.Key == "isSmooth").Select(d => d.Value)).FirstOrDefault()), out isSmooth))
            {
                isSmooth = false;
            }

            // The substring starts at the last '/', so it keeps that slash and matches a last path
            // segment beginning with "manifest".
            isSmooth = isSmooth || currentPlaylistItem.MediaSource.OriginalString.Substring(currentPlaylistItem.MediaSource.OriginalString.LastIndexOf('/')).Contains("/manifest");

            // Local caching is set up only out of browser, for smooth, non-streamed items.
            if (Application.Current.IsRunningOutOfBrowser && !isStreaming && isSmooth)
            {
                string id = ((string)(currentPlaylistItem.CustomMetadata.Where(d => d.Key == "id").Select(d => d.Value)).FirstOrDefault());
                string filepath = ((string)(currentPlaylistItem.CustomMetadata.Where(d => d.Key == "filepath").Select(d => d.Value)).FirstOrDefault());
                AssetInfo assetInfo = new AssetInfo(
                    id,
                    filepath,
                    new List<Uri>() { currentPlaylistItem.MediaSource },
                    0, null,
                    50);

                var visual = ActiveAdaptiveMediaPlugin.VisualElement;
                var smoothVisual = visual as Microsoft.Web.Media.SmoothStreaming.SmoothStreamingMediaElement;

                ret = new SmoothStreamingCacheImpl(assetInfo, smoothVisual);
                // Detach from the previous manager before replacing it, so it no longer updates
                // this player.
                if (currentDownloader != null)
                {
                    currentDownloader.DownloadProgress -= mgr_DownloadProgress;
                }
                // File d'attente de téléchargement : normale à 100% et "en cours" autrement  
                currentDownloader = SmoothStreamingCacheManager.GetAssetManager(assetInfo);
                // The download counts as in progress until its log reports exactly 100.
                IsDownloading = currentDownloader.AssetLog.TotalProgress != 100;

                if (IsDownloading)
                {
                    currentDownloader.DownloadProgress += mgr_DownloadProgress;
                    HandleDownloadProgress(currentDownloader.AssetLog.TotalProgress);
                }
                else
                {
                    HandleDownloadProgress(0);
                }

                ret.InitSmoothStreamingCacheImpl(assetInfo, currentDownloader);
            }
            else if (isStreaming)
            {
                IsDownloading = false;
            }
            return ret;
        }
    }
}
