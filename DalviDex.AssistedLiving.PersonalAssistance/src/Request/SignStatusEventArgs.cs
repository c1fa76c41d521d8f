/*
 * Carries a signing status string and an optional QR code to event handlers; the one-argument
 * constructor sets QrCode to an empty string, never null.
 */
using System;

namespace DalviDex.AssistedLiving.PersonalAssistance.Request
{
    public class SignStatusEventArgs : EventArgs
    {
        public SignStatusEventArgs(string signingStatus)
        {
            SigningStatus = signingStatus;
            QrCode = string.Empty;
        }

        public SignStatusEventArgs(string signingStatus, string qrCode)
        {
            SigningStatus = signingStatus;
            QrCode = qrCode;
        }

        public string SigningStatus { get; }

        public string QrCode { get; }
    }
}
