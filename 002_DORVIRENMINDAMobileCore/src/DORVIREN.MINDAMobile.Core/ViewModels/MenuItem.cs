/*
 * Holds the data for one menu entry: its section, detail text and enabled and selected flags. It
 * also maps a section to the name reported to analytics.
 */
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class MenuItem
    {
        public MindaSection Section { get; set; }

        public string Detail { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsSelected { get; set; }
    }

    public static class MindaSectionExtensions
    {
        public static string GetNameForAnalytics(this MindaSection section)
        {
            // CalvingSchedule is reported under Calving's description, so both sections share one
            // analytics name.
            if (section == MindaSection.CalvingSchedule)
            {
                return MindaSection.Calving.Description();
            }

            return section.Description();
        }
    }
}
