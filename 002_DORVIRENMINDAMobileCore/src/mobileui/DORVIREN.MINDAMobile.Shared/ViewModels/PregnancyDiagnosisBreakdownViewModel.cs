/*
 * Builds the sorted list of pregnancy diagnosis rows for the current event batch. FilterEvents
 * reads the batch's pregnancy diagnosis events and narrows them to FilteredDiagnosis when one is
 * set. It then turns each event into a row model and sorts the rows, and finally records whether
 * any row can be edited. Set FilteredDiagnosis before calling FilterEvents, and read
 * FilteredRecentEvents and AnyItemsEditable after it.
 */
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDASuite.Core;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class PregnancyDiagnosisBreakdownViewModel : PregnancyDiagnosisBatchViewModel
    {
        /// <summary>
        /// Recomputed on each FilterEvents call; it stays false until the first call.
        /// </summary>
        public bool AnyItemsEditable;

        public Domain.PregnancyDiagnosis? FilteredDiagnosis {get; set;}

        public string Title => "PD";
        public string TapToEditText => "Tap on an animal row to edit";

        public void FilterEvents()
        {
            var events = _session.CurrentEventBatch.GetEventsAsType<PregnancyDiagnosisEvent>();
            // A null filter keeps every diagnosis.
            if (FilteredDiagnosis.HasValue)
            {
                events = events.Where(
                            (x) => x.Data.Diagnosis == FilteredDiagnosis.Value).ToList();
            }
            // Each row shows the age text when there is one, otherwise the diagnosis text, and
            // uses the event's first associated animal. EditingUnsent sorts as if it were
            // ReadyForUpload, so edited rows stay among the ready ones. Ties are then ordered by
            // animal ID with IdComparer.
            FilteredRecentEvents = events.Select(x => new PregnancyDiagnosisViewModel
                                    {   AnimalDisplay = x.AssociatedAnimals.First().AnimalDisplayID, 
                                        AnimalDiagnosis = x.Data.AgeDisplay ?? x.Data.DiagnosisDisplay , 
                                        IsAged = x.Data.Age != null,
                                        Age = x.Data.AgeDisplay ?? string.Empty,
                                        EventId = x.Id, 
                                        Status = x.Status, 
                                        Animal = x.AssociatedAnimals.First()})
                                        .OrderBy(x=>x.Status == EventStatus.EditingUnsent ? EventStatus.ReadyForUpload : x.Status)
                                        .ThenBy(x=>x.Animal.AnimalDisplayID, new DomainHelper.IdComparer())
                                        .ToList();

            // Only the filtered rows count, so editable events hidden by the filter leave this
            // false.
            AnyItemsEditable = FilteredRecentEvents.Any(x => x.Status.IsEditable());
        }

        public System.Collections.Generic.List<PregnancyDiagnosisViewModel> FilteredRecentEvents = new System.Collections.Generic.List<PregnancyDiagnosisViewModel>();

        public DialogContent DeleteBatchItemDialog {
            get { 
                return new DialogContent{ 
                    Title = "Delete pregnancy diagnosis", 
                    Message = "Are you sure you want to delete this pregnancy diagnosis?", 
                    NegativeButtonText = "Cancel", 
                    PositiveButtonText = "Delete" 
                }; 
            }
        }
    }
}
