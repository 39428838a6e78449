/*
 * Describes one part of a herd download for display: its name, status, failure count and optional
 * duration. The duration is shown as whole seconds.
 */
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;
using System;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class SyncDetailItemViewModel
    {
        public SyncDetailItemViewModel(string name, HerdDownloadPartStatus status, int failures, TimeSpan? timeTaken)
        {
            Name = name;
            Status = status;
            Failures = failures;
            TimeTaken = timeTaken;
        }

        public string Name { get; }

        public TimeSpan? TimeTaken { get; set; }

        public int Failures { get; set; }

        public HerdDownloadPartStatus Status { get; }


        //---View helpers---

        public string TimeTakenString => Humanise(TimeTaken);

        string Humanise(TimeSpan? timeTaken)
        {
            if (!timeTaken.HasValue)
            {
                return "";
            }

            // The cast truncates, so 2.9 s shows as "2s" and 90 s as "90s", not minutes; a missing
            // duration gives an empty string.
            var seconds = (int)timeTaken.Value.TotalSeconds;

            return $"{seconds}s";
        }
    }
}
