/*
 * Records why cows are dried off. Initialise shows the reason already on the batch's data event.
 * Select writes the chosen reason to every dry off in the batch and to the current event, then
 * saves the batch and logs the choice.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>Why the cows are dried off: the reason chosen applies to every dry off of the batch.</summary>
    public class DryOffReasonViewModel : AnimalEventStepBaseViewModel<DryOffEvent>
    {
        public DryOffReasonViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public string Title => "Reason";

        public DryOffReason? SelectedReason { get; private set; }

        public void Initialise()
        {
            // Null when there is no batch data event or no reason has been chosen yet.
            SelectedReason = BatchEventWithData?.Data.Reason;
        }

        public void Select(object item)
        {
            var reason = (DryOffReason)item;
            SelectedReason = reason;

            // With no batch, only the current event is updated; a null current event is dropped.
            var events = (_session.CurrentEventBatch?.GetEventsAsType<DryOffEvent>() ?? new List<DryOffEvent>()).Union(new[] { Event }).Where(x => x != null);
            foreach (var dryOffEvent in events)
            {
                dryOffEvent.Data.Reason = reason;
                dryOffEvent.UpdateData();
            }

            // With no current batch, nothing is saved, and the reason stays only on the current
            // event.
            _session.CurrentEventBatch?.SaveBatch(IsEditingHoldingPen);
            Services.TroubleshootingSupportService.Instance.RecordEvent(Services.EventCategory.DryOff, "Reason", reason.Description());
        }
    }
}
