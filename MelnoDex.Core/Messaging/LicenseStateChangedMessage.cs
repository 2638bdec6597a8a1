/*
 * Pairs a key ID with the licenses it concerns; both are freely settable.
 */
using System;

namespace MelnoDex.Core.Messaging
{
    public class LicenseStateChangedMessage
    {
        public Guid KeyId { get; set; }

        public MediaLicense[] Licenses { get; set; }
    }
}
