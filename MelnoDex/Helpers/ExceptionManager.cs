using System;
using System.Net;
using System.Threading.Tasks;
using MelnoDex.Core.Services;
using MelnoDex.UserControls;
using NExtensions.InversionOfControl;

namespace MelnoDex.Helpers
{
    /// <summary>
    /// Shows an error to the user and, when the user accepts, sends its report.
    /// </summary>
    public static class ExceptionManager
    {
        public static async Task ShowError(Exception ex)
        {
            var resources = Resources.Resources.Instance;
            var confirmation = new ConfirmationControl { CancelButtonText = resources.ExceptionManager_NoSendReportButton };
            if (await confirmation.Show(resources.ExceptionManager_ErrorOccurred, GetMessage(ex), resources.ExceptionManager_SendErrorReport, resources.ExceptionManager_SendReportButton, false))
            {
                await IoC.Get<IMelnoDexService>().SendReport(ex);
            }
        }

        /// <summary>
        /// A failed request is told by its cause; any other error by its own message.
        /// </summary>
        private static string GetMessage(Exception ex)
        {
            var resources = Resources.Resources.Instance;
            var webException = ex as WebException;
            if (webException == null)
            {
                return ex.Message;
            }
            var response = webException.Response as HttpWebResponse;
            if (response != null)
            {
                return response.StatusCode == HttpStatusCode.BadRequest ? resources.ExceptionManager_BadRequest : resources.ExceptionManager_CommunicationFailed;
            }
            return resources.ExceptionManager_UnableToContactServer + " " + resources.ExceptionManager_VerifyConnection;
        }
    }
}
