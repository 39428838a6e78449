/*
 * Turns register events into rows for a recent-events list. The date-group model pairs a date with
 * either a sent-row model or a pending-row model. The row model builds display strings from the
 * wrapped event's data: an animal count with plural, the production type, the birth date in local
 * time, and a location. The pending-row subclass adds no behaviour and only marks a row as pending
 * by its type.
 */
using System;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class RecentNaitOnlyRegisterDateGroupModel
    {
        public DateTime Date { get; set; }
        public RecentNaitOnlyRegisterGroupModel RegisterGroup { get; set; }
        public RecoveredNaitOnlyRegisterGroupModel RegisterPendingGroup { get; set; }
	}

    public class RecentNaitOnlyRegisterGroupModel
	{
		public NaitOnlyRegisterEvent Event;
		public bool DateHeaderVisible = true;

		public RecentNaitOnlyRegisterGroupModel(NaitOnlyRegisterEvent registerEvent)
		{
			Event = registerEvent;
		}

		public EventStatus Status => Event.Status;

		/// <summary>
		/// A count of 1 gives "1 animal", and 0 or 3 give "0 animals" or "3 animals".
		/// </summary>
		public string AnimalSummary => $"{Event.AssociatedEids.Count()} animal{(Event.AssociatedEids.Count() == 1 ? "" : "s")}";

		public string RegisterSummary => StringExtensions.HumanReadableString(Event.Data.ProductionType.Description);

		public string BirthDateSummary => $"Birth date: {GetBirthDateFromEvent()}";

        private string GetBirthDateFromEvent()
        {
            if (Event.Data.BirthDate.HasValue)
            {
                return Event.Data.BirthDate.Value.ToLocalTime().GetDateTheWayEliLikesIt();
            }
            return "Unknown";
        }

		/// <summary>
		/// Number 42 with a blank name gives "42", and with name "North" gives "42 - North".
		/// </summary>
		public string LocationSummary => !Event.Data.NaitLocationNumber.HasValue
			? "Location not recorded"
			: $"{Event.Data.NaitLocationNumber?.ToString() ?? string.Empty}{(!string.IsNullOrWhiteSpace(Event.Data.NaitLocationName) ? $" - {Event.Data.NaitLocationName}" : string.Empty)}";

        /// <summary>
        /// An event with no modified time becomes DateTime.MaxValue, so it comes first under a
        /// descending sort.
        /// </summary>
        public DateTime LastModifiedTime => Event.LastModifiedTime ?? DateTime.MaxValue;
    }

	public class RecoveredNaitOnlyRegisterGroupModel : RecentNaitOnlyRegisterGroupModel
	{
        public RecoveredNaitOnlyRegisterGroupModel(NaitOnlyRegisterEvent registerEvent) : base(registerEvent)
		{
		}
	}
}
