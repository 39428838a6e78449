namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>A row of a dry off's summary or details: what it shows and whether tapping it opens its step.</summary>
    public class DryOffEventSummaryRowModel
    {
        public string Label { get; set; }
        public string Detail { get; set; }
        public DryOffEventSummaryIdentifier Identifier { get; set; }
        public int MaxLines { get; set; }
        public bool Editable { get; set; } = true;
    }
}
