/*
 * Lists the app's sections with implicit values 0 to 22, so inserting a member renumbers the ones
 * after it; 10 of the 23 carry Description labels, and Lookup, at 0, is the default.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum MindaSection
    {
        Lookup,
        Calving,
        CalvingSchedule,
        Mating,
        Pasture,
        Health,
        [Description("Pregnancy diagnosis")]
        PregnancyDiagnosis,
        /// <summary>
        /// Removal is labelled "Remove animal" and Tag "Tag animal", so the label is not simply the
        /// spaced member name.
        /// </summary>
        [Description("Remove animal")]
        Removal,
        [Description("NAIT movement")]
        NaitMovement,
        [Description("Tag animal")]
        Tag,
        [Description("Assign EID")]
        AssignEid,
        Heat,
        [Description("Body condition score")]
        BodyConditionScore,
        Liveweight,
        [Description("High SCC")]
        HighScc,
        [Description("Dry off")]
        DryOff,
        Groups,
        Checklists,
        HoldingPen,
        [Description("Herd audit")]
        HerdAudit,
        [Description("NAIT only")]
        NaitOnly,
        CalvedWithCalfTag,
        WorkflowOptions
    }
}
