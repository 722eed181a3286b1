// Stand-in for the licence server client (CloudLicensing.CLIC), standalone or floating. No licence server is
// reached and no licence is ever held: every activation, trial, checkout and validation answers "not licensed",
// and License stays null. The host ID is a plain value made from the machine name, not a key.
using System;

namespace CloudLicensing
{
    public class CLIC
    {
        public const string NotLicensedMessage = "Not licensed: no licence server is available.";

        public CLIC(bool floating)
        {
            IsFloating = floating;
        }

        public bool IsFloating { get; }

        /// <summary>This machine's ID as the licence server would be told it.</summary>
        public string HostId => Environment.MachineName.ToUpperInvariant();

        /// <summary>The licence held; always null here.</summary>
        public CLICLicense License => null;

        /// <summary>The text of the last answer.</summary>
        public string Message { get; private set; } = NotLicensedMessage;

        /// <summary>Checks the stored licence with the server. Always false (not licensed).</summary>
        public bool Validate() => Refuse();

        /// <summary>Activates a licence with an activation key. Always false (not licensed).</summary>
        public bool Activate(string activationKey) => Refuse();

        /// <summary>Activates a trial licence. Always false (not licensed).</summary>
        public bool ActivateTrial() => Refuse();

        /// <summary>Hands the licence back to the server. Always false (there is none).</summary>
        public bool Deactivate() => Refuse();

        /// <summary>Checks a floating licence out of the server. Always false (not licensed).</summary>
        public bool Checkout() => Refuse();

        bool Refuse()
        {
            Message = NotLicensedMessage;
            return false;
        }
    }

    /// <summary>A licence as the server describes it. The stand-in never makes one.</summary>
    public class CLICLicense
    {
        CLICLicense()
        {
        }

        public string Id { get; private set; }
        public string HostId { get; private set; }
        public string LocalId { get; private set; }
    }
}
