/*
 * Holds one animal's weighing for display: the event it belongs to, the weight and animal label as
 * text, and the upload status.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class LiveweightViewModel
    {
        public Guid EventId { get; set; }
        public string AnimalWeight { get; set; }
        public string AnimalDisplay { get; set; }
        public EventStatus Status { get; set; }
    }
}
