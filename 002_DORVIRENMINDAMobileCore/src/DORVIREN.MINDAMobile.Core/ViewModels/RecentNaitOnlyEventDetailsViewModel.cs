/*
 * Base details view for the session's current event. Initialise must run first: it stores the
 * event and a copy of its EIDs sorted by EID. The other members read the stored event, and
 * subclasses cast it to their own event type.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class RecentNaitOnlyEventDetailsViewModel
	{
        protected NaitOnlyEvent Event;

		public List<NaitOnlyAssociatedEid> EventModels { get; private set; }

		public ApplicationSession Session => IoC.Get<ApplicationSession>();

		public virtual void Initialise()
        {
            EventModels = Session.CurrentNaitOnlyEvent.AssociatedEids.OrderBy(x => x.EID).ToList();
            Event = Session.CurrentNaitOnlyEvent;
        }

		public string EventDateDisplay => Event.EventDate.GetDateTheWayEliLikesIt();

		public bool ShowHeader { get; set; }

		public string RecentRegisterListTitle => "Animals";

		public EventStatus Status => Event.Status;

		/// <summary>
		/// Returns the event's own list in stored order, unlike EventModels, which is the sorted
		/// copy taken at Initialise.
		/// </summary>
		public List<NaitOnlyAssociatedEid> Animals
		{
			get { return Event.AssociatedEids; }
		}

		public virtual string AnimalSummary => $"{Event.AssociatedEids.Count()} animal{(Event.AssociatedEids.Count() == 1 ? "" : "s")}";
	}
}
