/*
 * Base view model for the "given by" step of health-type events. It loads the name from the main
 * HealthEventData and lets the user edit it. It then writes the trimmed value to the main record
 * and to every record in HealthEventDataList, recording an analytics event along the way.
 * Subclasses supply the data objects and the analytics category.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using System;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.ViewModels.Health
{
    public abstract class AbstractEventGivenByViewModel<T> : AnimalEventStepBaseViewModel<T> where T : AnimalEvent, new()
    {
        public abstract HealthEventData HealthEventData();

        public abstract List<HealthEventData> HealthEventDataList();

        public abstract EventCategory EventCategory();

        public int MaximumGivenByInputLength => 50;
        public string Title => "Given by";
        /// <summary>
        /// Whitespace counts as entered text, so "  " gives Next rather than Skip. A null GivenBy
        /// compares as false and gives Skip.
        /// </summary>
        public string RightButtonText()
        {
            if (IsEdit)
            {
                return "Done";
            }
            else if (this.GivenBy?.Length > 0)
            {
                return "Next";
            }
            else
            {
                return "Skip";
            }
        }

        public bool IsEdit { get; set; }

        public AbstractEventGivenByViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {

        }

        public string GivenBy { get; set; }

        public void ReloadData()
        {
            GivenBy = HealthEventData().GivenBy;            
        }

        public void UpdateEvent()
        {
            // The comparison runs before the write below and uses the raw input, so in edit mode "
            // Ann" over a stored "Ann" still records Updated. An unchanged value records nothing.
            if (IsEdit && HealthEventData().GivenBy != GivenBy)
            {
                RecordAnalyticsEvent("Updated");
            }
            else if (!IsEdit)
            {
                RecordAnalyticsEvent(string.IsNullOrEmpty(GivenBy) ? "Skipped" : "Recorded");
            }

            UpdateDataForEvent(HealthEventData());
            HealthEventDataList().ForEach(UpdateDataForEvent);
        }

        private void UpdateDataForEvent(HealthEventData healthEventData)
        {            
            // Blank input is stored as null rather than as an empty string: "  " is saved as null
            // and " Ann " as "Ann".
            healthEventData.GivenBy = (GivenBy == null || GivenBy.Trim().Length == 0) ? null : GivenBy.Trim();
        }

        private void RecordAnalyticsEvent(string eventValue)
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory(), "Given_by", eventValue);
        }
    }
}
