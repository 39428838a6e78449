/*
 * Data contracts for notifications. A base class carries the notification type and style. Three
 * subclasses extend it: local notifications with actions, button texts and affected animals;
 * banners with urgency, priority and start and end dates; and app tiles with a count.
 * NotificationAnimalData links a local notification to an animal and one of its events. The
 * classes only hold values and do nothing to schedule or show a notification.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class NotificationDTO
    {
        [DataMember]
        public NotificationType NotificationType { get; set; }

        [DataMember]
        public NotificationStyle NotificationStyle { get; set; }
    }

    public class LocalNotificationDTO : NotificationDTO
    {
        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// DateTimeOffset keeps the UTC offset together with the scheduled time.
        /// </summary>
        [DataMember]
        public DateTimeOffset ScheduledDate { get; set; }

        /// <summary>
        /// Each action pairs with the button text declared for the same side below.
        /// </summary>
        [DataMember]
        public ActionType PositiveAction { get; set; }

        [DataMember]
        public ActionType NegativeAction { get; set; }

        [DataMember]
        public string PositiveButtonText { get; set; }

        [DataMember]
        public string NegativeButtonText { get; set; }

        /// <summary>
        /// Lists each animal and event that the local notification refers to, each with its event
        /// date and optional creation date.
        /// </summary>
        [DataMember]
        public List<NotificationAnimalData> AnimalData { get; set; }
    }

    public class BannerNotificationDTO : NotificationDTO
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public AlertLevel Urgency { get; set; }

        [DataMember]
        public int Priority { get; set; }

        [DataMember]
        public DateTimeOffset StartDate { get; set; }

        [DataMember]
        public DateTimeOffset EndDate { get; set; }

        [DataMember]
        public ActionType Action { get; set; }
    }

    public class AppTileNotificationDTO : NotificationDTO
    {
        [DataMember]
        public int Count { get; set; }

        [DataMember]
        public AppTile Tile { get; set; }

        [DataMember]
        public DateTimeOffset ApplicableDate { get; set; }
    }

    /// <summary>
    /// Unlike the notification subclasses above, this class carries its own DataContract attribute.
    /// </summary>
    [DataContract]
    public class NotificationAnimalData
    {
        [DataMember]
        public int AnimalKey { get; set; }

        [DataMember]
        public Guid EventId { get; set; }

        [DataMember]
        public DateTime EventDate { get; set; }

        [DataMember]
        public DateTime? CreatedDate { get; set; }
    }
}
