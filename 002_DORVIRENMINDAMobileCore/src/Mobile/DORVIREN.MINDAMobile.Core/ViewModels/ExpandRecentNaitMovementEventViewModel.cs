/*
 * Loads one NAIT movement event by id for an expanded view, as a RecentNaitMovementModel plus its
 * associated animals. Initialise must run before EventModel or Animals is read.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class ExpandRecentNaitMovementEventViewModel
	{
		readonly DataContext _dataContext;
		NaitMovementEvent _event;

		public RecentNaitMovementModel EventModel { get; private set; }

		/// <summary>
		/// Reads straight from the loaded event, so it throws until Initialise has set _event.
		/// </summary>
		public List<AssociatedCow> Animals { get { return _event.AssociatedAnimals; } }

		public ExpandRecentNaitMovementEventViewModel(DataContext dataContext)
		{
			_dataContext = dataContext;
		}

		public void Initialise(Guid eventId)
		{
			_event = _dataContext.AnimalEvents.GetEventById<NaitMovementEvent>(eventId);
			EventModel = new RecentNaitMovementModel(_event);
		}
	}
}
