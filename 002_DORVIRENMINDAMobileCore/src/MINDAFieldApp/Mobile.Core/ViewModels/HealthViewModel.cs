/*
 * Builds the health-history sections for one animal's tab. LoadData walks the animal's health
 * records from newest to oldest. It groups records that share a local calendar day under one date
 * header and adds labelled rows for each field a record has. Health-plan progress is counted from
 * the copy of the record stored in the DataContext. Animal must be set before LoadData is called.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HealthViewModel : IAnimalTabViewModel
    {
        protected readonly DataContext _dataContext;

        /// <summary>
        /// The session is fetched from the IoC container on every access, not cached.
        /// </summary>
        protected ApplicationSession _session => IoC.Get<ApplicationSession>();

        /// <summary>
        /// Uses the current herd's group number when there is one, otherwise the animal's; null if
        /// both are absent.
        /// </summary>
        protected string RelevantAnimalGroupBpNumber => _session.CurrentHerd?.AnimalGroupBPNumber ?? Animal?.AnimalGroupBPNumber;

        public bool HasSyncedLiveweightBcsInfo => _dataContext.LastSyncStatus.HasSyncedFeature(RelevantAnimalGroupBpNumber, SyncFeature.LiveweightBcs);

        public Animal Animal { get; set; }
        /// <summary>
        /// Holds the output of LoadData, which replaces this list on each call.
        /// </summary>
        public List<DataSectionModel> Data { get; set; }

        public readonly string NoDataMessage = $"This animal has had no health treatments since the start of last season.";

        public HealthViewModel(DataContext context)
        {
            _dataContext = context;

            Data = new List<DataSectionModel>();
        }

        /// <summary>
        /// Counts the stored record's planned doses that have an administered time. For example, 2
        /// of 3 administered, PlannedDoseCount 3 and not completed gives "Dose 2 of 3 In progress".
        /// A record missing from the store is logged and gets fallback text.
        /// </summary>
        private string GetTheActualHealthPlanProgress(HealthRecord record)
        {
            var plannedDoseNumber = 0;
            var realRecord = _dataContext.HealthRecords.Get(record.Id);
            if (realRecord == null)
            {
                LogHelper.Error("HealthViewModel", "Tried to get progress for health record not in DB");
                return "Unable to retrieve dose info";
            }

            var administeredDoses = realRecord.PlannedDoses;
            if (administeredDoses != null && administeredDoses.Any())
            {
                // Only doses with an administered time are counted; the other planned doses are
                // skipped.
                plannedDoseNumber = administeredDoses.Count(d => d.AdministeredTime.HasValue);
            }


            // The " In progress" suffix matches the HighlightText set where this row is added.
            return $"Dose {plannedDoseNumber} of {record.PlannedDoseCount}{(record.IsCompleted ? string.Empty : " In progress")}";
        }

        public void LoadData()
        {
            // The list is replaced first so repeated loads don't append, and an animal with no
            // records ends with no sections.
            Data = new List<DataSectionModel>();

            if (!Animal.HealthRecords.Any())
            {
                return;
            }
            else
            {
                LogHelper.Info("HealthViewModel", "Number of health records: {0}", Animal.HealthRecords.Count);
            }

            // lastDate starts far in the past so the first record's date differs and opens the
            // first section.
            var lastDate = DateTime.MinValue;
            var sectionModel = new DataSectionModel();

            // Newest first, so sections run from the latest day back.
            foreach (var record in Animal.HealthRecords.OrderByDescending(o => o.CreatedDate))
            {
                // Dates are compared as local calendar days, so records on the same local day
                // share one header.
                if (record.CreatedDate.ToLocalTime().Date != lastDate.ToLocalTime().Date)
                {
                    sectionModel = new DataSectionModel { Header = record.CreatedDate.ToLocalTime().GetDateTheWayEliLikesIt() };
                    lastDate = record.CreatedDate;
                    Data.Add(sectionModel);
                }

                else
                {
                    // A second or later record on the same day gets a separator before its rows.
                    sectionModel.Rows.Add(new SeparatorDataRowModel());
                }

                if (!String.IsNullOrEmpty(record.DiagnosisDisplay))
                {
                    sectionModel.Rows.Add(new LabelledDataRowModel { Label = "Diagnosis", Value = record.DiagnosisDisplay });
                }

                if (!String.IsNullOrEmpty(record.TreatmentDisplay))
                {
                    sectionModel.Rows.Add(new LabelledDataRowModel { Label = "Treatment", Value = record.TreatmentDisplay });
                }

                if (record.IsHealthPlan)
                {
                    sectionModel.Rows.Add(new LabelledDataRowModel { Label = "Health plan", Value = GetTheActualHealthPlanProgress(record), HighlightText = "In progress" });
                }

                // The dosage row is shown only when the record has a treatment code.
                if (!String.IsNullOrEmpty(record.TreatmentCode))
                {
                    sectionModel.Rows.Add(new LabelledDataRowModel { Label = "Dosage", Value = record.DoseSummary });
                }

                if (!String.IsNullOrEmpty(record.QuartersAffected))
                {
                    sectionModel.Rows.Add(new LabelledDataRowModel { Label = "Quarters", Value = record.QuartersAffected });
                }

                if (record.ReturnToVatDate != null)
                {
                    sectionModel.Rows.Add(new LabelledDataRowModel { Label = "Return to vat", Value = record.ReturnToVatDisplay });
                }

                if (record.MilkWithholdingDuration != null)
                {
                    sectionModel.Rows.Add(new LabelledDataRowModel { Label = "Withholding", Value = record.MilkWithholdingDisplay });
                }

                if (record.MeatWithholdingDate != null)
                {
                    // The label is blanked when a milk withholding row already says "Withholding",
                    // so the two rows read as one block.
                    sectionModel.Rows.Add(new LabelledDataRowModel { Label = record.MilkWithholdingDuration != null ? string.Empty : "Withholding", Value = record.MeatWithholdingDisplay });
                    // A fixed withholding end date adds a row with its difference from now; a
                    // days-only value gets no such row.
                    sectionModel.Rows.Add(new LabelledDataRowModel { Value = record.MeatWithholdingDate.Value.ToLocalTime().GetDifferenceString(DateTime.Now) });
                }

                else if (record.MeatWithholdingDays != null)
                {
                    sectionModel.Rows.Add(new LabelledDataRowModel { Label = record.MilkWithholdingDuration != null ? string.Empty : "Withholding", Value = record.MeatWithholdingDisplay });
                }
            }
        }
    }
}
