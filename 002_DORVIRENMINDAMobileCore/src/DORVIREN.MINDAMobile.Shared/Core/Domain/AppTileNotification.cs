using System;
using DORVIREN.MINDAMobile.Core.WebService.DTO;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>A count shown as a badge on a home-screen card for a day.</summary>
    public class AppTileNotification : Notification
    {
        public AppTileNotification()
        {
        }

        public AppTileNotification(AppTileNotificationDTO dto, string animalGroupBpNumber) : base(dto, animalGroupBpNumber)
        {
            Count = dto.Count;
            Tile = dto.Tile;
            ApplicableDate = dto.ApplicableDate;
        }

        public int Count { get; set; }

        public AppTile Tile { get; set; }

        public DateTimeOffset ApplicableDate { get; set; }

        /// <summary>The user opened the card today, so its badge is cleared until new counts come.</summary>
        public bool ClickedToday { get; set; }
    }
}
