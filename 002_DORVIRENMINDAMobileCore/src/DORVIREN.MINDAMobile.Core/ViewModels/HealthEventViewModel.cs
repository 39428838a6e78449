/*
 * Plain data holder for one health event: its id, an animal label, a status, an optional linked
 * cow, and four separate affected flags.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using System;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HealthEventViewModel
    {
        public Guid EventId { get; set; }
        public string? AnimalDisplay { get; set; }
        public bool IsLFAffected { get; set; }
        public bool IsRFAffected { get; set; }
		public bool IsLRAffected { get; set; }
		public bool IsRRAffected { get; set; }
        public EventStatus Status { get; set; }
        /// <summary>
        /// Starts null; nothing here ties it to AnimalDisplay, so each is set on its own.
        /// </summary>
        public AssociatedCow? Animal { get; set; } = null;
    }
}
