/*
 * Adds removal-specific summaries to the details base, and every property branches on whether the
 * removal type is Died. Died events show the location plainly, the type with its died cause, and
 * the disposal method as the third row. Other events prefix the location with "From: " and show a
 * destination as the third row.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class RecentRemovalEventDetailsViewModel : RecentNaitOnlyEventDetailsViewModel
	{
		private NaitOnlyRemovalEvent _naitOnlyRemovalEvent => Event as NaitOnlyRemovalEvent;

		public string LocationSummary
		{
			get
			{
				if (!_naitOnlyRemovalEvent.Data.NaitLocationNumber.HasValue)
				{
					return "Location not recorded";
				}

				var locationSummary = $"{ _naitOnlyRemovalEvent.Data.NaitLocationNumber?.ToString() ?? string.Empty}";
				if (!string.IsNullOrWhiteSpace(_naitOnlyRemovalEvent.Data.NaitLocationName))
				{
					locationSummary += $" - {_naitOnlyRemovalEvent.Data.NaitLocationName}";
				}

				// Location 42 named "North" gives "42 - North" for a died event and "From: 42 -
				// North" otherwise.
				if (IsDiedEvent)
				{
					return locationSummary;
				}

				return $"From: {locationSummary}";
			}
		}

		public bool IsDiedEvent => _naitOnlyRemovalEvent.Data.RemovalType == RemovalType.Died;

		public string RemovalTypeSummary
		{
			get
			{
				if (IsDiedEvent)
				{
                    return $"{_naitOnlyRemovalEvent.Data.RemovalType} - {_naitOnlyRemovalEvent.Data.DiedType.Description.HumanReadableString()}";
				}
				return _naitOnlyRemovalEvent.Data.RemovalType.ToString();
			}
		}

		public string ThirdRowSummary
		{
			get
			{
				if (IsDiedEvent)
				{
					// The row is empty when there is no disposal method or its description is
					// blank.
					if (string.IsNullOrEmpty(_naitOnlyRemovalEvent.Data.DisposalMethod?.Description))
					{
						return string.Empty;
					}

					return _naitOnlyRemovalEvent.Data.DisposalMethod.Description.HumanReadableString();
				}

				return $"Destination: {_destinationSummary}";
			}
		}

		private string _destinationSummary
		{
			get
			{
				if (!_naitOnlyRemovalEvent.Data.NaitDestinationLocationNumber.HasValue)
				{
					return "Location not recorded";
				}

				var destinationLocationSummmary = $"{ _naitOnlyRemovalEvent.Data.NaitDestinationLocationNumber?.ToString() ?? string.Empty}";

                // Destination number 1 returns the accredited-entity text and ignores any
                // destination name.
                if (_naitOnlyRemovalEvent.Data.NaitDestinationLocationNumber.Value == 1)
				{
					return MobileAppConstants.AccreditedEntityText;
				}

                if (!string.IsNullOrWhiteSpace(_naitOnlyRemovalEvent.Data.NaitDestinationLocationName))
				{
                    destinationLocationSummmary += $" - {_naitOnlyRemovalEvent.Data.NaitDestinationLocationName}";
				}

				return destinationLocationSummmary;
			}
		}
	}
}
