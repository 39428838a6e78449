/*
 * Plain data holder for one row of a common-treatments list: its identifier, label, detail text
 * and two flags.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels.Health
{
    public class CommonTreatmentRowModel
    {
        public CommonTreatmentRow Identifier { get; set; }
        public string Label { get; set; }
        public string Detail { get; set; }
        public bool Ignore { get; set; }

        public bool IsRequired { get; set; }
    }
}
