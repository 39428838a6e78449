using System;
using DORVIREN.MINDAMobile.Core.WebService.DTO;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>A message shown in a banner in the app between its start and end dates (outages and the like).</summary>
    public class BannerNotification : Notification
    {
        public BannerNotification()
        {
        }

        public BannerNotification(BannerNotificationDTO dto, string animalGroupBpNumber) : base(dto, animalGroupBpNumber)
        {
            Message = dto.Message;
            Urgency = dto.Urgency;
            Priority = dto.Priority;
            StartDate = dto.StartDate;
            EndDate = dto.EndDate;
            Action = dto.Action;
        }

        public string Message { get; set; }

        public AlertLevel Urgency { get; set; }

        public int Priority { get; set; }

        public DateTimeOffset StartDate { get; set; }

        public DateTimeOffset EndDate { get; set; }

        public ActionType Action { get; set; }
    }
}
