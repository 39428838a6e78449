using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The treatment given at dry off: the health treatment step working on the treatments the dry offs carry.
    /// Dry off has a reason rather than a diagnosis, so recent treatments are not matched to one, the list opens
    /// on dry cow products and "no treatment" is always offered.
    /// </summary>
    public class DryOffTreatmentViewModel : HealthTreatmentViewModel
    {
        public const string DryCowFilter = "Dry cow";

        public DryOffTreatmentViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public override HealthEvent Event
        {
            get => (_session.CurrentEvent as DryOffEvent)?.Treatment;
            set
            {
                if (_session.CurrentEvent is DryOffEvent dryOffEvent)
                {
                    dryOffEvent.Treatment = value;
                }
            }
        }

        public override HealthEvent FirstBatchEvent => (_session.CurrentEventBatch?.Events.FirstOrDefault() as DryOffEvent)?.Treatment;

        public override List<HealthEvent> Events => _session.CurrentEventBatch == null
            ? new List<HealthEvent>()
            : _session.CurrentEventBatch.GetEventsAsType<DryOffEvent>().Select(x => x.Treatment).Where(x => x != null).ToList();

        public override bool ShouldShowNoTreatment => !BatchEventWithData.IsClone;

        public override bool FilterRecentsByGroupTitle => true;

        public override bool OnlyShowRecentsMatchingDiagnosis => false;

        public override string GetDefaultFilter(bool isEdit) => isEdit ? string.Empty : DryCowFilter;
    }
}
