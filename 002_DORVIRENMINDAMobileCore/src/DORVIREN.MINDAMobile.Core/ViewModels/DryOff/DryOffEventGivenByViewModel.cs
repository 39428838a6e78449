using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels.Health;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>Who gave a dry off treatment: set on the treatment of the dry off being recorded and of every dry off in its batch.</summary>
    public class DryOffEventGivenByViewModel : AbstractEventGivenByViewModel<DryOffEvent>
    {
        public DryOffEventGivenByViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public override HealthEventData HealthEventData() => BatchEventWithData.Treatment.Data;

        public override List<HealthEventData> HealthEventDataList() =>
            _session.CurrentEventBatch?.GetEventsAsType<DryOffEvent>().Union(new[] { Event }).Where(x => x?.Treatment != null).Select(x => x.Treatment.Data).ToList() ?? new List<HealthEventData>();

        public override EventCategory EventCategory() => Services.EventCategory.DryOff;
    }
}
