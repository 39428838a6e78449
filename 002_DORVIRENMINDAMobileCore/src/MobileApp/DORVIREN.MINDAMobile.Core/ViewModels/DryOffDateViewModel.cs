/*
 * Date step for dry off treatments, built on HealthDateViewModel. Events are the treatment health
 * events of every dry off event in the batch. When editing the holding pen, only the current
 * event's treatment is used. EventDateChanged sets the new date on the current treatment and on
 * each of those events, then saves the batch with the holding-pen flag.
 */
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDASuite.Core;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class DryOffDateViewModel : HealthDateViewModel
    {
        protected override List<HealthEvent> Events => _isEditingHoldingPen ? GetCurrentHoldingPenEventTreatment() : _session.CurrentEventBatch.GetEventsAsType<DryOffEvent>().Select(x => x.Treatment).ToList();

        /// <summary>
        /// The doubled braces in the interpolated string leave a literal "{0}" in the message,
        /// ready for later formatting with a date.
        /// </summary>
        public override DialogContent FirstDoseDateBeforeEventDateDialog => new DialogContent
        {
            Title = "Invalid dates",
            Message = $"The dry off date cannot be after the first dose date. Do you want to change the first dose date to {{0}}?",
            PositiveButtonText = $"Change first dose date",
            NegativeButtonText = "Cancel"
        };

        public void EventDateChanged(DateTime date)
        {
            (_session.CurrentEvent as DryOffEvent).Treatment.EventDate = date;

            foreach (var e in Events)
            {
                // Only events whose date differs are assigned.
                if (e.EventDate != date)
                {
                    e.EventDate = date;
                }
            }

            _session.CurrentEventBatch.SaveBatch(_isEditingHoldingPen);
        }

        private List<HealthEvent> GetCurrentHoldingPenEventTreatment()
        {
            var currentDryOff = _session.CurrentEvent as DryOffEvent;

            return new List<HealthEvent>() { currentDryOff.Treatment };
        }
    }
}
