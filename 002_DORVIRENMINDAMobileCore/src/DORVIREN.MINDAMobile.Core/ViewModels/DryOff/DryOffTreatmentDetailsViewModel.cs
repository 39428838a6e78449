/*
 * Points the inherited treatment details step at the treatment a dry off carries, not at a health
 * event of its own: the current treatment is read and written through the session's current dry
 * off, and the batch's through its dry offs.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The dosage, schedule and withholding of the treatment given at dry off, set on the treatments the dry offs carry.</summary>
    public class DryOffTreatmentDetailsViewModel : HealthTreatmentDetailsViewModel
    {
        public DryOffTreatmentDetailsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public override HealthEvent Event
        {
            get => (_session.CurrentEvent as DryOffEvent)?.Treatment;
            set
            {
                // When the current event is not a dry off, the assignment is dropped.
                if (_session.CurrentEvent is DryOffEvent dryOffEvent)
                {
                    dryOffEvent.Treatment = value;
                }
            }
        }

        public override HealthEvent FirstBatchEvent => (_session.CurrentEventBatch?.Events.FirstOrDefault() as DryOffEvent)?.Treatment;

        /// <summary>
        /// Dry offs without a treatment are skipped, and with no batch the list is empty rather
        /// than null.
        /// </summary>
        public override List<HealthEvent> Events => _session.CurrentEventBatch?.GetEventsAsType<DryOffEvent>().Select(x => x.Treatment).Where(x => x != null).ToList() ?? new List<HealthEvent>();
    }
}
