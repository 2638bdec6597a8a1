/*
 * Shows a child window where the user picks an audio track and a caption track from two
 * dictionaries. Either combo box is hidden when its dictionary is null or empty. The static Show
 * opens the window and returns a task that waits on a reset event, which the Closed handler sets.
 * The task then reads the two indices stored by the Validate or Cancel handler. Each handler must
 * store its indices before setting DialogResult, because that closes the window and releases the
 * waiting task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using MelnoDex.Core.Services;
using NExtensions.InversionOfControl;
using System.Threading.Tasks;

namespace MelnoDex.Core.Player.Controls
{
    public partial class AudioChoicePopup : ChildWindow
    {
        private int selectedAudio;
        private int selectedCaption;
        
        public AudioChoicePopup(Dictionary<string, string> availableAudios, Dictionary<string, string> availableCaptions)
        {
            InitializeComponent();

            if (availableAudios != null && availableAudios.Any())
            {
                this.audioCombo.ItemsSource = availableAudios;
            }
            else
            {
                this.audioCombo.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (availableCaptions != null && availableCaptions.Any())
            {
                this.captionCombo.ItemsSource = availableCaptions;
            }
            else
            {
                this.captionCombo.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The returned task holds a pool thread blocked until the window closes; the Closed
        /// handler unsubscribes itself, so it runs for the first close only.
        /// </summary>
        public static Task<Tuple<int, int>> Show(Dictionary<string, string> availableAudios, Dictionary<string, string> availableCaptions)
        {
            var popup = new AudioChoicePopup(availableAudios, availableCaptions);
            var resetEvent = new ManualResetEvent(false);
            EventHandler hdl = null;
            hdl = (s, e) =>
            {
                popup.Closed -= hdl;
                resetEvent.Set();
            };

            popup.Closed += hdl;
            popup.Show();

            return TaskEx.Run(() =>
                                  {
                                      resetEvent.WaitOne();
                                      return Tuple.Create(popup.selectedAudio, popup.selectedCaption);
                                  });
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            this.selectedAudio = 0;
            this.selectedCaption = 0;
            this.DialogResult = false;
        }

        private void ValidateClick(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, including a collapsed combo with no
            // items, so callers can receive -1 as well as a valid index.
            this.selectedAudio = this.audioCombo.SelectedIndex;
            this.selectedCaption = this.captionCombo.SelectedIndex;

            // IsChecked is nullable; only an explicit true sets AskForLanguageEachTime to false,
            // while false or null leaves the setting as it is.
            if (this.dontAskNextTimeCheckBox.IsChecked.HasValue)
            {
                if (this.dontAskNextTimeCheckBox.IsChecked.Value)
                {
                    IoC.Get<IUserInfoManager>().AskForLanguageEachTime = false;
                }
            }

            this.DialogResult = true;
        }
    }
}
