/*
 * Gives the shared given-by step the health data it works on. HealthEventData supplies the event
 * shown while the step is open. HealthEventDataList supplies every event the chosen name must be
 * written to.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels.Health;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>Who gave a health treatment: set on the treatment being recorded and on every event of its batch.</summary>
    public class HealthEventGivenByViewModel : AbstractEventGivenByViewModel<HealthEvent>
    {
        public HealthEventGivenByViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public override HealthEventData HealthEventData() => BatchEventWithData.Data;

        /// <summary>
        /// Each event of the batch is joined with the current event, nulls are dropped and each
        /// event's Data is taken; Union leaves out the current event if the batch already holds it.
        /// With no current batch, the whole chain short-circuits to an empty list, even when a
        /// current event exists.
        /// </summary>
        public override List<HealthEventData> HealthEventDataList() =>
            _session.CurrentEventBatch?.GetEventsAsType<HealthEvent>().Union(new[] { Event }).Where(x => x != null).Select(x => x.Data).ToList() ?? new List<HealthEventData>();

        public override EventCategory EventCategory() => Services.EventCategory.Health;
    }
}
