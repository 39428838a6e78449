/*
 * Adds an array of batch ids to the dry-off batch row; all display logic comes from the base batch
 * view model.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using System;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecoveredDryOffEventBatchViewModel : RecentDryOffEventBatchViewModel
    {
        public RecoveredDryOffEventBatchViewModel(List<AnimalEvent> animalEvents, Guid[] batchIds) : base(animalEvents)
        {
            BatchIds = batchIds;
        }

        public Guid[] BatchIds { get; set; }
    }
}
