/*
 * Keeps the EID assignments of one session as a batch of AssignEidEvents. RecentEvents lists them
 * with unsent ones first. RemoveAssignEid clears the current event's animals and takes an event
 * out of the batch. AddEventToBatch saves the current event and keeps its NAIT location on Event,
 * so the session's location carries to the next assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The EIDs assigned this session: each animal's event joins the batch once its EID (and, for a replacement,
    /// the reason) is entered, and the next event keeps the session's NAIT location.
    /// </summary>
    public class AssignEidBatchViewModel : AnimalEventStepBaseViewModel<AssignEidEvent>
    {
        public AssignEidBatchViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        /// <summary>
        /// EditingUnsent sorts with ReadyForUpload, so events being edited sit among the unsent
        /// ones. Within a status the newest come first. The animal shown is the first associated
        /// animal.
        /// </summary>
        public List<AssignEidViewModel> RecentEvents => _session.CurrentEventBatch.GetEventsAsType<AssignEidEvent>()
            .OrderBy(x => x.Status == EventStatus.EditingUnsent ? EventStatus.ReadyForUpload : x.Status)
            .ThenByDescending(x => x.CreatedDate)
            .Select(x => new AssignEidViewModel
            {
                EventId = x.Id,
                AnimalDisplay = x.AssociatedAnimals.First().AnimalDisplayID,
                AnimalEidDisplay = x.Data.Eid,
                Status = x.Status
            })
            .ToList();

        public string GetAssignedThisSessionLabel(bool isEditingUnsent)
        {
            return isEditingUnsent ? "Assigned on this date" : "Assigned this session";
        }

        public void ClearAssociatedAnimals()
        {
            // Replaces the list with a new empty one rather than clearing the old list.
            _session.CurrentEvent.AssociatedAnimals = new List<AssociatedCow>();
        }

        public void RemoveAssignEid(Guid eventId)
        {
            ClearAssociatedAnimals();
            // Runs after the current event's animals are cleared.
            _session.CurrentEventBatch.RemoveEvent(eventId, IsEditingHoldingPen);
        }

        public override void AddEventToBatch()
        {
            // The NAIT location is read before UpdateData and the base call, then written back
            // onto Event afterwards, so Event keeps the same location after the call.
            var naitDestinationNumber = Event.Data.NaitDestinationNumber;
            var naitDestinationName = Event.Data.NaitDestinationName;
            Event.UpdateData();

            base.AddEventToBatch();

            Event.Data.NaitDestinationNumber = naitDestinationNumber;
            Event.Data.NaitDestinationName = naitDestinationName;
        }
    }
}
