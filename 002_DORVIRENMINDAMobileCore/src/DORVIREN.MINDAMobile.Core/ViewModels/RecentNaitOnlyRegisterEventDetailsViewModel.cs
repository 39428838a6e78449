/*
 * Adds register-specific summary strings to the details base. Each one reads the stored event cast
 * to a register event. The cast gives null for any other event type, so these properties need a
 * register event in the session.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class RecentRegisterEventDetailsViewModel : RecentNaitOnlyEventDetailsViewModel
	{
		private NaitOnlyRegisterEvent naitOnlyRegisterEvent => Event as NaitOnlyRegisterEvent;

		public string ProductionSummary => naitOnlyRegisterEvent.Data.ProductionType.Description.HumanReadableString();

		/// <summary>
		/// The birth date is shown in local time, or as "Unknown" when absent.
		/// </summary>
		public string BirthDateSummary => $"Birth date: {(naitOnlyRegisterEvent.Data.BirthDate.HasValue ? naitOnlyRegisterEvent.Data.BirthDate.Value.ToLocalTime().GetDateTheWayEliLikesIt() : "Unknown")}";

		/// <summary>
		/// Number 42 named "North" gives "42 - North", and a blank name gives "42".
		/// </summary>
		public string LocationSummary
		{
			get
			{
				if (!naitOnlyRegisterEvent.Data.NaitLocationNumber.HasValue)
				{
					return "Location not recorded";
				}

				var locationSummary = $"{ naitOnlyRegisterEvent.Data.NaitLocationNumber?.ToString() ?? string.Empty}";
				if (!string.IsNullOrWhiteSpace(naitOnlyRegisterEvent.Data.NaitLocationName))
				{
					locationSummary += $" - {naitOnlyRegisterEvent.Data.NaitLocationName}";
				}
				return locationSummary;
			}
		}
    }
}
