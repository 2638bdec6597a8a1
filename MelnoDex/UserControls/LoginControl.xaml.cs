/*
 * Checks that both fields are filled, then awaits the authenticate call with the validate button
 * disabled. It shows an inline message when the call returns false and an error dialog when it
 * throws. Show wraps the window's Closed event in a task so callers can await the dialog, and Hide
 * closes it, which completes that task.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MelnoDex.Core.Services;
using MelnoDex.Helpers;
using NExtensions;
using NExtensions.InversionOfControl;

namespace MelnoDex.UserControls
{
    /// <summary>
    /// Sign-in dialog: the e-mail and password go to IUserInfoManager.Authenticate; a success changes the client
    /// id, whose message has the home page hide the dialog.
    /// </summary>
    public partial class LoginControl : ChildWindow
    {
        public LoginControl()
        {
            InitializeComponent();
            DataContext = MelnoDex.Resources.Resources.Instance;
            Title = MelnoDex.Resources.Resources.Instance.LoginPage_Title;
        }

        /// <summary>
        /// Shows the dialog; the task completes when it is closed.
        /// </summary>
        public new Task Show()
        {
            var closed = new TaskCompletionSource<bool>();
            Closed += (s, e) => closed.TrySetResult(true);
            base.Show();
            return closed.Task;
        }

        public void Hide()
        {
            Close();
        }

        private async void ValidateClick(object sender, RoutedEventArgs e)
        {
            errorTextBlock.Text = string.Empty;
            // The e-mail must hold a non-space character, but a password made only of spaces
            // passes this check.
            if (string.IsNullOrWhiteSpace(emailTextBox.Text) || string.IsNullOrEmpty(passwordBox.Password))
            {
                errorTextBlock.Text = MelnoDex.Resources.Resources.Instance.LoginPage_Error_Empty_fields;
                return;
            }

            // Disabling the button stops a second click from starting another Authenticate while
            // the first is awaited; finally re-enables it on every path.
            validateButton.IsEnabled = false;
            try
            {
                // Only the e-mail is trimmed; the password is sent exactly as typed.
                if (!await IoC.Get<IUserInfoManager>().Authenticate(emailTextBox.Text.Trim(), passwordBox.Password))
                {
                    errorTextBlock.Text = MelnoDex.Resources.Resources.Instance.LoginPage_Error_Login;
                }
            }
            catch (Exception ex)
            {
                // As an async void handler, this method has no caller for an exception to reach,
                // so every failure ends here.
                ExceptionManager.ShowError(ex).DoNotWait();
            }
            finally
            {
                validateButton.IsEnabled = true;
            }
        }
    }
}
