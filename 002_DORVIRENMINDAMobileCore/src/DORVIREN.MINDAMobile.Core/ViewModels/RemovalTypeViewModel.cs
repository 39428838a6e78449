/*
 * Offers every RemovalType value as a choice. Picking one builds a new removal event for the
 * session's current herd and stores it as the session's current event. The list is built once in
 * the constructor. The event is only created when SelectType is called.
 */
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System;
using System.Collections.Generic;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RemovalTypeViewModel
    {
        private List<RemovalType> _optionsList;

        /// <summary>
        /// Resolved from the IoC container on every access rather than held in a field.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        public RemovalTypeViewModel()
        {
            _optionsList = EnumUtil.ToList<RemovalType>();
        }

        public bool IsNaitEnrolled => _session.NaitEnrolled;

        public List<RemovalType> OptionsList => _optionsList;

        public string Title => "Removal type";

        public void SelectType(RemovalType type)
        {
            // EventDate is today's local midnight converted to UTC, so in a UTC+12 zone 5 Jan
            // 00:00 becomes 4 Jan 12:00 UTC. A herd must already be in the session, or reading its
            // BP number throws.
            var evnt = new RemovalEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = DateTime.Now.Date.ToUniversalTime(),
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>(),
                EventType = EventType.Removal
            };

            evnt.Data.RemovalType = type;
            _session.CurrentEvent = evnt;
        }
    }
}
