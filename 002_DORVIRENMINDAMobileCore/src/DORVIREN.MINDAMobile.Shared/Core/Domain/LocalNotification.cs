/*
 * Holds a notification the device schedules and raises itself, stored through the SQLite-mapped
 * Notification base. The DTO constructor lets the base assign a fresh id, type, style and herd,
 * then copies the text, schedule and button actions. A non-global notification is tied to whoever
 * is signed in at that moment, read from ApplicationSettings through IoC. ApplicationSettings must
 * therefore be registered before any DTO is converted.
 */
using System;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>A notification the phone raises at its scheduled time.</summary>
    public class LocalNotification : Notification
    {
        /// <summary>
        /// Kept empty so rows read back from the database can be created before their columns are
        /// filled in.
        /// </summary>
        public LocalNotification()
        {
        }

        /// <param name="isGlobal">A notification to every user; otherwise it belongs to the signed-in user.</param>
        public LocalNotification(LocalNotificationDTO dto, string animalGroupBpNumber, bool isGlobal) : base(dto, animalGroupBpNumber)
        {
            Title = dto.Title;
            Message = dto.Message;
            ScheduledDate = dto.ScheduledDate;
            PositiveAction = dto.PositiveAction;
            NegativeAction = dto.NegativeAction;
            PositiveButtonText = dto.PositiveButtonText;
            NegativeButtonText = dto.NegativeButtonText;
            IsGlobal = isGlobal;
            // The user id is captured once, here; if nobody is signed in the setting's default of
            // null is stored, just as for a global notification.
            UserID = isGlobal ? null : IoC.Get<ApplicationSettings>().UserID;
        }

        public string Title { get; set; }

        public string Message { get; set; }

        public DateTimeOffset ScheduledDate { get; set; }

        public ActionType PositiveAction { get; set; }

        public ActionType NegativeAction { get; set; }

        public string PositiveButtonText { get; set; }

        public string NegativeButtonText { get; set; }

        public bool IsGlobal { get; set; }

        public string UserID { get; set; }
    }
}
