/*
 * Shows the event rows behind the recent activity held in the application session.
 * LoadBackgroundRecentActivities copies that activity's date, type, user, submission type and
 * source into properties, fetches its event data through the data context, wraps each row and then
 * forces a filter. Filter decides whether the search text has changed, and QueueFilter narrows the
 * rows by animal identifier on a thread-pool thread, raising ItemsChanged only if that text is
 * still current. RecentActivityEventDataViewModels groups the filtered rows into sections, and the
 * text properties build header wording from the loaded values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecentActivityEventDataViewModel 
    {
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(RecentActivityEventDataViewModel)}";

        private DataContext _dataContext { get; set; }
        private ApplicationSettings _settings { get; set; }

        public bool IsFilterProcessing;

        /// <summary>
        /// Starts empty, so no sections exist until the first background filter finishes. Each
        /// finished filter replaces the whole list.
        /// </summary>
        private List<RecentActivityDataModel> _filteredRecentActivityEvents = new List<RecentActivityDataModel>();
        /// <summary>
        /// The full row set from the last load. The constructor sets it to an empty list, so
        /// HasAnyRecentActivityEvents is false before any load.
        /// </summary>
        private List<RecentActivityDataModel> _readonlyRecentActivityEvents { get; set; }
        /// <summary>
        /// Raised on the worker thread, always with true.
        /// </summary>
        public Action<Boolean> ItemsChanged;
        /// <summary>
        /// The last text that Filter accepted, compared against FilterText so that repeated calls
        /// with the same text are skipped.
        /// </summary>
        private string _currentFilter;

        public string BackButtonTitle
        {
            get { return "Back"; }
        }

        public string Title
        {
            get { return "Event view"; }
        }

        public string NoAnimalsText
        {
            get { return "No animals match this search"; }
        }

        private ApplicationSession _session
        {
           // Resolved from IoC on every access rather than being held.
           get { return IoC.Get<ApplicationSession>(); }
        }

        private EventSummaryReferenceData _referenceData
        {
            get { return _session.HoldingPenReferenceData; }
        }

        public List<GenericSectionModel<RecentActivityDataModel>> RecentActivityEventDataModels
        {
            get
            {
                var models = new List<GenericSectionModel<RecentActivityDataModel>>();
                // For feeder-calf activities, rows are grouped by their second extra data row, so
                // each row needs at least two, or ElementAt throws. The groups are ordered with
                // RecentEventRowComparer.
                if (ActivityType == RecentActivityLandingPageType.NaitOnlyFeederCalf)
                {
                    foreach (var group in _filteredRecentActivityEvents.GroupBy(x => x.ExtraDataRows.ElementAt(1)).ToList().OrderBy(x => x.Key, new HoldingPenEventHelper.RecentEventRowComparer()))
                    {
                        models.Add(new GenericSectionModel<RecentActivityDataModel>
                        {
                            Items = @group.OrderBy(x => x.AnimalIdentifier, new DomainHelper.IdComparer()).ToList(),
                            Header = $"{@group.Key}",
                            HideHeader = true
                        });
                    }
                }
                else
                {
                    // Other activity types get one section per event date, in ascending order. In
                    // both branches the items in a section are sorted with IdComparer, and the
                    // header holds the key text but is hidden.
                    foreach (var group in _filteredRecentActivityEvents.GroupBy(x => x.EventDate).ToList().OrderBy(x => x.Key))
                    {
                        models.Add(new GenericSectionModel<RecentActivityDataModel>
                        {
                            Items = @group.OrderBy(x => x.AnimalIdentifier, new DomainHelper.IdComparer()).ToList(),
                            Header = $"{@group.Key}",
                            HideHeader = true
                        });
                    }
                }

                return models;
            }
        }

        public RecentActivityLandingPageType ActivityType { get; private set; }
        public RecentActivitySource RecentActivitySource { get; private set; }
        public String SubmissionType { get; private set; }
        public String UserName { get; private set; }
        public String ActivityDateTime { get; private set; }
        /// <summary>
        /// Reads the unfiltered list, so it stays true when a search matches no rows.
        /// </summary>
        public Boolean HasAnyRecentActivityEvents => _readonlyRecentActivityEvents.Any();
        public Boolean HasLoadedRecentActivityEvents { get; set; }

        public Boolean IsHoldingPenRefreshing { get; set; }

        public string RecentActivityEmptyMessage
        {
            get { return "No recent activities to view"; }
        }

        public string RetrievingMessage
        {
            get { return "Retrieving recent activity"; }
        }

        public string HerdBpNumber
        {
            get { return _session.CurrentHerd.AnimalGroupBPNumber; }
        }

        public RecentActivityEventDataViewModel(DataContext dataContext, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            _settings   = settings;
            _readonlyRecentActivityEvents = new List<RecentActivityDataModel>();
        }

        public Herd CurrentHerd => _session.CurrentHerd;

        public string FilterText { get; set; }

        /// <summary>
        /// Upper-cases only the first character of the enum description, for example "calving"
        /// becomes "Calving".
        /// </summary>
        public string ActivityTypeText => EnumUtil.Description(ActivityType).Substring(0, 1).ToUpper() + EnumUtil.Description(ActivityType).Substring(1, EnumUtil.Description(ActivityType).Length - 1);

        public string PrimaryText => GetSubmissionTypeText() + " by " + UserName;

        /// <summary>
        /// Approvals and deletions show only the time, or "" when it is null. Other submissions
        /// append the source, for example "&lt;time&gt; from the MINDA app".
        /// </summary>
        public string ActionedTimeText => SubmissionType == EnumUtil.Description(SubmissionTypeEnum.Approval) || SubmissionType == EnumUtil.Description(SubmissionTypeEnum.Deletion) ? ActivityDateTime ?? "" : ActivityDateTime + " from " + GetSourceText(RecentActivitySource);

        private string GetSourceText(RecentActivitySource recentActivitySource)
        {
            // The Protrack case uses the enum's own description. Any value not listed gives "An
            // unknown source".
            return recentActivitySource switch
            {
                RecentActivitySource.Mobile => "the MINDA app",
                RecentActivitySource.Protrack => EnumUtil.Description(RecentActivitySource.Protrack),
                RecentActivitySource.Web => "MINDA Live",
                _ => "An unknown source",
            };
        }

        /// <summary>
        /// Matches the raw SubmissionType string against the enum descriptions. Any other value,
        /// null included, gives "Recorded".
        /// </summary>
        public string GetSubmissionTypeText()
        {
            if (SubmissionType == EnumUtil.Description(SubmissionTypeEnum.Approval))
            {
                return "Approved";
            }
            else if (SubmissionType == EnumUtil.Description(SubmissionTypeEnum.Deletion))
            {
                return "Deleted";
            }

            return "Recorded";
        }

        public void LoadBackgroundRecentActivities(bool forced = false)
        {
            // Does nothing, leaving earlier values in place, when there is no herd or no selected
            // activity.
            if (CurrentHerd == null || _session.CurrentRecentActivity == null)
            {
                return;
            }

            // Called before the rows below are wrapped with _referenceData.
            ReferenceDataHelper.Load(CurrentHerd.AnimalGroupBPNumber);

            // The activity date is converted to local time before it is formatted.
            ActivityDateTime = _session.CurrentRecentActivity.ActivityDate.DateTime.ToLocalTime().GetTheDateTheWayRecentActivitiesNeedsIt();
            ActivityType = _session.CurrentRecentActivity.ActivityType;
            UserName = _session.CurrentRecentActivity.UserName;
            SubmissionType = _session.CurrentRecentActivity.SubmissionType;
            RecentActivitySource = GetRecentActivitySourceType(_session.CurrentRecentActivity.Source);

            // Replaces the whole row set. HasLoadedRecentActivityEvents is set afterwards so that
            // Filter stops returning early, and Filter(true) re-runs the current search text on
            // the new rows even when that text has not changed.
            _readonlyRecentActivityEvents = _dataContext.RecentActivity.GetEventData(_session.CurrentRecentActivity.EventIds).Select(x => new RecentActivityDataModel(x, ActivityType, _referenceData)).ToList();
            HasLoadedRecentActivityEvents = true;
            IsHoldingPenRefreshing = false;
            Filter(true);
        }

        public void Filter(Boolean force = false)
        {
            // Calls made before a load are ignored and do not update _currentFilter.
            if (!HasLoadedRecentActivityEvents)
            {
                return;
            }
            if (!force && _currentFilter == FilterText)
            {
                return;
            }
            // Records a search event only when text follows an empty filter. For example, "" then
            // "A" records once, "AB" records nothing more, and clearing and typing again records
            // again.
            if (String.IsNullOrEmpty(FilterText))
            {
                _filterTextWasEmpty = true;
            }
            else if (_filterTextWasEmpty)
            {
                TroubleshootingSupportService.Instance.RecordEvent(DORVIREN.MINDAMobile.Core.Services.EventCategory.RecentActivity, "Searched animal in data", null, null, null);
                _filterTextWasEmpty = false;
            }
            _currentFilter = FilterText;
            QueueFilter();
        }

        private bool _filterTextWasEmpty;
        private void QueueFilter()
        {
            //We need this current filter so that if we queue more then one filter we will ignore anyone other then the last one
            string filter = _currentFilter;
            // Only a run whose filter is still current clears this flag.
            IsFilterProcessing = true;
            System.Threading.ThreadPool.QueueUserWorkItem((w) =>
                {
                    List<RecentActivityDataModel> filtered;
                    if(String.IsNullOrEmpty(filter))
                    {
                        // An empty filter uses the full list itself rather than a copy.
                        filtered = _readonlyRecentActivityEvents;
                    }
                    else
                    {
                        // Only the filter is upper-cased, so "12a" becomes "12A" and matches
                        // identifiers containing "12A" but not "12a".
                        filtered = _readonlyRecentActivityEvents.Where(x => x.AnimalIdentifier.Contains(filter.ToUpper())).ToList();
                    }
                    // Compares with the live FilterText. A stale run is dropped without touching
                    // the list or the processing flag, and the newer run then sets both.
                    if(filter != FilterText)
                    {
                        return;
                    }
                    _filteredRecentActivityEvents = filtered;
                    IsFilterProcessing = false;
                    ItemsChanged?.Invoke(true);
                });
        }

        private RecentActivitySource GetRecentActivitySourceType(string source)
        {
            // Matching ignores case and looks for a substring. "app" is checked first, so a source
            // containing both words maps to Mobile. Anything else, including an empty string, maps
            // to Web.
            if (source.ToLower().Contains("app"))
            {
                return RecentActivitySource.Mobile;
            }

            if (source.ToLower().Contains("protrack"))
            {
                return RecentActivitySource.Protrack;
            }

            return RecentActivitySource.Web;
        }
    }
}
