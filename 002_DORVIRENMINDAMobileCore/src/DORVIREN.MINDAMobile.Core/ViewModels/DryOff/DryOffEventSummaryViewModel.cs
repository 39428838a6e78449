/*
 * Shows and finishes a batch of dry offs. The rows come from the base class's cached events
 * (_events) and the batch's data event (BatchEventWithData), whose treatment supplies the dose and
 * withholding rows. Initialise refreshes the cache and then builds the rows. The date checks
 * compare the first dose date of each treatment with the dry off date, and can move a dose that is
 * too early. CompleteEvent refreshes the cache again, pushes each unsent dry off's date onto its
 * treatment, and saves the events. AddAnotherTreatment replaces the session's event and batch with
 * health events for the same cows and switches the section to Health.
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
    /// The summary of a dry off: date, cows, quarters, reason and the treatment given (each row opening its step);
    /// finishing saves the batch's unsent dry offs, with their treatments, for upload.
    /// </summary>
    public class DryOffEventSummaryViewModel : AnimalEventSummaryBaseViewModel<DryOffEvent>
    {
        public DryOffEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        protected override EventCategory Category => EventCategory.DryOff;

        protected override string HoldingPenEditAction => "Dry off edit";

        protected override bool IsBatchSummary => true;

        protected override bool IsTreatmentSummary => true;

        protected override DryOffEvent HoldingPenEvent => BatchEventWithData;

        public string Title => "Summary";
        public string DateLabel => "Date";
        public string AnimalLabel => "Animals";
        public string ReasonLabel => "Reason";
        public string TreatmentLabel => "Treatment";
        public string DosageLabel => "Dosage";
        public string ScheduleLabel => "Schedule";
        public string WitholdingLabel => "Withholding";
        public string RemoveDryOffEventLabel => "Delete this dry off";
        public string AddAnotherTreatmentLabel => "Add another treatment";

        public List<DryOffEventSummaryRowModel> SummaryRows { get; private set; } = new List<DryOffEventSummaryRowModel>();

        public List<DryOffEvent> Events => _events;

        /// <summary>
        /// Filters by status including the treatment, and is rebuilt on every read, so each use in
        /// CompleteEvent filters the cache anew.
        /// </summary>
        public override List<DryOffEvent> UnsentEvents => _events.Where(x => x.StatusWithTreatment.IsUnsent()).ToList();

        private HealthEventData TreatmentData => BatchEventWithData.Treatment.Data;

        /// <summary>
        /// True only when a treatment exists with a non-empty code. LoadSummary adds the dosage,
        /// schedule, first dose and withholding rows only then.
        /// </summary>
        public bool HasTreatment => !string.IsNullOrEmpty(BatchEventWithData.Treatment?.Data.TreatmentCode);

        public void Initialise()
        {
            // The cache must be refreshed first, because LoadSummary reads _events.
            RefreshEventCache();
            LoadSummary();
        }

        /// <summary>Says which events an edit leaves alone: those (or, with <paramref name="includesTreatment"/>, whose treatments) are already sent.</summary>
        public string GetUnsentWarningMessage(bool includesTreatment, bool isFieldEdit)
        {
            // Counts editable events, by status with treatment when includesTreatment is set. For
            // example, with 5 events of which 3 are editable, a field edit gives "This will only
            // update the 3 unsent dry offs". Otherwise it gives "2 dry offs have already been sent
            // and will not be changed". When all are editable, the result is null.
            var editable = _events.Count(x => (includesTreatment ? x.StatusWithTreatment : x.Status).IsEditable());
            if (editable == _events.Count)
            {
                return null;
            }

            var noun = includesTreatment ? "dry off treatment" : "dry off";
            return isFieldEdit
                ? $"This will only update the {editable} unsent {noun}{(editable == 1 ? string.Empty : "s")}"
                : $"{_events.Count - editable} {noun}{(_events.Count - editable == 1 ? " has" : "s have")} already been sent and will not be changed";
        }

        #region Summary rows

        public void LoadSummary()
        {
            // The row order is fixed. The Quarters row can't be tapped, and the animal label is
            // singular when there is exactly one event.
            var rows = new List<DryOffEventSummaryRowModel>
            {
                Row(DateLabel, BatchEventWithData.EventDate.ToLocalTime().GetDateTheWayEliLikesIt(), DryOffEventSummaryIdentifier.Date),
                Row(_events.Count == 1 ? "Animal" : AnimalLabel, AnimalDisplay, DryOffEventSummaryIdentifier.Animals),
                Row("Quarters", QuartersDisplay, DryOffEventSummaryIdentifier.Quarters, false),
                Row(ReasonLabel, BatchEventWithData.Data.Reason?.Description() ?? TapToRecordText, DryOffEventSummaryIdentifier.Reason),
                Row(TreatmentLabel, HasTreatment ? TreatmentData.TreatmentDescription : "No treatment", DryOffEventSummaryIdentifier.Treatment)
            };

            if (HasTreatment)
            {
                // The dose text is shown only when both the amount and the unit are set.
                rows.Add(Row(DosageLabel, TreatmentData.DoseAmount != null && TreatmentData.DoseUnitOfMeasure != null ? TreatmentData.DoseDisplay : TapToRecordText, DryOffEventSummaryIdentifier.Dosage));

                // A schedule row appears only for treatments with more than one dose.
                if (TreatmentData.NumberOfDoses > 1)
                {
                    rows.Add(Row(ScheduleLabel, TreatmentData.Frequency != null ? TreatmentData.FrequencyDisplay : TapToRecordText, DryOffEventSummaryIdentifier.Schedule));
                }

                rows.Add(Row("First dose", TreatmentData.ScheduledFirstDoseDate?.GetDateTheWayEliLikesIt() ?? string.Empty, DryOffEventSummaryIdentifier.FirstDose, false));
                rows.Add(Row(WitholdingLabel, TreatmentData.MilkWithholdingPeriod != null ? $"Milk - {TreatmentData.MilkWithholdingDisplay}" : "Milk - none", DryOffEventSummaryIdentifier.MilkWithholding));
                // The empty label makes the meat line read as a second line under the Withholding
                // row.
                rows.Add(Row(string.Empty, TreatmentData.MeatWithholdingPeriod != null ? $"Meat - {TreatmentData.MeatWithholdingDisplay}" : "Meat - none", DryOffEventSummaryIdentifier.MeatWithholding));
            }

            // This row is added whether or not a treatment is chosen, and it may wrap to two
            // lines.
            var givenBy = Row("Given by", string.IsNullOrEmpty(TreatmentData.GivenBy) ? TapToRecordText : TreatmentData.GivenBy, DryOffEventSummaryIdentifier.GivenBy);
            givenBy.MaxLines = 2;
            rows.Add(givenBy);

            SummaryRows = rows;
        }

        private static DryOffEventSummaryRowModel Row(string label, string detail, DryOffEventSummaryIdentifier identifier, bool editable = true)
        {
            // A null detail is shown as an empty string.
            return new DryOffEventSummaryRowModel { Label = label, Detail = detail ?? string.Empty, Identifier = identifier, Editable = editable };
        }

        /// <summary>
        /// A single event shows its first cow's display ID; several events show only their count,
        /// for example "3 animals".
        /// </summary>
        private string AnimalDisplay => _events.Count == 1
            ? _events[0].AssociatedAnimals.FirstOrDefault()?.AnimalDisplayID ?? string.Empty
            : $"{_events.Count} animals";

        private string QuartersDisplay
        {
            get
            {
                // For one event the affected quarters are listed, with the rear ones shown as LB
                // and RB. For example, LF and RR give "LF, RB", and no quarters gives "None".
                if (_events.Count == 1)
                {
                    var data = _events[0].Data;
                    var quarters = string.Join(", ", new[]
                    {
                        data.IsLFAffected ? "LF" : null,
                        data.IsRFAffected ? "RF" : null,
                        data.IsLRAffected ? "LB" : null,
                        data.IsRRAffected ? "RB" : null
                    }.Where(x => x != null));
                    return string.IsNullOrEmpty(quarters) ? "None" : quarters;
                }

                // With several events, "All" needs all four quarters on every event, and "None"
                // needs none on every event. Any mix, such as one cow with all quarters and one
                // with none, gives "Various".
                if (_events.All(x => x.Data.IsLFAffected && x.Data.IsRFAffected && x.Data.IsLRAffected && x.Data.IsRRAffected))
                {
                    return "All";
                }

                return _events.All(x => !x.Data.IsLFAffected && !x.Data.IsRFAffected && !x.Data.IsLRAffected && !x.Data.IsRRAffected) ? "None" : "Various";
            }
        }

        #endregion

        #region Treatment dates

        /// <summary>
        /// Adds the current Event, so its treatment is checked even before it joins the cache.
        /// Events with no treatment, and a null Event, are dropped.
        /// </summary>
        private IEnumerable<HealthEvent> Treatments => _events.Union(new[] { Event }).Where(x => x?.Treatment != null).Select(x => x.Treatment);

        /// <summary>Whether the first dose of the treatment is on or after the dry off date.</summary>
        public bool FirstDoseDateValid()
        {
            // Compares local calendar dates only. For example, a dry off at 18:00 on the 10th and
            // a first dose at 06:00 on the 10th count as valid. Diagnosis-only treatments and
            // treatments with no first dose date always pass.
            var dryOffDate = BatchEventWithData.EventDate.ToLocalTime().Date;
            return Treatments.All(x => x.IsDiagnosisOnly || x.Data.ScheduledFirstDoseDate == null || x.Data.ScheduledFirstDoseDate.Value.Date >= dryOffDate);
        }

        /// <summary>Moves a first dose before the dry off date to the dry off date (keeping its time), and its planned doses with it.</summary>
        public void UpdateDoses()
        {
            var dryOffDate = BatchEventWithData.EventDate.ToLocalTime().Date;
            // A null first dose date makes the lifted comparison false, so those treatments are
            // skipped here too.
            foreach (var treatment in Treatments.Where(x => !x.IsDiagnosisOnly && x.Data.ScheduledFirstDoseDate?.Date < dryOffDate))
            {
                // The doses given are counted before the date moves. Afterwards, the smaller of
                // that count and the doses that can now be given is re-applied. For example, 3
                // doses given with only 2 now possible leaves 2.
                var dosesGiven = treatment.GetAdministeredPlannedDoses().Count;
                // Keeps the time of day: a first dose at 09:30 on the 8th, with a dry off on the
                // 10th, becomes 09:30 on the 10th.
                treatment.Data.ScheduledFirstDoseDate = dryOffDate.Add(treatment.Data.ScheduledFirstDoseDate.Value.TimeOfDay);
                treatment.AdministerDosesGiven(Math.Min(dosesGiven, treatment.GetPlannedDosesThatAreAbleToBeGiven().Count));
            }
        }

        public void SavePreviousTreatmentData()
        {
            foreach (var treatment in Treatments)
            {
                treatment.SavePreviousData();
            }
        }

        #endregion

        #region Finishing

        protected override bool IsUnsentEventDirty()
        {
            if (base.IsUnsentEventDirty())
            {
                return true;
            }

            // Only treatments of unsent dry offs whose Ids were among the batch's original
            // editable linked events are compared. While the holding pen is being edited,
            // treatments never count as changed.
            var treatments = UnsentEvents.Where(x => x.Treatment != null && _session.CurrentEventBatch.OriginalEditableLinkedEventIds.Contains(x.Treatment.Id)).Select(x => x.Treatment);
            return !IsEditingHoldingPen && _dataContext.AnimalEvents.IsUnsentEventDirty(treatments, _session.CurrentEventBatch.OriginalEditableLinkedEventIds);
        }

        /// <summary>
        /// Covers both the dry offs and their linked treatments that were editable when the batch
        /// was opened.
        /// </summary>
        protected override List<Guid> EditedEventIds => _session.CurrentEventBatch.OriginalEditableEventIds.Concat(_session.CurrentEventBatch.OriginalEditableLinkedEventIds).ToList();

        protected override void UpdateEventData(DryOffEvent dryOffEvent)
        {
            UpdateData(dryOffEvent);
        }

        private static void UpdateData(DryOffEvent dryOffEvent)
        {
            if (dryOffEvent.Treatment != null)
            {
                // The treatment always takes the dry off's date. A treatment that isn't
                // diagnosis-only but has no product chosen has its doses given reset to 0. The
                // treatment is updated before the dry off's own UpdateData.
                dryOffEvent.Treatment.EventDate = dryOffEvent.EventDate;
                if (!dryOffEvent.Treatment.IsDiagnosisOnly && dryOffEvent.Treatment.Data.Treatment == null)
                {
                    dryOffEvent.Treatment.AdministerDosesGiven(0);
                }
                dryOffEvent.Treatment.UpdateData();
            }
            dryOffEvent.UpdateData();
        }

        /// <summary>Saves the batch's unsent dry offs and their treatments for upload; <paramref name="isAddingAnother"/> keeps the batch for <see cref="AddAnotherTreatment"/>.</summary>
        public void CompleteEvent(bool isAddingAnother = false)
        {
            // The refresh picks up edits made since Initialise. UnsentEvents is filtered again at
            // each of the following uses.
            RefreshEventCache();
            UnsentEvents.ForEach(UpdateData);

            TrackAnimalCount(UnsentEvents.Count);

            // The events are saved for upload before the saved batch is hard deleted.
            _dataContext.AnimalEvents.CompleteEvents(UnsentEvents);
            RemoveCurrentSavedBatch(DeleteType.Hard);

            TrackFinish();

            // The second argument is false when the batch is kept for AddAnotherTreatment.
            ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.DryOff, !isAddingAnother);
        }

        /// <summary>Starts a health treatment for the cows just dried off (with their quarters), on the dry off date.</summary>
        public void AddAnotherTreatment()
        {
            // Makes one health event per cached dry off, with the same date, herd and quarters.
            // Its cow links are copies with new Ids pointing at the health event.
            var events = _events.Select(dryOffEvent =>
            {
                var healthEvent = new HealthEvent
                {
                    Id = Guid.NewGuid(),
                    CreatedDate = DateTime.Now,
                    EventDate = dryOffEvent.EventDate,
                    EventType = EventType.HealthRecord,
                    Status = EventStatus.ReadyForUpload,
                    AnimalGroupBPNumber = dryOffEvent.AnimalGroupBPNumber,
                    AssociatedAnimals = new List<AssociatedCow>()
                };
                healthEvent.AssociatedAnimals.AddRange(dryOffEvent.AssociatedAnimals.Select(x => new AssociatedCow(x) { Id = Guid.NewGuid(), EventID = healthEvent.Id }));
                healthEvent.Data.IsLFAffected = dryOffEvent.Data.IsLFAffected;
                healthEvent.Data.IsRFAffected = dryOffEvent.Data.IsRFAffected;
                healthEvent.Data.IsLRAffected = dryOffEvent.Data.IsLRAffected;
                healthEvent.Data.IsRRAffected = dryOffEvent.Data.IsRRAffected;
                healthEvent.UpdateData();
                return (AnimalEvent)healthEvent;
            }).ToList();

            var first = BatchEventWithData;
            // The new current event is a blank health event with no cows, dated like the batch's
            // data event. The per-cow events go into a fresh batch, IsEditingUnsent is cleared,
            // and the section switches to Health.
            _session.CurrentEvent = new HealthEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = first.EventDate,
                EventType = EventType.HealthRecord,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = first.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()
            };
            _session.CurrentEventBatch = new EventBatch();
            _session.CurrentEventBatch.AddEvents(events);
            _session.IsEditingUnsent = false;
            _settings.CurrentSection = MindaSection.Health;
        }

        #endregion

        #region Dialogs

        public DialogContent NoReasonSelectedDialog => new DialogContent
        {
            Title = "No reason selected",
            Message = "Select the reason for the dry off before finishing.",
            PositiveButtonText = "OK"
        };

        public DialogContent InvalidDatesDialog => new DialogContent
        {
            Title = "Invalid dates",
            Message = "The first dose date was before the dry off date, so it has been moved to the dry off date. Check the treatment and tap Done again.",
            PositiveButtonText = "OK"
        };

        public DialogContent DeleteConfirmationDialog
        {
            get
            {
                // For example, 1 gives "...the unsent dry off of this animal." and 4 gives "...the
                // unsent dry offs of these 4 animals."
                var count = UnsentEvents.Count;
                return new DialogContent
                {
                    Title = "Delete dry off",
                    Message = $"This will delete the unsent dry off{(count == 1 ? string.Empty : "s")} of {(count == 1 ? "this animal" : $"these {count} animals")}.",
                    PositiveButtonText = "Delete",
                    NegativeButtonText = "Cancel",
                    Destructive = true
                };
            }
        }

        #endregion
    }
}
