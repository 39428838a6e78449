/*
 * Adds a health treatment's animals from a group to the session's current batch, one copied health
 * event per animal. The base class reads AlreadyAddedAnimalKeys to know which animals are already
 * in the batch, and calls RemoveAnimalKeyFromEvent when one is unticked. The two public add
 * methods share one path that differs only in whether all four quarters are marked affected. Each
 * new event is built from a template: the batch's first event, or the session's current event when
 * the batch is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>A health treatment's animals chosen from a group: each ticked animal gets its own health event in the batch.</summary>
    public class HealthEventSelectGroupAnimalsViewModel : EventSelectGroupAnimalsViewModel
    {
        public HealthEventSelectGroupAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public string QuartersDialogTitle => "Quarters";

        public string AllQuartersButtonText => "All quarters";

        public string NoQuartersButtonText => "No quarters";

        public string CancelButtonText => "Cancel";

        /// <summary>
        /// Flattens the animal keys of every event in the batch, sent or not; with no current batch
        /// the list is empty.
        /// </summary>
        protected override List<int> AlreadyAddedAnimalKeys =>
            _session.CurrentEventBatch?.Events.SelectMany(e => e.AssociatedAnimals.Select(a => a.AnimalKey)).ToList() ?? new List<int>();

        protected override void RemoveAnimalKeyFromEvent(int animalKey)
        {
            var batch = _session.CurrentEventBatch;
            // Only editable events are removed, so an animal whose event has already gone stays in
            // the batch. ToList takes a snapshot first, because RemoveEvent changes the collection
            // being searched.
            foreach (var healthEvent in batch.Events.Where(e => e.Status.IsEditable() && e.AssociatedAnimals.Any(a => a.AnimalKey == animalKey)).ToList())
            {
                // The second argument tells the batch whether a holding pen event is being edited.
                batch.RemoveEvent(healthEvent.Id, _session.CurrentEditHoldingPenEvent != null);
            }
        }

        public void AddSelectedAnimalsWithAllQuarters() => AddSelectedAnimals(true);

        public void AddSelectedAnimalsWithNoQuarters() => AddSelectedAnimals(false);

        private void AddSelectedAnimals(bool allQuarters)
        {
            // The template carries the treatment entered so far. If the batch's first event is not
            // a HealthEvent, the cast gives null and the current event is used instead.
            var template = _session.CurrentEventBatch.Events.FirstOrDefault() as HealthEvent ?? (HealthEvent)_session.CurrentEvent;
            var animals = _dataContext.Animals.GetWithIds(SelectedAnimals.Select(x => x.AnimalKey));

            var events = animals.Select(animal =>
            {
                var healthEvent = HealthEvent.CopyFrom(template);
                healthEvent.CreatedDate = DateTime.Now;
                healthEvent.Status = EventStatus.ReadyForUpload;
                // One flag sets all four quarters together: true for "All quarters", false for "No
                // quarters".
                healthEvent.Data.IsLFAffected = healthEvent.Data.IsRFAffected = healthEvent.Data.IsLRAffected = healthEvent.Data.IsRRAffected = allQuarters;
                // The association is tied to the copy's Id, so each animal belongs to its own
                // event.
                healthEvent.AssociatedAnimals.Add(new AssociatedCow(animal) { Id = Guid.NewGuid(), EventID = healthEvent.Id });
                healthEvent.UpdateData();
                return (AnimalEvent)healthEvent;
            }).ToList();

            // Every copy is added in one call, again telling the batch whether a holding pen event
            // is being edited.
            _session.CurrentEventBatch.AddEvents(events, _session.CurrentEditHoldingPenEvent != null);
        }
    }
}
