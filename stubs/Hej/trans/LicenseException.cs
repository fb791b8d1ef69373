// Plain stand-in for the core engine's LicenseException: only the members that src/ calls.
using System;

namespace Saxon.Hej.trans
{
    /// <summary>
    /// Reports a licensing failure; the reason code says why (the codes used by the callers in
    /// src/config: 1 expired, 2 invalid, 3 not found or disabled, 4 feature not covered,
    /// 5 cannot read, 6 wrong configuration).
    /// </summary>
    public class LicenseException : Exception
    {
        public const int CANNOT_READ = 5;
        public const int WRONG_CONFIGURATION = 6;

        private readonly int reason;

        public LicenseException(string message, int reason) : base(message)
        {
            this.reason = reason;
        }

        public int getReason()
        {
            return reason;
        }
    }
}
