/*
 * Action and category enums for recorded events, both with implicit values in declaration order,
 * so inserting a member renumbers the ones after it.
 */
using System.ComponentModel;
using System.Drawing;

namespace DORVIREN.MINDAMobile.Core.Services
{
    /// <summary>
    /// Seven actions, 0 to 6; System, at 0, is the default.
    /// </summary>
    public enum EventAction
    {
        System,

        ButtonPress,

        RowSwipeAction,
        RowSelected,
        ChangeTab,
        DialogButton,
        Tap,
    }

    /// <summary>
    /// Thirty-two categories, 0 to 31; General is the default, and Description labels, where
    /// present, give spaced text such as "Pregnancy Diagnosis".
    /// ITroubleshootingSupportService.RecordEvent takes this as its category.
    /// </summary>
    public enum EventCategory
    {
        General,
        Settings,
        Lookup,
        Calving,
        Mating,

        [Description("Pregnancy Diagnosis")]
        PregnancyDiagnosis,
        Removal,
        Tag,
        Pasture,
        Health,
        Heat,

        [Description("Body Condition Score")]
        BodyConditionScore,
        Bluetooth,

        Liveweight,

        [Description("Nait Movement")]
        NaitMovement,

        [Description("Assign Eid")]
        AssignEid,
        
        [Description("High SCC")]
        HighScc,

        [Description("Dry off")]
        DryOff,

        Groups,
        [Description("Select Group")]
        SelectGroup,
        Checklists,

        [Description("Holding Pen")]
        HoldingPen,

        [Description("EID Reader")]
        EidReader,
        Wifi,
        Notes,
        
        [Description("Herd Audit")]
        HerdAudit,

        NaitOnly,
        
        [Description("Groups From Checklist")]
        GroupsFromChecklist,

        [Description("Recent Activity")]
        RecentActivity,
        TempTag,

        [Description("Notification Download")]
        NotificationDownload,

        Sync,
    }
}
