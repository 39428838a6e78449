/*
 * Saves the current treatment as a named common treatment. Initialise builds one row for each part
 * of the treatment that has a value. The farmer may untick some rows by setting Ignore. Save then
 * copies only the parts still kept into a new CommonTreatment and stores it. Save also marks every
 * event of the batch, plus the current event, as having used a common treatment. That stops the
 * summary from offering this save again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels.Health
{
    /// <summary>
    /// Saves the treatment being recorded as a named common treatment, with the parts of it the farmer keeps
    /// ticked, so it can be picked whole next time.
    /// </summary>
    public class SaveCommonTreatmentViewModel : AnimalEventStepBaseViewModel<HealthEvent>
    {
        public SaveCommonTreatmentViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public string Title => "Save common treatment";

        public string Name { get; set; }

        public List<CommonTreatmentRowModel> Rows { get; private set; } = new List<CommonTreatmentRowModel>();

        private HealthEventData Data => BatchEventWithData.Data;

        /// <summary>
        /// A row counts as kept only if it exists and is not ignored. A part that had no value
        /// never got a row, so it is never kept.
        /// </summary>
        private bool IsKept(CommonTreatmentRow row) => Rows.Any(x => x.Identifier == row && !x.Ignore);

        /// <summary>
        /// Needs a non-blank name and at least a kept diagnosis or treatment; the other parts are
        /// optional.
        /// </summary>
        public bool CanSave => !string.IsNullOrWhiteSpace(Name) && (IsKept(CommonTreatmentRow.Diagnosis) || IsKept(CommonTreatmentRow.Treatment));

        public void Initialise()
        {
            // Resets the name and rows on every call, so ticks from an earlier visit are dropped.
            Name = string.Empty;
            Rows = new List<CommonTreatmentRowModel>();

            AddRow(CommonTreatmentRow.Diagnosis, "Diagnosis", Data.DiagnosisDescription, !string.IsNullOrEmpty(Data.DiagnosisCode));
            AddRow(CommonTreatmentRow.Treatment, "Treatment", Data.TreatmentDescription, !string.IsNullOrEmpty(Data.TreatmentCode));
            AddRow(CommonTreatmentRow.Dosage, "Dosage", Data.DoseDisplay, Data.DoseAmount != null && Data.DoseUnitOfMeasure != null);
            // The schedule row needs more than one dose and a frequency, the same rule the summary
            // uses to show its schedule row.
            AddRow(CommonTreatmentRow.Frequency, "Schedule", Data.FrequencyDisplay, Data.NumberOfDoses > 1 && Data.Frequency != null);
            AddRow(CommonTreatmentRow.MilkWithholding, "Milk withholding", Data.MilkWithholdingDisplay, Data.MilkWithholdingPeriod != null);
            AddRow(CommonTreatmentRow.MeatWithholding, "Meat withholding", Data.MeatWithholdingDisplay, Data.MeatWithholdingPeriod != null);
            AddRow(CommonTreatmentRow.GivenBy, "Given by", Data.GivenBy, !string.IsNullOrEmpty(Data.GivenBy));
        }

        private void AddRow(CommonTreatmentRow identifier, string label, string detail, bool hasValue)
        {
            if (hasValue)
            {
                Rows.Add(new CommonTreatmentRowModel
                {
                    Identifier = identifier,
                    Label = label,
                    Detail = detail,
                    IsRequired = identifier == CommonTreatmentRow.Diagnosis || identifier == CommonTreatmentRow.Treatment
                });
            }
        }

        public void Save()
        {
            // Returns silently when CanSave is false, so the view must check CanSave to explain
            // why nothing happened.
            if (!CanSave)
            {
                return;
            }

            // A kept dosage also carries the number of doses, while the frequency interval goes
            // only with a kept schedule. Each part that is not kept is stored as null, or default
            // for the interval.
            var dosage = IsKept(CommonTreatmentRow.Dosage);
            var frequency = IsKept(CommonTreatmentRow.Frequency);
            var milk = IsKept(CommonTreatmentRow.MilkWithholding);

            var commonTreatment = new CommonTreatment
            {
                Id = Guid.NewGuid(),
                Name = Name.Trim(),
                DiagnosisCode = IsKept(CommonTreatmentRow.Diagnosis) ? Data.DiagnosisCode : null,
                TreatmentCode = IsKept(CommonTreatmentRow.Treatment) ? Data.TreatmentCode : null,
                NumberOfDoses = dosage ? Data.NumberOfDoses : null,
                DoseAmount = dosage ? Data.DoseAmount : null,
                DoseUnit = dosage ? Data.DoseUnitOfMeasure : null,
                Frequency = frequency ? Data.Frequency : null,
                FrequencyInterval = frequency ? Data.FrequencyInterval : default,
                MilkWithholdingPeriod = milk ? Data.MilkWithholdingPeriod : null,
                MilkWitholdingInDays = milk && Data.MilkWithholdingInDays,
                MeatWithholdingPeriod = IsKept(CommonTreatmentRow.MeatWithholding) ? Data.MeatWithholdingPeriod : null,
                GivenBy = IsKept(CommonTreatmentRow.GivenBy) ? Data.GivenBy : null,
                LastUsed = DateTime.Now
            };

            // Each save creates a new Guid, so saving the same name twice stores two entries.
            _dataContext.CommonTreatments.Update(commonTreatment);

            // With no batch, only the current event is marked.
            foreach (var healthEvent in (_session.CurrentEventBatch?.GetEventsAsType<HealthEvent>() ?? new List<HealthEvent>()).Union(new[] { Event }).Where(x => x != null))
            {
                healthEvent.UsedCommonTreatment = true;
            }

            // Logs the identifiers of the rows that were kept.
            Services.TroubleshootingSupportService.Instance.RecordEvent(Services.EventCategory.Health, "Common treatment saved", string.Join(", ", Rows.Where(x => !x.Ignore).Select(x => x.Identifier)));
        }
    }
}
