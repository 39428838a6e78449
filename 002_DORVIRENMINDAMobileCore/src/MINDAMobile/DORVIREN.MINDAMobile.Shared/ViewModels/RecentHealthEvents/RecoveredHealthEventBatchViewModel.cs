/*
 * Adds to a recent event batch an array of batch identifiers, given at construction and settable
 * afterwards.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecoveredHealthEventBatchViewModel : RecentHealthEventBatchViewModel
    {
        public RecoveredHealthEventBatchViewModel(List<AnimalEvent> animalEvents, Guid[] batchIds) : base(animalEvents)
        {
            BatchIds = batchIds;
        }

        public Guid[] BatchIds { get; set; }
    }
}
