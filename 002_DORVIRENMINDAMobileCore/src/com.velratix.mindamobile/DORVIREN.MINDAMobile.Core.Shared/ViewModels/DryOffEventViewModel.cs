/*
 * Holds the display data for one dry-off event: its id, an animal label and cow, four affected
 * flags (LF, RF, LR, RR), and a status that takes its treatment into account.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class DryOffEventViewModel
    {
        public Guid EventId { get; set; }      
        
        public string AnimalDisplay { get; set; }       

        public bool IsLFAffected { get; set; }

        public bool IsRFAffected { get; set; }

        public bool IsLRAffected { get; set; }

        public bool IsRRAffected { get; set; }

        public EventStatus StatusWithTreatment { get; set; }

        public AssociatedCow Animal { get; set; }
    }
}
