/*
 * Maps each Assign EID event in the session's current batch to a RecentAssignEidModel for the
 * expanded day view. EventModels is null until Initialise runs.
 */
using DORVIREN.MINDASuite.Core.Infrastructure;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class ExpandAssignEidDateGroupViewModel
    {
        public List<RecentAssignEidModel> EventModels { get; private set; }
        /// <summary>
        /// Resolved from the IoC container on each access.
        /// </summary>
        public ApplicationSession Session => IoC.Get<ApplicationSession>();

        public void Initialise()
        {
            EventModels = Session
                .CurrentEventBatch
                .GetEventsAsType<AssignEidEvent>()
                .Select(e => new RecentAssignEidModel(e)).ToList();
        }
    }
}
