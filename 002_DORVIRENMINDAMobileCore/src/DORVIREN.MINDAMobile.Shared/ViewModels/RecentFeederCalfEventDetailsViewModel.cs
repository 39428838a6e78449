/*
 * Formats one feeder calf event as display strings for its details screen: production type, birth
 * and sale dates in local time, and origin and destination locations. Every property reads the
 * base class's Event through an "as" cast, so Event must be a feeder calf event for these getters
 * to work.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecentFeederCalfEventDetailsViewModel : RecentNaitOnlyEventDetailsViewModel
    {
        private NaitOnlyFeederCalfEvent _naitOnlyFeederCalfEvent => Event as NaitOnlyFeederCalfEvent;

        public string ProductionSummary => _naitOnlyFeederCalfEvent.Data.ProductionType.Description.HumanReadableString();

        /// <summary>
        /// A missing date reads "Unknown", and a stored date is converted to local time before
        /// formatting.
        /// </summary>
        public string BirthDateSummary => $"Birth date: {(_naitOnlyFeederCalfEvent.Data.BirthDate.HasValue ? _naitOnlyFeederCalfEvent.Data.BirthDate.Value.ToLocalTime().GetDateTheWayEliLikesIt() : "Unknown")}";

        public string SaleDateSummary => $"Sale date: {(_naitOnlyFeederCalfEvent.Data.SaleDate.HasValue ? _naitOnlyFeederCalfEvent.Data.SaleDate.Value.ToLocalTime().GetDateTheWayEliLikesIt() : "Unknown")}";
        public string LocationSummary
        {
            get
            {
                
                // Without a number the name is not shown, even if one is stored.
                if (_naitOnlyFeederCalfEvent.Data.NaitLocationNumber == null)
                {
                    return "Location not recorded";
                }

                
                var locationInfo = $"{_naitOnlyFeederCalfEvent.Data.NaitLocationNumber}";
                // A blank name is left off, so number 12345 with no name gives "From: 12345", and
                // with a name gives "From: 12345 - " followed by that name.
                if (!string.IsNullOrWhiteSpace(_naitOnlyFeederCalfEvent.Data.NaitLocationName))
                {
                    locationInfo += $" - {_naitOnlyFeederCalfEvent.Data.NaitLocationName}";
                }

                return $"From: {locationInfo}";
            }
        }
        public string DestinationSummary
        {
            get
            {
                
                if (_naitOnlyFeederCalfEvent.Data.NaitDestinationLocationNumber == null)
                {
                    return "Location not recorded";
                }

                // Destination number 1 is shown as the accredited entity text instead of a number
                // and name.
                if (_naitOnlyFeederCalfEvent.Data.NaitDestinationLocationNumber == 1)
                {
                    return "Destination: " + MobileAppConstants.AccreditedEntityText;
                }
                
                var locationInfo = $"{_naitOnlyFeederCalfEvent.Data.NaitDestinationLocationNumber}";
                if (!string.IsNullOrWhiteSpace(_naitOnlyFeederCalfEvent.Data.NaitDestinationLocationName))
                {
                    locationInfo += $" - {_naitOnlyFeederCalfEvent.Data.NaitDestinationLocationName}";
                }

                return $"Destination: {locationInfo}";
            }
        }
    }
}
