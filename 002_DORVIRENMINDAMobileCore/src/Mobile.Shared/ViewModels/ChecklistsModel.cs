/*
 * Splits a set of checklists into in-progress and completed groups by their Completed flag.
 */
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class ChecklistsModel
    {
        public IEnumerable<ChecklistModel> InProgressChecklists { get; private set; }
        public IEnumerable<ChecklistModel> CompletedChecklists { get; private set; }
        public ChecklistsModel(IEnumerable<ChecklistModel> checklists)
        {
            // Where is deferred, so the source is re-enumerated each time either property is
            // enumerated.
            InProgressChecklists = checklists.Where(g => !g.Completed);
            CompletedChecklists = checklists.Where(g => g.Completed);
        }
    }
}
