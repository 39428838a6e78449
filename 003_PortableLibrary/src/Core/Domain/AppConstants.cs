using System;

namespace DORVIREN.MINDASuite.Core.Domain
{
    public static class AppConstants
    {
        public const string TAG = "MINDA";

        /// <summary>
        /// Base URL of the MINDA web API, from the MINDA_API_URL setting of this machine.
        /// </summary>
        public static string MINDA_API_URL
        {
            get { return Setting("MINDA_API_URL"); }
        }

        /// <summary>
        /// Base URL of the MINDA sign-in (STS) server, from the MINDA_STS_URL setting of this machine.
        /// </summary>
        public static string MINDA_STS_URL
        {
            get { return Setting("MINDA_STS_URL"); }
        }

        public static string AuthTokenEndPointUri
        {
            get { return string.Format("{0}/oauth/token", MINDA_STS_URL); }
        }

        public static string Setting(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);

            if (string.IsNullOrWhiteSpace(value))
                throw new InvalidOperationException($"The setting {name} is not set: it must hold the base URL of the MINDA service this app talks to.");

            return value.Trim().TrimEnd('/');
        }
    }
}
