/*
 * Loads the latest tag events for the current herd and groups them by the calendar day they were
 * created, producing the list a recent-tags screen binds to. RecentEvents is replaced only after
 * grouping is complete, and nothing changes when no herd is selected.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class TagRecentEventsViewModel
    {

        #region Private data

        /// <summary>
        /// Passed as the count to the data query; grouping works on whatever that query returns.
        /// </summary>
        private const int RECENT_EVENTS_TO_DISPLAY = 5;

        private DataContext _dataContext;
        private ApplicationSession _session => IoC.Get<ApplicationSession>();
        public List<RecentTagDateGroupModel> RecentEvents { get; private set; }

        #endregion  Private data


        #region Constructor

        public TagRecentEventsViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;

            RecentEvents = new List<RecentTagDateGroupModel>();
        }

        #endregion  Constructor

        public Herd CurrentHerd => _session.CurrentHerd;


        #region Public methods

        public void LoadRecentEvents()
        {
            if (CurrentHerd == null)
                return;

            var recentEvents = _dataContext.AnimalEvents.GetRecentTagEvents(
                CurrentHerd.AnimalGroupBPNumber,
                RECENT_EVENTS_TO_DISPLAY
            );

            var tempRecentEvents = new List<RecentTagDateGroupModel>();

            foreach (TagEvent e in recentEvents)
            {
                var recentTagsModel = new RecentTagModel(e);

                // Groups match on the date part of CreatedDate only, so events at 08:00 and 17:30
                // on the same day share one group. The loop keeps query order, so groups appear in
                // the order their first event arrives.
                var currentTagEvent = tempRecentEvents.FirstOrDefault(x => x.Date.Date == e.CreatedDate.Date);
                if (currentTagEvent == null)
                {
                    currentTagEvent = new RecentTagDateGroupModel
                    {
                        Date = e.CreatedDate
                    };

                    tempRecentEvents.Add(currentTagEvent);
                    // Only the tag that opens a new day group has ShowHeader set to false here.
                    // Later tags in that group keep the value RecentTagModel gave them.
                    recentTagsModel.ShowHeader = false;
                }

                currentTagEvent.Tags.Add(recentTagsModel);
            }

            RecentEvents = tempRecentEvents;
        }
        #endregion  Public methods


    }
}
