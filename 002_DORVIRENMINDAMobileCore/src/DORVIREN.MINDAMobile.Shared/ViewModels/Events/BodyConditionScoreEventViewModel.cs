/*
 * Builds the body condition score (BCS) lists and animal bookkeeping for the current event batch.
 * Every member reads the batch, herd and current event from the ApplicationSession it resolves
 * from IoC on each access. The batch view model lists recent BCS events. It also keeps the current
 * event down to the one animal being scored. The breakdown subclass narrows the same events to one
 * chosen score and notes whether any remaining row can be edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class BodyConditionScoreAggregateModel
    {
        public int AnimalCount { get; set; }
        public Score BodyConditionScore { get; set; }
        public decimal PercentageOfAnimalsForBCS { get; set; }
    }
    
    public class BodyConditionScoreBatchViewModel
    {
        protected ApplicationSession _session => IoC.Get<ApplicationSession>();

        public List<BodyConditionScoreViewModel> RecentBCSEvents
        {
            get
            {
                // Sorting maps EditingUnsent onto ReadyForUpload so both statuses fall in one
                // group, newest first within each group. Every event needs at least one associated
                // animal, because First() has nothing to return otherwise. A score of 3.5 shows as
                // "3.5".
                return _session.CurrentEventBatch.GetEventsAsType<BodyConditionScoreEvent>()
                    .OrderBy(x => x.Status == EventStatus.EditingUnsent ? EventStatus.ReadyForUpload : x.Status)
                    .ThenByDescending(x => x.CreatedDate)
                    .Select(x => new BodyConditionScoreViewModel
                    {
                        EventId = x.Id,
                        AnimalDisplay = x.AssociatedAnimals.First().AnimalDisplayID,
                        AnimalScore = x.Data.Score.ToString("F1"),
                        Status = x.Status
                    })
                    .ToList();
            }
        }

        public string GetScoredThisSessionLabel(bool isEditingUnsent)
        {
	        return isEditingUnsent ? "Scored on this date" : "Scored this session";
        }

        public Herd CurrentHerd { get { return _session.CurrentHerd; } }

        public void ClearAssociatedAnimals()
        {
            // A new empty list is assigned rather than the old one cleared, so any other holder of
            // the old list keeps its animals.
            _session.CurrentEvent.AssociatedAnimals = new List<AssociatedCow>();
        }

        public void RemoveBodyConditionScore(Guid eventId)
        {
            // The current event's animals are cleared first, and only then is the event dropped
            // from the batch.
            ClearAssociatedAnimals();
            _session.CurrentEventBatch.RemoveEvent(eventId, false);
        }

        public void RecordEventForAnimal(AssociatedCow animal)
        {
            // The session's animal is copied rather than shared, so stamping the event ID on it
            // leaves the caller's object untouched.
            var associatedAnimal = new AssociatedCow(animal);
            associatedAnimal.EventID = _session.CurrentEvent.Id;
            // Clearing before adding means the current event ends up holding exactly this one
            // animal.
            _session.CurrentEvent.AssociatedAnimals.Clear();
            _session.CurrentEvent.AssociatedAnimals.Add(associatedAnimal);
        }
    }
    
    public class BodyConditionScoreBreakdownViewModel : BodyConditionScoreBatchViewModel
    {
        public List<BodyConditionScoreViewModel> FilteredRecentEvents = new List<BodyConditionScoreViewModel>();
        public bool AnyItemsEditable;
        public Score? FilteredScore { get; set; }

        public string Title
        {
            get { return "BCS"; }
        }

        public string TapToEditText
        {
            get { return "Tap on an animal row to edit"; }
        }

        /// <summary>
        /// FilteredRecentEvents and AnyItemsEditable are plain fields, so they only change when
        /// this method runs again.
        /// </summary>
        public void FilterEvents()
        {
            var events = _session.CurrentEventBatch.GetEventsAsType<BodyConditionScoreEvent>();
            // With no score chosen, every BCS event in the batch is kept.
            if (FilteredScore != null)
            {
                events = events.Where(x => x.Data.Score.ToScoreEnum() == FilteredScore.Value).ToList();
            }
            FilteredRecentEvents = events.Select(x => new BodyConditionScoreViewModel
                    {
                        AnimalDisplay = x.AssociatedAnimals.First().AnimalDisplayID,
                        AnimalScore = x.Data.Score.ToScoreEnum().Description(),
                        EventId = x.Id,
                        Status = x.Status,
                        Animal = x.AssociatedAnimals.First()
                    })
                    .OrderBy(x => x.Status == EventStatus.EditingUnsent ? EventStatus.ReadyForUpload : x.Status)
                    .ThenBy(x => x.Animal.AnimalDisplayID, new DomainHelper.IdComparer())
                    .ToList();
            AnyItemsEditable = FilteredRecentEvents.Any(x => x.Status.IsEditable());
        }

        public DialogContent DeleteBatchItemDialog
        {
            get
            {
                return new DialogContent
                       {
                           Title = "Delete body condition score",
                           Message = "Are you sure you want to delete this body condition score?",
                           NegativeButtonText = "Cancel",
                           PositiveButtonText = "Delete"
                       };
            }
        }
    }
}
