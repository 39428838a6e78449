/*
 * Wraps one batch of liveweight events and works out its display values afresh on each read, so
 * they follow whatever the sequence holds at that moment.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class RecentLiveweightBatchModel
	{
		public bool DateHeaderVisible = true;
		public IEnumerable<LiveweightEvent> Events;

		public RecentLiveweightBatchModel(IEnumerable<LiveweightEvent> animalEvents) {
			Events = animalEvents;
		}

		/// <summary>
		/// The date values come from the first event, so Events must hold at least one.
		/// </summary>
		public string EventDateDisplay {
			get {
				return Events.First().EventDate.ToLocalTime().GetDateTheWayEliLikesIt();
			}
		}
		public DateTime EventDate {
			get {
				return Events.First().EventDate;
			}
		}
		private List<LiveweightEvent> _applicableEvents {
			get {
				return Events.GetApplicableEvents();
			}
		}
		public string AnimalSummary {
			get {
				return $"{_applicableEvents.Count()} animal{(_applicableEvents.Count() == 1 ? "" : "s")}";
			}
		}
		public string AverageWeight {
			get {
				// Averages only the applicable events' weights, to one decimal place; weights 410
				// and 415 give "412.5".
				return _applicableEvents?.Average(e => e.Data.Weight).ToString("F1") ?? String.Empty;
			}
		}
		public EventStatus Status {
			get {
				return Events.Select(x => x.Status).GetStatusForLandingPage();
			}
		}
	}
}
