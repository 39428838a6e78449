/*
 * Dose units with implicit values 0 to 8; each Description holds a lower-case unit label with a
 * "(s)" plural suffix, such as "ml(s)" for ML.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain.Model
{
    public enum DosageUnits
    {
        [Description("cap(s)")]
        CAP,
        [Description("gram(s)")]
        GRAM,
        [Description("mg(s)")]
        MG,
        [Description("ml(s)")]
        ML,
        [Description("oblt(s)")]
        OBLT,
        [Description("pess(s)")]
        PESS,
        [Description("tab(s)")]
        TAB,
        [Description("tube(s)")]
        TUBE,
        [Description("unit(s)")]
        UNIT

    }
}
