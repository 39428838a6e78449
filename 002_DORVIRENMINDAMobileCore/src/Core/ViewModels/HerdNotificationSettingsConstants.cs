/*
 * Two enums for herd notification settings: the setting type, where WearableHeat is labelled
 * "Heat", and its style.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum HerdNotificationSettingType
    {
        DosesDue,
        [Description("Heat")]
        WearableHeat
    }

    public enum HerdNotificationSettingStyle
    {
        Global,
        Time,
        Badge
    }
}
