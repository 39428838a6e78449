/*
 * Builds the recent-activity landing page for the session's current herd: it loads summaries,
 * groups them into dated sections, supplies display wording and reports how fresh the holding-pen
 * download is. LoadBackgroundRecentActivities reads the herd's summaries inside a data-context
 * transaction, sorts them newest first and wraps each one in RecentActivityHomeModel. It then sets
 * the loaded flag, clears the refreshing flag and raises ItemsChanged. RecentActivityEventModels
 * rebuilds its sections from that cached list on every read. The herd is resolved from
 * ApplicationSession through IoC on each access, so herd-dependent properties follow any change of
 * herd in the session.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecentActivityHomeModel : RecentActivitySummary
    {
        public RecentActivityHomeModel()
        {
        }

        public RecentActivityHomeModel(RecentActivitySummary original)
        : base(original)
        {
        }

        /// <summary>
        /// Picks the article first, then the count form. For example, a single AddDose reads "an "
        /// plus its description, and three PregnancyDiagnosis events read "3 pregnancy diagnoses".
        /// Any other count, including zero, reads as the count plus the description with "s"
        /// appended.
        /// </summary>
        public string GetActivityCountText()
        {
            var sa = "a";
            // Only these five types take "an" in the singular phrase; every other type keeps "a".
            if (ActivityType == RecentActivityLandingPageType.AddDose || ActivityType == RecentActivityLandingPageType.AssignEid || ActivityType == RecentActivityLandingPageType.NaturalMating || ActivityType == RecentActivityLandingPageType.EndRunWithBull || ActivityType == RecentActivityLandingPageType.Unknown)
            {
                sa += "n";
            }

            if (EventIds.Count == 1)
            {
                return $"{sa} {EnumUtil.Description(ActivityType)}";
            }
            else
            {
                if (ActivityType == RecentActivityLandingPageType.PregnancyDiagnosis)
                {
                    return $"{EventIds.Count} pregnancy diagnoses";
                }
                return $"{EventIds.Count} {EnumUtil.Description(ActivityType)}s";
            }
        }

        /// <summary>
        /// The comparison is exact and case-sensitive, so any other value, including null, falls
        /// through to "recorded".
        /// </summary>
        public string GetSubmissionTypeText()
        {
            if (SubmissionType == "Approval")
            {
                return "approved";
            }
            else if (SubmissionType == "Deletion")
            {
                return "deleted";
            }

            return "recorded";
        }
    }

    public class RecentActivityHomeViewModel
    {
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(RecentActivityHomeViewModel)}";

        private DataContext _dataContext { get; set; }
        private ApplicationSettings _settings { get; set; }

        /// <summary>
        /// The constructor starts this as an empty list, so HasAnyRecentActivityEvents and the
        /// section builder work before the first load. Each load replaces the whole list.
        /// </summary>
        private List<RecentActivityHomeModel> _readonlyRecentActivityEvents { get; set; }
        /// <summary>
        /// Raised with true after each completed load. The invocation is null-conditional, so
        /// leaving it unset is harmless.
        /// </summary>
        public Action<Boolean> ItemsChanged;

        /// <summary>
        /// IsRecentActivitySyncDelayed treats a download older than this as delayed.
        /// </summary>
        private TimeSpan HoldingPenDownloadDelay => TimeSpan.FromMinutes(3);

        /// <summary>
        /// Gives IsRecentActivityUptoDate a 75-second window, a little wider than the one-minute
        /// ShouldSyncNow threshold.
        /// </summary>
        private DateTime HoldingPenRefreshTimeWithBuffer => DateTime.Now.AddMinutes(-1.25);

        private DateTime HoldingPenRefreshTime => DateTime.Now.AddMinutes(-1);

        public string BackButtonTitle
        {
            get { return "Back"; }
        }

        private ApplicationSession _session
        {
           get { return IoC.Get<ApplicationSession>(); }
        }

        public List<GenericSectionModel<RecentActivityHomeModel>> RecentActivityEventModels
        {
            get
            {
                var models = new List<GenericSectionModel<RecentActivityHomeModel>>();
                // GroupBy keeps keys in order of first appearance, so sections follow the
                // newest-first order set by the load.
                foreach (var group in _readonlyRecentActivityEvents.GroupBy(x => x.ActivityDate.ToLocalTime().DateTime).ToList())
                {
                    // Items are ordered by FirstOccurenceTime descending, then by type, then by
                    // user. The header is "date;total", where the total sums event ids across the
                    // group; summaries with 1 and 3 ids give a total of 4.
                    models.Add(new GenericSectionModel<RecentActivityHomeModel>
                    {
                        Items = group.OrderByDescending(x => x.FirstOccurenceTime).ThenBy(x => x.ActivityType).ThenBy(x => x.UserName).ToList(),
                        Header = $"{group.Key.GetTheDateTheWayRecentActivitiesNeedsIt()};{group.Sum(x => x.EventIds.Count)}",
                        HideHeader = false
                    });
                }
                return models;
            }
        }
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

        public RecentActivityHomeViewModel(DataContext dataContext, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            _settings   = settings;
            _readonlyRecentActivityEvents = new List<RecentActivityHomeModel>();
        }

        public Herd CurrentHerd => _session.CurrentHerd;

        public string RecentActivtyDownloadedMessage => CurrentHerd?.RecentActivityLastDownloadedDisplay ?? string.Empty;

        /// <summary>
        /// Worked example: if the last download was 90 seconds ago, this is true,
        /// IsRecentActivityUptoDate is false (older than 75 seconds) and
        /// IsRecentActivitySyncDelayed is false (not over 3 minutes). With no herd, the fallback of
        /// now is never at or before a minute ago, so this is false.
        /// </summary>
        public bool ShouldSyncNow => (CurrentHerd?.HoldingPenLastDownloaded ?? DateTime.Now) <= HoldingPenRefreshTime;
        /// <summary>
        /// With no herd, the fallback is DateTime.MinValue, so this is false.
        /// </summary>
        public bool IsRecentActivityUptoDate => (CurrentHerd?.HoldingPenLastDownloaded ?? default) >= HoldingPenRefreshTimeWithBuffer;
        public bool IsRecentActivityEmptyAndUpToDate => !HasAnyRecentActivityEvents && IsRecentActivityUptoDate;
        /// <summary>
        /// With no herd, the fallback of now is never earlier than three minutes ago, so this is
        /// false.
        /// </summary>
        public bool IsRecentActivitySyncDelayed => (CurrentHerd?.HoldingPenLastDownloaded ?? DateTime.Now) < (DateTime.Now - HoldingPenDownloadDelay);

        public string AwaitingConnectionMessage => "Awaiting connection";

        public void LoadBackgroundRecentActivities(bool forced = false)
        {
            // Returning early leaves the cached list, the flags and ItemsChanged untouched.
            if (CurrentHerd == null)
            {
                return;
            }

            // The query and the projection run together inside one transaction on the data
            // context.
            _dataContext.RunInTransaction(() =>
            {
                _readonlyRecentActivityEvents
                = _dataContext
                .RecentActivity.GetRecentActivitySummary(CurrentHerd.AnimalGroupBPNumber)
                .OrderByDescending(x => x.ActivityDate)
                .Select(x => new RecentActivityHomeModel(x))
                .ToList();
            });
            // The flags are set before ItemsChanged fires, so a handler already sees the loaded,
            // non-refreshing state.
            HasLoadedRecentActivityEvents = true;
            IsHoldingPenRefreshing = false;
            ItemsChanged?.Invoke(true);
        }

        public void ViewEvent(RecentActivityHomeModel model)
        {
            // Stores the chosen summary on the shared session, where other code reading
            // CurrentRecentActivity picks it up.
            _session.CurrentRecentActivity = model;
        }

        public void LogEvent(string action, int value)
        {
            // Records the event under the HoldingPen category, with "Landing Page " put before the
            // action text.
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "Landing Page " + action, value: value);
        }

        public bool CanViewEvent(RecentActivityHomeModel model)
        {
            if (model.ActivityType == RecentActivityLandingPageType.Unknown)
                return false;
            // Only the types listed here can be opened; any value not listed returns false.
            switch (model.ActivityType)
            {
                case RecentActivityLandingPageType.DIYMating:
                case RecentActivityLandingPageType.NaturalMating:
                case RecentActivityLandingPageType.Heat:
                case RecentActivityLandingPageType.HealthRecord:
                case RecentActivityLandingPageType.Calving:
                case RecentActivityLandingPageType.CompleteHealthPlan:
                case RecentActivityLandingPageType.AddDose:
                case RecentActivityLandingPageType.GiveDose:
                case RecentActivityLandingPageType.PregnancyDiagnosis:
                case RecentActivityLandingPageType.Removal:
                case RecentActivityLandingPageType.Tag:
                case RecentActivityLandingPageType.BodyConditionScore:
                case RecentActivityLandingPageType.Liveweight:
                case RecentActivityLandingPageType.NaitMovement:
                case RecentActivityLandingPageType.AssignEid:
                case RecentActivityLandingPageType.DryOff:
                case RecentActivityLandingPageType.Name:
                case RecentActivityLandingPageType.Purchase:
                case RecentActivityLandingPageType.NaitOnlyRegister:
                case RecentActivityLandingPageType.NaitOnlyRemoval:
                case RecentActivityLandingPageType.NaitOnlyFeederCalf:
                case RecentActivityLandingPageType.StartRunWithBull:
                case RecentActivityLandingPageType.EndRunWithBull:
                    return true;
                default:
                    return false;
            }
        }
    }
}
