/*
 * Records an analytics event for an application, user and animal group, with an optional label.
 */
namespace DORVIREN.MINDASuite.Core.Services
{
    public interface IAnalyticsService
    {
        void TrackEvent(string application, string userName, string animalGroupBPNumber, string action, string label = null);
    }
}
