/*
 * Holds the label, detail text, identifier, line limit and edit flag for one row of a health event
 * summary, and rows are editable by default.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HealthEventSummaryRowModel
    {
        public String Label { get; set; }
        public String Detail { get; set; }
        public HealthEventSummaryIdentifier Identifier { get; set; }
        public int MaxLines { get; set; }
        public Boolean Editable { get; set; } = true;
    }
}
