/*
 * Holds an animal count together with a herd audit animal state and the display text for that
 * state; it has no behaviour beyond its settable properties.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HerdAuditAggregateModel
    {
        public int AnimalCount { get; set; }
        public HerdAuditAnimalState State { get; set; }
        public string HerdAuditStateDisplay { get; set; }
        public HerdAuditAggregateModel()
        {
        }
    }
}
