using System;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>What every kind of notification kept on the device has.</summary>
    public class Notification
    {
        public Notification()
        {
        }

        protected Notification(NotificationDTO dto, string animalGroupBpNumber)
        {
            Id = Guid.NewGuid();
            NotificationType = dto.NotificationType;
            NotificationStyle = dto.NotificationStyle;
            AnimalGroupBpNumber = animalGroupBpNumber;
        }

        [PrimaryKey]
        public Guid Id { get; set; }

        public NotificationType NotificationType { get; set; }

        public NotificationStyle NotificationStyle { get; set; }

        /// <summary>The herd the notification is about; null for notifications to every user.</summary>
        [Indexed]
        public string AnimalGroupBpNumber { get; set; }
    }
}
