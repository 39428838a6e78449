/*
 * Chooses the NotificationDTO subtype to create for each JSON notification from its
 * NotificationStyle property. The converter only reads: CanWrite is false, so Json.NET serialises
 * notifications without it.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    /// <summary>
    /// Reads each downloaded notification as the DTO of its NotificationStyle.
    /// </summary>
    public class NotificationConverter : JsonCreationConverter<NotificationDTO>
    {
        protected override Type GetType(Type objectType, JObject jObject)
        {
            // The property name is matched case-insensitively; its value is read through ToObject,
            // so an enum name or a number is accepted.
            var style = jObject.GetValue(nameof(NotificationDTO.NotificationStyle), StringComparison.OrdinalIgnoreCase);
            if (style == null)
                throw new JsonSerializationException("Notification without a NotificationStyle");

            switch (style.ToObject<NotificationStyle>())
            {
                case NotificationStyle.Local:
                    return typeof(LocalNotificationDTO);
                case NotificationStyle.InAppBanner:
                    return typeof(BannerNotificationDTO);
                case NotificationStyle.AppTileBadge:
                    return typeof(AppTileNotificationDTO);
                // Any style outside the three mapped values, including a number with no enum
                // member, makes the whole read fail.
                default:
                    throw new JsonSerializationException("Unknown notification style: " + style);
            }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException("Not necessary because CanWrite is false. This converter will be skipped if trying to serialise");
        }
    }
}
