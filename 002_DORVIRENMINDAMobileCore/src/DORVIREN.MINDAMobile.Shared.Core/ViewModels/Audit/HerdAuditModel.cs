/*
 * Extends a herd audit with a count of its animals and the date of its latest modified item.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HerdAuditModel : HerdAudit
    {
        /// <summary>
        /// A protected parameterless constructor lets subclasses build an instance without copying
        /// an audit.
        /// </summary>
        protected HerdAuditModel() { }

        public HerdAuditModel(HerdAudit audit, DateTime? lastModifiedItemDate) : base(audit)
        {
            LastModifiedItemDate = lastModifiedItemDate;
        }

        /// <summary>
        /// The constructor leaves this unset, so it stays 0 until assigned.
        /// </summary>
        public int AnimalCount { get; set; }
        public DateTime? LastModifiedItemDate { get; set; }
    }
}
