/*
 * Request values: an animal group number and a latest wearable event date, both settable after the
 * empty constructor.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    public class NotificationRequest
    {
        public NotificationRequest()
        {
        }

        public int AnimalGroupBpNumber { get; set; }

        public DateTime LatestWearableEventDate { get; set; }
    }
}
