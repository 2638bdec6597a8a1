/*
 * Carries the text read from the links file to InputParameterDetected handlers, in a settable
 * Content property.
 */
using System;

namespace TELRENO.Common
{
    public class InputParameterEventArgs : EventArgs
    {
        #region Constructor
        public InputParameterEventArgs(string content)
        {
            this.Content = content;
        }
        #endregion

        #region Properties

        public string Content { get; set; }

        #endregion
    }
}
