/*
 * Checklist bundled with its membership rows; the constructor copies the checklist fields and
 * snapshots the sequence with ToList, so later changes to the source are not seen and a null
 * sequence throws ArgumentNullException.
 */
using SQLite;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public class ChecklistWithChecklistMembership : Checklist
    {
        public ChecklistWithChecklistMembership()
        {
        }

        public ChecklistWithChecklistMembership(Checklist checklist, IEnumerable<ChecklistMembership> animals) : base(checklist)
        {
            Animals = animals.ToList();
        }

        public List<ChecklistMembership> Animals { get; set; }
    }
}
