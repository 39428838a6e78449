/*
 * Presents and edits the pregnancy-diagnosis events in the session's current event batch. The
 * batch is read fresh from ApplicationSession each time a list is built. Each recording reuses the
 * session's current event: its associated animal list is replaced so it holds exactly one animal,
 * and removing a diagnosis clears that list before dropping the event from the batch. The
 * aggregate model carries one count and percentage per diagnosis.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class PregnancyDiagnosisBatchViewModel
    {
        protected ApplicationSession _session => IoC.Get<ApplicationSession>();


        public List<PregnancyDiagnosisViewModel> RecentEvents
        {
            get
            {
                // Edited unsent events are ordered as if they were ready for upload, so the two
                // sort together, and within each status the newest come first. Each event must
                // have at least one associated animal, because only the first is shown.
                var output = _session.CurrentEventBatch.GetEventsAsType<PregnancyDiagnosisEvent>()
                    .OrderBy(x => x.Status == EventStatus.EditingUnsent ? EventStatus.ReadyForUpload : x.Status)
                    .ThenByDescending(x => x.CreatedDate)
                    .Select(x => new PregnancyDiagnosisViewModel()
                    {
                        AnimalDisplay = x.AssociatedAnimals.First().AnimalDisplayID,
                        AnimalDiagnosis = x.Data.AgeDisplay ?? x.Data.DiagnosisDisplay,
                        IsAged = x.Data.Age != null,
                        Age = x.Data.AgeDisplay ?? string.Empty,
                        EventId = x.Id,
                        Status = x.Status,
                    })
                    .ToList();

                return output;
            }
        }

        public string GetDiagnosedThisSessionLabel(bool isEditingUnsent)
        {
            var label = isEditingUnsent ? "Diagnosed on this date" : "Diagnosed this session";
            return label;
        }

        public Herd CurrentHerd => _session.CurrentHerd;

        public void ClearAssociatedAnimals()
        {
            _session.CurrentEvent.AssociatedAnimals = new List<AssociatedCow>();
        }

        public void RemovePregnancyDiagnosis(Guid eventId)
        {
            // The current event's animals are cleared first, so it no longer points at the removed
            // diagnosis.
            ClearAssociatedAnimals();
            _session.CurrentEventBatch.RemoveEvent(eventId, false);
        }

        public void RecordEventForAnimal(AssociatedCow animal)
        {
            // The animal is wrapped in a new AssociatedCow tied to the current event's ID, and it
            // replaces any animal already attached, so the event holds exactly one.
            var associatedAnimal = new AssociatedCow(animal);
            associatedAnimal.EventID = _session.CurrentEvent.Id;

            _session.CurrentEvent.AssociatedAnimals.Clear();
            _session.CurrentEvent.AssociatedAnimals.Add(associatedAnimal);
        }
    }

    public class PregnancyDiagnosisAggregateModel
    {
        /// <summary>
        /// Gets or sets the animal count to this diagnosis.
        /// </summary>
        /// <value>
        /// The animal count.
        /// </value>
        public int AnimalCount { get; set; }
        /// <summary>
        /// Gets or sets the diagnosis.
        /// </summary>
        /// <value>
        /// The diagnosis.
        /// </value>
        public PregnancyDiagnosis Diagnosis { get; set; }
        /// <summary>
        /// Gets the diagnosis display.
        /// </summary>
        /// <value>
        /// The diagnosis display.
        /// </value>
        public string DiagnosisDisplay => Diagnosis.Description();
        /// <summary>
        /// Gets or sets the percentage of animals.
        /// </summary>
        /// <value>
        /// The percentage of animals.
        /// </value>
        public int PercentageOfAnimals { get; set; }
    }
}
