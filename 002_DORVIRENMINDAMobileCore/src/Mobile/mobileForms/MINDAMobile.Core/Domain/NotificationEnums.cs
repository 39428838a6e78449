/*
 * Enums for notification style, notification type and temporary tag colour.
 */
using DORVIREN.MINDASuite.Core.Utilities;
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>
    /// InAppBanner, at 0, is the default.
    /// </summary>
    public enum NotificationStyle
    {
        InAppBanner,
        AppTileBadge,
        Local
    }

    /// <summary>
    /// Labelled types with implicit values 0 to 5; Message alone has no label.
    /// </summary>
    public enum NotificationType
    {
        [Description("AE Run Outage")]
        AeRun,

        [Description("DORVIREN Outage")]
        DorvirenOutage,

        [Description("Due Doses")]
        DoseDue,

        [Description("Wearable Heat")]
        WearableHeat,

        [Description("Release Notes")]
        ReleaseNotes,

        Message
    }

    /// <summary>
    /// Colours fixed at 1 to 10, so 0 names no colour; each carries a ColourAttribute of three
    /// components, every one between 0 and 255.
    /// </summary>
    public enum TemporaryTagColor
    {
        [ColourAttribute(255, 255, 0)]
        Yellow = 1,
        [ColourAttribute(0, 255, 0)]
        Green = 2,
        [ColourAttribute(0, 0, 255)]
        Blue = 3,
        [ColourAttribute(255, 0, 255)]
        Pink = 4,
        [ColourAttribute(255, 0, 0)]
        Red = 5,
        [ColourAttribute(102, 0, 255)]
        Purple = 6,
        [ColourAttribute(255, 128, 0)]
        Orange = 7,
        [ColourAttribute(240, 240, 240)]
        White = 8,
        [ColourAttribute(90, 30, 20)]
        Brown = 9,
        [ColourAttribute(0, 0, 0)]
        Black = 10
    }
}
