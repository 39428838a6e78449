/*
 * Wraps one feeder calf event as a list row. It turns the event's data into display strings and
 * exposes its status and last modified time, which the view model uses for sorting.
 */
using System;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecentNaitOnlyFeederCalfGroupModel
    {
        public bool DateHeaderVisible = true;
        public NaitOnlyFeederCalfEvent Event;

        public RecentNaitOnlyFeederCalfGroupModel(NaitOnlyFeederCalfEvent feederCalfEvent)
        {
            Event = feederCalfEvent;
        }

        public EventStatus Status => Event.Status;

        /// <summary>
        /// Counts every associated EID, selected or not, so one gives "1 animal" and four give "4
        /// animals".
        /// </summary>
        public string AnimalSummary => $"{Event.AssociatedEids.Count()} animal{(Event.AssociatedEids.Count() == 1 ? "" : "s")}";

        public string FeederCalfProductionTypeSummary => Event.Data.ProductionType.Description.HumanReadableString();

        public string BirthDateSummary => "Birth date: " + GetBirthDateFromEvent();
        
        private string GetBirthDateFromEvent()
        {
            if (Event.Data.BirthDate != null)
            {
                return Event.Data.BirthDate.Value.ToLocalTime().GetDateTheWayEliLikesIt();
            }
            return "Unknown";
        }

        public string LocationSummary
        {
            get
            {
                
                // Only the destination is summarised here, and number 1 maps to the accredited
                // entity text.
                if (Event.Data.NaitDestinationLocationNumber == null)
                {
                    return "Destination: Not recorded";
                }

                if (Event.Data.NaitDestinationLocationNumber.Value == 1)
                {
                    return "Destination: " + MobileAppConstants.AccreditedEntityText;
                }
                
                var locationInfo = $"{Event.Data.NaitDestinationLocationNumber}";
                if (!string.IsNullOrWhiteSpace(Event.Data.NaitDestinationLocationName))
                {
                    locationInfo += $" - {Event.Data.NaitDestinationLocationName}";
                }

                return $"Destination: {locationInfo}";
            }
        }

        /// <summary>
        /// A missing time becomes DateTime.MaxValue, so such rows come first within their day in
        /// the view model's descending sort.
        /// </summary>
        public DateTime LastModifiedTime => Event.LastModifiedTime ?? DateTime.MaxValue;
    }
}
