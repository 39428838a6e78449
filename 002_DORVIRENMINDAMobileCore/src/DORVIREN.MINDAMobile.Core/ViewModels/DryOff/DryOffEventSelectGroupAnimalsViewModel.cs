/*
 * Adds dry offs for cows ticked from a group, one event per cow, to the session's current batch.
 * Each new event copies the date, herd, reason and treatment from a template. The template is the
 * batch's first event or, failing that, the session's current event. Cows found in any batch event
 * count as already added, and male animals are excluded. Unticking a cow removes only her dry offs
 * that are still editable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>Cows to dry off chosen from a group: each ticked cow gets her own dry off, with the batch's reason and treatment.</summary>
    public class DryOffEventSelectGroupAnimalsViewModel : EventSelectGroupAnimalsViewModel
    {
        public DryOffEventSelectGroupAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        /// <summary>
        /// Collects the cows of every event in the batch, of any type; with no batch the list is
        /// empty.
        /// </summary>
        protected override List<int> AlreadyAddedAnimalKeys =>
            _session.CurrentEventBatch?.Events.SelectMany(e => e.AssociatedAnimals.Select(a => a.AnimalKey)).ToList() ?? new List<int>();

        protected override bool ShouldExcludeMaleAnimals => true;

        protected override void RemoveAnimalKeyFromEvent(int animalKey)
        {
            var batch = _session.CurrentEventBatch;
            // Only dry offs still editable by their status with treatment are removed, so a cow's
            // sent dry off stays. The matches are collected into a list first, and only then is
            // each one removed.
            foreach (var dryOff in batch.GetEventsAsType<DryOffEvent>().Where(e => e.StatusWithTreatment.IsEditable() && e.AssociatedAnimals.Any(a => a.AnimalKey == animalKey)).ToList())
            {
                // The second argument is true while a holding pen event is being edited.
                batch.RemoveEvent(dryOff.Id, _session.CurrentEditHoldingPenEvent != null);
            }
        }

        public void AddSelectedAnimalsWithAllQuarters() => AddSelectedAnimals(true);

        public void AddSelectedAnimalsWithNoQuarters() => AddSelectedAnimals(false);

        private void AddSelectedAnimals(bool allQuarters)
        {
            // If the batch is empty, or its first event isn't a dry off, the session's current
            // event is used instead. That fallback cast throws if the current event isn't a dry
            // off.
            var template = _session.CurrentEventBatch.Events.FirstOrDefault() as DryOffEvent ?? (DryOffEvent)_session.CurrentEvent;
            var animals = _dataContext.Animals.GetWithIds(SelectedAnimals.Select(x => x.AnimalKey));

            var events = animals.Select(animal =>
            {
                var dryOff = new DryOffEvent
                {
                    Id = Guid.NewGuid(),
                    CreatedDate = DateTime.Now,
                    EventDate = template.EventDate,
                    EventType = EventType.DryOff,
                    Status = EventStatus.ReadyForUpload,
                    AnimalGroupBPNumber = template.AnimalGroupBPNumber,
                    AssociatedAnimals = new List<AssociatedCow>(),
                    Treatment = HealthEvent.CopyFrom(template.Treatment)
                };
                dryOff.Data.Reason = template.Data.Reason;
                // The dry off and its treatment get the same quarters: all four when allQuarters
                // is true, none otherwise.
                dryOff.Data.IsLFAffected = dryOff.Data.IsRFAffected = dryOff.Data.IsLRAffected = dryOff.Data.IsRRAffected = allQuarters;
                dryOff.Treatment.Data.IsLFAffected = dryOff.Treatment.Data.IsRFAffected = dryOff.Treatment.Data.IsLRAffected = dryOff.Treatment.Data.IsRRAffected = allQuarters;
                dryOff.AssociatedAnimals.Add(new AssociatedCow(animal) { Id = Guid.NewGuid(), EventID = dryOff.Id });
                // The treatment gets its own copies of the cow links, with new Ids that point at
                // the treatment's Id rather than the dry off's.
                dryOff.Treatment.AssociatedAnimals = dryOff.AssociatedAnimals.Select(x => new AssociatedCow(x) { Id = Guid.NewGuid(), EventID = dryOff.Treatment.Id }).ToList();
                dryOff.UpdateData();
                return (AnimalEvent)dryOff;
            }).ToList();

            // All new dry offs are added in one call, with the same holding pen flag as
            // RemoveAnimalKeyFromEvent.
            _session.CurrentEventBatch.AddEvents(events, _session.CurrentEditHoldingPenEvent != null);
        }
    }
}
