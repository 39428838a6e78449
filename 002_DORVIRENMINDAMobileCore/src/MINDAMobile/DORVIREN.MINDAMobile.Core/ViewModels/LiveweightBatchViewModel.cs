/*
 * Supplies the liveweight batch screen from the current event batch on the shared
 * ApplicationSession, resolved from IoC on every access. It turns batch events into display rows
 * and removes events or associated animals from the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class LiveweightBatchViewModel
    {
        private ApplicationSession _session
        {
            get
            {
                return IoC.Get<ApplicationSession>();
            }
        }

        public List<LiveweightViewModel> RecentLiveweightEvents
        {
            get
            {
                // A new list is built on each read. Unsent edits sort together with
                // ready-for-upload events, and within each status the newest come first. Each
                // event needs at least one associated animal, since First() throws on an empty
                // list. Weight uses one decimal place, for example 452.36 becomes "452.4".
                return _session.CurrentEventBatch.GetEventsAsType<LiveweightEvent>()
                    .OrderBy(x => x.Status == EventStatus.EditingUnsent ? EventStatus.ReadyForUpload : x.Status)
                    .ThenByDescending(x => x.CreatedDate)
                    .Select(x => new LiveweightViewModel
                    {
                        EventId = x.Id,
                        AnimalDisplay = x.AssociatedAnimals.First().AnimalDisplayID,
                        AnimalWeight = x.Data.Weight.ToString("F1"),
                        Status = x.Status
                    }).ToList();
            }
        }

        public string GetWeighedThisSessionLabel(bool isEditingUnsent) 
        {
            return isEditingUnsent ? "Weighed on this date" : "Weighed this session";
        }

        public Herd CurrentHerd
        {
            get
            {
                return _session.CurrentHerd;
            }
        }

        public void ClearAssociatedAnimals()
        {
            // Replaces the list with a new empty one on the current event rather than clearing the
            // existing list.
            _session.CurrentEvent.AssociatedAnimals = new List<AssociatedCow>();
        }

        public void RemoveLiveweight(Guid eventId)
        {
            _session.CurrentEventBatch.RemoveEvent(eventId, false);
        }
    }
}
