/*
 * Extends the multiple-animal finder for heat events so that unprocessed wearable heat alerts for
 * the current herd can be added to the event being recorded. It also keeps those alerts' statuses
 * in step when animals are removed from the event. The constructor and UpdateWearableEvents load
 * the alert list, and HeatCount and the addable list filter out animals already on the session's
 * current event. AddSelectedAnimals turns the remaining alerts into associated cows whose Id is
 * the alert's EventId. That shared id is what lets RemoveAll and DeleteAssociatedCow mark the
 * matching alerts Seen or Deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using static DORVIREN.MINDAMobile.Core.Domain.DomainHelper;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HeatFindAnimalsViewModel : FindMultipleAnimalsViewModel
    {
        private List<WearableEvent> _wearableEvents;
        /// <summary>
        /// Recomputed on every read against the current event's animals, so an alert whose animal
        /// is already associated is left out.
        /// </summary>
        private List<WearableEvent> _addableWearbleEvents => _wearableEvents.Where(x => !_session.CurrentEvent.AssociatedAnimals.Any(y => y.AnimalKey == x.AnimalKey)).ToList();
        /// <summary>
        /// Evaluated on each read, so the cut-off moves with the current time between loads.
        /// </summary>
        private DateTime _wearableCutOffDateTime => DateTime.Now.GetDefaultWearableEventCutOff();
        public bool ShouldShowWearableButton => HeatCount > 0;
        /// <summary>
        /// Example: three loaded alerts, one for an animal already on the event, give 2 and a title
        /// of "Add from wearables (2)".
        /// </summary>
        public int HeatCount => _wearableEvents.Count(x => !_session.CurrentEvent.AssociatedAnimals.Any(y => y.AnimalKey == x.AnimalKey));
        public string WearableButtonTitle => $"Add from wearables ({HeatCount})";

        public HeatFindAnimalsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
            _wearableEvents = _dataContext.WearableEvents.GetUnprocessedEvents(_session.CurrentHerd.AnimalGroupBPNumber, WearableEventType.Heat, _wearableCutOffDateTime);
        }

        public void AddSelectedAnimals()
        {
            if (_addableWearbleEvents != null && _addableWearbleEvents.Any())
            {
                var animalKeys = _addableWearbleEvents.Select(x => x.AnimalKey);
                var cows = _dataContext.Animals.GetByAnimalKeysWithHeatEvents(animalKeys).OrderBy(x => x.PrimaryIdentifier ?? x.SecondaryIdentifier, new IdComparer()).Select(ConvertToAssociatedCow).ToList();
                // Each cow's Id is replaced by its alert's EventId. Single throws if the loaded
                // list holds more than one alert for the same animal key.
                cows.ForEach(x => x.Id = _wearableEvents.Single(y => y.AnimalKey == x.AnimalKey).EventId);

                // Inserted at index 0, so the added animals come before those already on the
                // event.
                _session.CurrentEvent.AssociatedAnimals.InsertRange(0, cows);

                // One cow records "1 animal added"; three record "3 animals added".
                var animalString = cows.Count == 1 ? "" : "s";
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Heat, "Wearable button clicked", $"{cows.Count} animal{animalString} added");
            }
        }

        /// <summary>
        /// After the base update, an associated animal with a loaded alert takes that alert's
        /// EventId as its Id, so later status changes reach the alert; any other animal gets a new
        /// Guid.
        /// </summary>
        public override void UpdateEvent(Animal animal)
        {
            base.UpdateEvent(animal);

            var associatedAnimal = _session.CurrentEvent.AssociatedAnimals.SingleOrDefault(x => x.AnimalKey == animal.AnimalKey);
            if (associatedAnimal != null)
            {
                associatedAnimal.Id = _wearableEvents.SingleOrDefault(x => x.AnimalKey == associatedAnimal.AnimalKey)?.EventId ?? Guid.NewGuid();
            }
        }

        public void UpdateWearableEvents()
        {
            _wearableEvents = _dataContext.WearableEvents.GetUnprocessedEvents(_session.CurrentHerd.AnimalGroupBPNumber, WearableEventType.Heat, _wearableCutOffDateTime);
        }

        /// <summary>
        /// Statuses are set by each associated animal's Id, which matches an alert only for animals
        /// taken from one. When editing an unsent event the alerts become Deleted and the list is
        /// reloaded; otherwise they become Seen. The ids are read before the base call runs, and
        /// the base always gets its default flag.
        /// </summary>
        public override void RemoveAll(bool isEditingUnsent = false)
        {
            if (isEditingUnsent)
            {
                _dataContext.WearableEvents.SetEventStatus(_session.CurrentEvent.AssociatedAnimals.Select(x => x.Id), WearableEventStatus.Deleted);
                UpdateWearableEvents();
            }
            else
            {
                _dataContext.WearableEvents.SetEventStatus(_session.CurrentEvent.AssociatedAnimals.Select(x => x.Id), WearableEventStatus.Seen);
            }

            base.RemoveAll();
        }

        /// <summary>
        /// Same status rule as RemoveAll for a single animal; the base is passed false whatever
        /// flag came in.
        /// </summary>
        public override void DeleteAssociatedCow(AssociatedCow animal, bool isEditingUnsent = false)
        {
            if (isEditingUnsent)
            {
                _dataContext.WearableEvents.SetEventStatus(animal.Id, WearableEventStatus.Deleted);
                UpdateWearableEvents();
            }
            else
            {
                _dataContext.WearableEvents.SetEventStatus(animal.Id, WearableEventStatus.Seen);
            }

            base.DeleteAssociatedCow(animal, false);
        }

        /// <summary>
        /// The display id prefers PrimaryIdentifier and falls back to SecondaryIdentifier, the same
        /// key AddSelectedAnimals sorts by. Id is not set here; AddSelectedAnimals overwrites it
        /// afterwards.
        /// </summary>
        protected virtual AssociatedCow ConvertToAssociatedCow(Animal animal)
        {
            return new AssociatedCow
            {
                EventID = _session.CurrentEvent.Id,
                AnimalDisplayID = animal.PrimaryIdentifier ?? animal.SecondaryIdentifier,
                AnimalAhbId = animal.AhbId,
                AnimalBirthId = animal.BirthId,
                AnimalEid = animal.EId,
                AnimalKey = animal.AnimalKey,
                Scope = aqm.LastUsedScope,
                Warnings = Event.GetAnimalWarnings(animal)
            };
        }
    }
}
