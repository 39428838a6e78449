/*
 * Summary ID states; only NoId has a label, "No ID".
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum SummaryString
    {
        HasId,
        [Description("No ID")] NoId,
        Unknown
    }
}
