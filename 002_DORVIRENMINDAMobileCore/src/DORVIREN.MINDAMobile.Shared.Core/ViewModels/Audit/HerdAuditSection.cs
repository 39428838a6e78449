/*
 * Groups herd audits under a header chosen by whether the group is completed.
 */
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HerdAuditSection
    {
        public bool Completed { get; set; }
        public IEnumerable<HerdAuditModel> HerdAudits { get; set; }
        /// <summary>
        /// A false Completed value gives "In progress".
        /// </summary>
        public string HeaderText => Completed ? "Completed" : "In progress";
    }
}
