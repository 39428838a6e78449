using System;
using System.Text.RegularExpressions;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    public class FirebaseHelper
    {
        /// <summary>
        /// Event ids must be &lt;= 40 chars.
        /// This method reformats <see cref="AvailableEvent"/> ids to be 40 or less chars.
        /// </summary>
        public static string FixEventId(string eventId)
        {
            if (string.IsNullOrWhiteSpace(eventId))
            {
                return "unknown";
            }

            eventId = Regex.Replace(eventId, @"[^a-zA-Z0-9_]+", "_", RegexOptions.Compiled);

            return eventId.Substring(0, Math.Min(40, eventId.Length));
        }
    }
}
