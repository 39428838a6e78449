/*
 * Plain data holder for one Assign EID row: event id, EID and animal display text, and upload
 * status.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using System;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class AssignEidViewModel
    {
        public Guid EventId { get; set; }

        public string AnimalEidDisplay { get; set; }

        public string AnimalDisplay { get; set; }

        public EventStatus Status { get; set; }
    }
}
