using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MelnoDex.UserControls
{
    /// <summary>
    /// Asks the user to confirm: a title, two lines, a confirm button and a cancel button.
    /// </summary>
    public partial class ConfirmationControl : ChildWindow
    {
        public ConfirmationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Text of the cancel button, when not the default one.
        /// </summary>
        public string CancelButtonText
        {
            set { cancelButton.Content = value; }
        }

        /// <summary>
        /// Shows the dialog (without its cancel button when hideCancelButton); the task gives true once the
        /// confirm button was clicked, false once the dialog was closed otherwise.
        /// </summary>
        public Task<bool> Show(string title, string line1, string line2, string confirmButtonText, bool hideCancelButton)
        {
            Title = title;
            line1TextBlock.Text = line1;
            line2TextBlock.Text = line2;
            confirmButton.Content = confirmButtonText;
            cancelButton.Visibility = hideCancelButton ? Visibility.Collapsed : Visibility.Visible;
            var closed = new TaskCompletionSource<bool>();
            Closed += (s, e) => closed.TrySetResult(DialogResult == true);
            Show();
            return closed.Task;
        }

        private void ConfirmClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
