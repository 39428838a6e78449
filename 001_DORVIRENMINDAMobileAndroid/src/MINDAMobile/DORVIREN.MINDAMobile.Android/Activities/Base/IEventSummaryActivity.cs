namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// Marks the summary screen of an event flow: a step edited from the summary goes back to it (closing the steps
    /// in between) and its Next button reads "Done".
    /// </summary>
    public interface IEventSummaryActivity
    {
    }
}
