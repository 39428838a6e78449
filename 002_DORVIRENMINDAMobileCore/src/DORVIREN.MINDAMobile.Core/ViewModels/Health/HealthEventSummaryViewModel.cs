/*
 * Drives the health treatment summary screen. Initialise refreshes the cached events and then
 * builds the rows, which each hold a label, a detail and an identifier that opens its step. Before
 * finishing, the screen can check FirstDoseDateValid and call UpdateDoses to move early first
 * doses. FinishEvent then writes the unsent events to the store and drops the saved batch.
 * AddAnotherTreatment replaces the session's batch with copies of the finished events, keeping
 * their animals, quarters, date and diagnosis but with the treatment fields cleared. Most members
 * read the base class's cached _events, so RefreshEventCache must run after the batch changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The summary of a health treatment: one row per part of the treatment (date, animals, diagnosis, treatment,
    /// dosage, schedule, withholding, given by), each opening its step; finishing saves the batch's unsent
    /// events for upload, and "add another" saves them and starts another treatment for the same animals.
    /// </summary>
    public class HealthEventSummaryViewModel : AnimalEventSummaryBaseViewModel<HealthEvent>
    {
        public HealthEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        protected override EventCategory Category => EventCategory.Health;

        protected override string HoldingPenEditAction => "Health edit";

        protected override bool IsBatchSummary => true;

        protected override bool IsTreatmentSummary => true;

        protected override HealthEvent HoldingPenEvent => BatchEventWithData;

        public string Title => "Summary";

        public string RemoveHealthEventLabel => "Delete this health event";

        public string AddAnotherTreatmentLabel => "Add another treatment";

        public string SaveCommonTreatmentLabel => "Save as common treatment";

        public List<HealthEventSummaryRowModel> SummaryRows { get; private set; } = new List<HealthEventSummaryRowModel>();

        public List<HealthEvent> Events => _events;

        /// <summary>
        /// Offered only outside holding pen edits, when the treatment did not come from a common
        /// treatment and has a diagnosis or treatment code. SaveCommonTreatmentViewModel sets
        /// UsedCommonTreatment on every event after saving, so the option is then withdrawn.
        /// </summary>
        public bool CanSaveCommonTreatment => !IsEditingHoldingPen && !BatchEventWithData.UsedCommonTreatment &&
                                              (!string.IsNullOrEmpty(BatchEventWithData.Data.DiagnosisCode) || !string.IsNullOrEmpty(BatchEventWithData.Data.TreatmentCode));

        public string UpdateUnsentOnlyWarningMessage
        {
            get
            {
                // Null when every event is still editable, so no warning shows. Otherwise only the
                // editable ones are counted; for example, 3 events with 1 sent give "the 2 unsent
                // treatments".
                if (!_events.Any(x => !x.Status.IsEditable()))
                {
                    return null;
                }

                var unsentCount = _events.Count(x => x.Status.IsEditable());
                return $"This will only update the {unsentCount} unsent treatment{(unsentCount == 1 ? string.Empty : "s")}";
            }
        }

        public void Initialise()
        {
            RefreshEventCache();
            LoadSummary();
        }

        #region Summary rows

        /// <summary>
        /// Rebuilds the whole row list each time and assigns it at the end, so the screen never
        /// sees a half-built list.
        /// </summary>
        public void LoadSummary()
        {
            var rows = new List<HealthEventSummaryRowModel>();
            var data = BatchEventWithData.Data;

            rows.Add(Row("Date", BatchEventWithData.EventDate.ToLocalTime().GetDateTheWayEliLikesIt(), HealthEventSummaryIdentifier.Date));
            rows.Add(Row(_events.Count == 1 ? "Animal" : "Animals", AnimalDisplay, HealthEventSummaryIdentifier.Animals));

            // The quarters row appears only for a single animal, and it can be tapped only while a
            // holding pen event is being edited.
            if (_events.Count == 1)
            {
                rows.Add(Row("Quarters", QuartersDisplay, HealthEventSummaryIdentifier.Quarters, editable: IsEditingHoldingPen));
            }

            rows.Add(Row("Diagnosis", string.IsNullOrEmpty(data.DiagnosisCode) ? "No diagnosis" : data.DiagnosisDescription, HealthEventSummaryIdentifier.Diagnosis));
            rows.Add(Row("Treatment", string.IsNullOrEmpty(data.TreatmentCode) ? "No treatment" : data.TreatmentDescription, HealthEventSummaryIdentifier.Treatment));

            // A diagnosis-only event shows none of the dosing or withholding rows.
            if (!BatchEventWithData.IsDiagnosisOnly)
            {
                rows.Add(Row("Dosage", data.DoseAmount != null && data.DoseUnitOfMeasure != null ? data.DoseDisplay : TapToRecordText, HealthEventSummaryIdentifier.Dosage));

                // The schedule row appears only for more than one dose; a null NumberOfDoses
                // compares false and hides it.
                if (data.NumberOfDoses > 1)
                {
                    rows.Add(Row("Schedule", data.Frequency != null ? data.FrequencyDisplay : TapToRecordText, HealthEventSummaryIdentifier.Schedule));
                }

                rows.Add(Row("First dose", data.ScheduledFirstDoseDate?.GetDateTheWayEliLikesIt() ?? string.Empty, HealthEventSummaryIdentifier.FirstDose, editable: false));
                // Read-only count of planned doses already given against the total. For example, 2
                // of 3 doses given reads "2 of 3".
                rows.Add(Row("Doses given", $"{BatchEventWithData.GetAdministeredPlannedDoses().Count} of {data.NumberOfDoses}", HealthEventSummaryIdentifier.FirstDosesAdministered, editable: false));
                rows.Add(Row("Withholding", data.MilkWithholdingPeriod != null ? $"Milk - {data.MilkWithholdingDisplay}" : "Milk - none", HealthEventSummaryIdentifier.MilkWithholding));
                // The empty label makes the meat row read as a second line under "Withholding".
                rows.Add(Row(string.Empty, data.MeatWithholdingPeriod != null ? $"Meat - {data.MeatWithholdingDisplay}" : "Meat - none", HealthEventSummaryIdentifier.MeatWithholding));
            }

            var givenBy = Row("Given by", string.IsNullOrEmpty(data.GivenBy) ? TapToRecordText : data.GivenBy, HealthEventSummaryIdentifier.GivenBy);
            givenBy.MaxLines = 2;
            rows.Add(givenBy);

            SummaryRows = rows;
        }

        private static HealthEventSummaryRowModel Row(string label, string detail, HealthEventSummaryIdentifier identifier, bool editable = true)
        {
            // A null detail becomes an empty string, so a row never carries null text.
            return new HealthEventSummaryRowModel { Label = label, Detail = detail ?? string.Empty, Identifier = identifier, Editable = editable };
        }

        /// <summary>
        /// One event shows its first animal's ID; several show a count such as "4 animals".
        /// </summary>
        private string AnimalDisplay => _events.Count == 1
            ? _events[0].AssociatedAnimals.FirstOrDefault()?.AnimalDisplayID ?? string.Empty
            : $"{_events.Count} animals";

        private string QuartersDisplay
        {
            get
            {
                // The first cached event's quarter flags are read, falling back to the batch event
                // when the cache is empty. For example, LF and RR set gives "LF, RB"; no flags
                // gives "None".
                var data = _events.FirstOrDefault()?.Data ?? BatchEventWithData.Data;
                var quarters = string.Join(", ", new[]
                {
                    data.IsLFAffected ? "LF" : null,
                    data.IsRFAffected ? "RF" : null,
                    data.IsLRAffected ? "LB" : null,
                    data.IsRRAffected ? "RB" : null
                }.Where(x => x != null));

                return string.IsNullOrEmpty(quarters) ? "None" : quarters;
            }
        }

        #endregion

        #region Treatment dates

        /// <summary>
        /// The cached events plus the current event, with Union skipping the current event when it
        /// is already cached and nulls dropped. The date checks, dose moves and data saves below
        /// all cover this same set.
        /// </summary>
        private IEnumerable<HealthEvent> EventsWithCurrent => _events.Union(new[] { Event }).Where(x => x != null);

        /// <summary>Whether the first dose is on or after the treatment date.</summary>
        public bool FirstDoseDateValid()
        {
            return EventsWithCurrent.All(IsFirstDoseDateValid);
        }

        private static bool IsFirstDoseDateValid(HealthEvent healthEvent)
        {
            // Diagnosis-only events and events with no first dose date always pass. Otherwise the
            // calendar days are compared, the treatment date being converted to local time first.
            return healthEvent.IsDiagnosisOnly ||
                   healthEvent.Data.ScheduledFirstDoseDate == null ||
                   healthEvent.Data.ScheduledFirstDoseDate.Value.Date >= healthEvent.EventDate.ToLocalTime().Date;
        }

        /// <summary>Moves a first dose that is before the treatment date to the treatment date (keeping its time), and its planned doses with it.</summary>
        public void UpdateDoses()
        {
            // For example, a treatment dated the 10th with a first dose on the 8th at 14:00 gets
            // its first dose moved to the 10th at 14:00.
            foreach (var healthEvent in EventsWithCurrent.Where(x => !IsFirstDoseDateValid(x)))
            {
                // The count is read before the date moves, because moving it changes which planned
                // doses can be given.
                var dosesGiven = healthEvent.GetAdministeredPlannedDoses().Count;
                var firstDose = healthEvent.Data.ScheduledFirstDoseDate.Value;
                healthEvent.Data.ScheduledFirstDoseDate = healthEvent.EventDate.ToLocalTime().Date.Add(firstDose.TimeOfDay);
                // The given-dose count is reapplied, capped at the doses that can be given under
                // the new date.
                healthEvent.AdministerDosesGiven(Math.Min(dosesGiven, healthEvent.GetPlannedDosesThatAreAbleToBeGiven().Count));
            }
        }

        public void SavePreviousEventData()
        {
            foreach (var healthEvent in EventsWithCurrent)
            {
                healthEvent.SavePreviousData();
            }
        }

        #endregion

        #region Finishing

        /// <summary>Saves the batch's unsent events for upload; <paramref name="isAddingAnother"/> keeps the batch for <see cref="AddAnotherTreatment"/>.</summary>
        public void FinishEvent(bool completeEvents, bool isAddingAnother)
        {
            // Refreshes first so UnsentEvents reflects the batch as it is now.
            RefreshEventCache();

            if (completeEvents)
            {
                foreach (var healthEvent in UnsentEvents)
                {
                    // A non-diagnosis event with no Treatment object is marked as having 0 doses
                    // given before its data is serialised.
                    if (!healthEvent.IsDiagnosisOnly && healthEvent.Data.Treatment == null)
                    {
                        healthEvent.AdministerDosesGiven(0);
                    }
                    healthEvent.UpdateData();
                }

                TrackAnimalCount(UnsentEvents.Count);

                // Completion is written first, then the animal links, and only then is the saved
                // batch hard-deleted. If a step fails part way, the batch is still on disk.
                _dataContext.AnimalEvents.CompleteEvents(UnsentEvents);
                _dataContext.AnimalEvents.AddAssociatedCows(UnsentEvents.SelectMany(x => x.AssociatedAnimals));
                RemoveCurrentSavedBatch(DeleteType.Hard);
            }

            TrackFinish();

            // The "add event from previous activity" state is kept when another treatment follows,
            // because isAddingAnother is negated here.
            ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.Health, !isAddingAnother);
        }

        /// <summary>Starts another treatment for the animals (and quarters) of the one just saved, keeping its date and diagnosis.</summary>
        public void AddAnotherTreatment()
        {
            // With no cached events, the single batch event is used so there is always at least
            // one to copy.
            var previous = _events.Any() ? _events : new List<HealthEvent> { BatchEventWithData };

            // Copies keep animals and quarters but not the treatment; each copy gets a fresh
            // created date and ready status, and its data is serialised.
            var events = previous.Select(x => ClearTreatment(HealthEvent.CopyFrom(x, includeQuarters: true, includeAnimals: true))).ToList();
            events.ForEach(x =>
            {
                x.CreatedDate = DateTime.Now;
                x.Status = EventStatus.ReadyForUpload;
                x.UpdateData();
            });

            // The current event is copied from the first previous event without the include
            // options, and its treatment is cleared as well.
            Event = ClearTreatment(HealthEvent.CopyFrom(previous.First()));
            Event.Status = EventStatus.ReadyForUpload;
            // A new batch replaces the old one in the session, and the cache is refreshed last so
            // _events points at the new events.
            _session.CurrentEventBatch = new EventBatch();
            _session.CurrentEventBatch.AddEvents(events);
            _session.IsEditingUnsent = false;
            RefreshEventCache();
        }

        protected override void ApplyChangesToHoldingPenEvent(HealthEvent healthEvent)
        {
            // The original holding pen event is converted before UpdateData runs, so its own
            // Treatment can be passed alongside the edited event.
            var originalEvent = _session.CurrentEditHoldingPenEvent.ToAnimalEvent<HealthEvent>(_session.HoldingPenReferenceData);
            healthEvent.UpdateData();
            _session.CurrentEditHoldingPenEvent.UpdateWithChangesFromHealth(healthEvent, originalEvent.Data.Treatment);
        }

        private static HealthEvent ClearTreatment(HealthEvent healthEvent)
        {
            // Clears every dosing, schedule, completion and withholding field, but leaves the
            // date, diagnosis, given-by and any quarters or animals untouched.
            var data = healthEvent.Data;
            data.TreatmentCode = null;
            data.TreatmentDescription = null;
            data.NumberOfDoses = null;
            data.DoseAmount = null;
            data.DoseUnitOfMeasure = null;
            data.Frequency = null;
            data.ScheduledFirstDoseDate = null;
            data.FirstDoseGiven = null;
            data.IsCompleted = false;
            data.IsSeparated = false;
            data.MilkWithholdingPeriod = null;
            data.MilkWithholdingInDays = false;
            data.MeatWithholdingPeriod = null;
            data.Treatment = null;
            return healthEvent;
        }

        #endregion

        #region Dialogs

        public DialogContent NoDiagnosisOrTreatmentEnteredDialog => new DialogContent
        {
            Title = "Nothing recorded",
            Message = "Enter a diagnosis or a treatment before finishing.",
            PositiveButtonText = "OK"
        };

        public DialogContent InvalidDatesDialog => new DialogContent
        {
            Title = "Invalid dates",
            Message = "The first dose date was before the diagnosis date, so it has been moved to the diagnosis date. Check the treatment and tap Done again.",
            PositiveButtonText = "OK"
        };

        public DialogContent DeleteConfirmationDialog
        {
            get
            {
                // Counts unsent events only. For example, 1 gives "the unsent treatment of this
                // animal", and 3 gives "the unsent treatments of these 3 animals".
                var count = UnsentEvents.Count;
                return new DialogContent
                {
                    Title = "Delete health event",
                    Message = $"This will delete the unsent treatment{(count == 1 ? string.Empty : "s")} of {(count == 1 ? "this animal" : $"these {count} animals")}.",
                    PositiveButtonText = "Delete",
                    NegativeButtonText = "Cancel",
                    Destructive = true
                };
            }
        }

        #endregion
    }
}
