/*
 * Backs the holding pen home screen. It loads per-type event summaries for the session's current
 * herd, groups them into dated sections, tracks which rows are checked in action mode, and derives
 * from those checks the counts and the event ids to delete or approve. Two lists are kept:
 * _readonlyHoldingPenEvents receives each load, while _actionableHoldingPenEvents is what the
 * screen shows and what checks apply to. While action mode is on, background loads refresh only
 * the read-only list, so a selection in progress is kept. Turning action mode off clears the
 * checks and adopts the latest load. Changes are reported through the ActionModeChanged and
 * ItemsChanged delegates.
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
    public class HoldingPenHomeViewModel
    {
        #region Private Fields

        private readonly string TAG =
            $"{MobileAppConstants.TAG} {nameof(HoldingPenHomeViewModel)}";

        private DataContext _dataContext;
        private ApplicationSettings _settings;

        private List<HoldingPenHomeEventModel> _actionableHoldingPenEvents;
        private List<HoldingPenHomeEventModel> _readonlyHoldingPenEvents;

        /// <summary>
        /// Backs IsActionModeSwitchOn. While it is true, background loads leave the shown list and
        /// its checks alone unless forced.
        /// </summary>
        private bool _isActionModeSwitchOn = false;

        /// <summary>
        /// Set by IgnoreCheckChange and cleared by ListenToCheckChange. While it is set, changing
        /// action mode still raises ActionModeChanged but not ItemsChanged.
        /// </summary>
        private bool _shouldIgnoreCheckChange = false;

        #endregion Private Fields

        #region Public Constructors

        public HoldingPenHomeViewModel(DataContext dataContext, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            _settings = settings;

            _actionableHoldingPenEvents = new List<HoldingPenHomeEventModel>();
            _readonlyHoldingPenEvents = new List<HoldingPenHomeEventModel>();
        }

        #endregion Public Constructors

        #region Public Properties

        public string BackButtonTitle => "Back";

        public Herd CurrentHerd => _session.CurrentHerd;

        public string HoldingPenDownloadedMessage => _session.CurrentHerd?.HoldingPenLastDownloadedDisplay ?? string.Empty;

        private TimeSpan HoldingPenDownloadDelay => TimeSpan.FromMinutes(3);

        private DateTime HoldingPenRefreshTimeWithBuffer => DateTime.Now.AddMinutes(-1.25);

        private DateTime HoldingPenRefreshTime => DateTime.Now.AddMinutes(-1);

        /// <summary>
        /// ShouldSyncNow is true once the last download is at least one minute old.
        /// IsHoldingPenUptoDate is true while it is at most 1.25 minutes old, so the two overlap: a
        /// download 70 seconds ago makes both true. With no herd or no download time, the lifted
        /// comparisons give false.
        /// </summary>
        public bool ShouldSyncNow => _session.CurrentHerd?.HoldingPenLastDownloaded <= HoldingPenRefreshTime;

        public bool IsHoldingPenUptoDate =>
            _session.CurrentHerd?.HoldingPenLastDownloaded >= HoldingPenRefreshTimeWithBuffer;

        public bool IsHoldingPenEmptyAndUpToDate => !HasAnyHoldingPenEvents && IsHoldingPenUptoDate;

        /// <summary>
        /// True when the last download is more than three minutes old, and false when there is no
        /// herd or no time.
        /// </summary>
        public bool IsHoldingPenSyncDelayed =>
            _session.CurrentHerd?.HoldingPenLastDownloaded < (DateTime.Now - HoldingPenDownloadDelay);

        /// <summary>
        /// The chronologically ordered list of events in the Holding Pen
        /// </summary>
        public List<GenericSectionModel<HoldingPenHomeEventModel>> HoldingPenEventModels
        {
            get
            {
                var viewModels =
                    new List<GenericSectionModel<HoldingPenHomeEventModel>>();

                // Sections are keyed by the local calendar date of each event. GroupBy keeps the
                // order in which keys first appear, so with the newest-first load the sections run
                // from the latest day back.
                var grouped = _actionableHoldingPenEvents.GroupBy(x => x.EventDate.ToLocalTime().Date).ToList();

                foreach (var item in grouped)
                {
                    // Within a day, rows are ordered alphabetically by their landing page type's
                    // description, not by time.
                    viewModels.Add(new GenericSectionModel<HoldingPenHomeEventModel>
                    {
                        Header = item.Key.GetDateTheWayEliLikesIt(),
                        Items = item.OrderBy(x => x.LandingPageType.Description()).ToList(),
                        HideHeader = false
                    });
                }

                return viewModels;
            }
        }

        /// <summary>
        /// False when there is no current herd.
        /// </summary>
        public bool CanActionEvents => _session.CurrentHerd?.EditPermission ?? false;

        public bool HasAnyHoldingPenEvents => _actionableHoldingPenEvents.Any();

        public bool HasLoadedHoldingPenEvents { get; set; }

        public bool IsHoldingPenRefreshing { get; set; }

        public string HoldingPenEmptyMessage => "Well done! Your Holding Pen is empty!";

        public string AwaitingConnectionMessage => "Awaiting connection";

        public string RetrievingMessage => "Retrieving events";

        public virtual bool IsActionModeSwitchOn
        {
            get => _isActionModeSwitchOn;
            // Raises ActionModeChanged first. On switching off, it clears the checks and adopts
            // the latest load. shouldForce is true only when the two fields hold different list
            // instances, that is when a load arrived during action mode. The value reaches
            // listeners through ItemsChanged unless notification is suppressed. Setting false when
            // the value is already false still resets the checks.
            set
            {
                _isActionModeSwitchOn = value;

                ActionModeChanged?.Invoke();

                var shouldForce = false;

                if (!value)
                {
                    ResetChecks();

                    shouldForce = _actionableHoldingPenEvents != _readonlyHoldingPenEvents;

                    _actionableHoldingPenEvents = _readonlyHoldingPenEvents;
                }

                if (!_shouldIgnoreCheckChange)
                {
                    ItemsChanged?.Invoke(shouldForce);
                }
            }
        }

        public bool HasCheckedRows => _actionableHoldingPenEvents.Where(x => x.IsChecked).Any();
        /// <summary>
        /// Sums AnimalCount over checked rows, so a checked row covering 3 animals adds 3.
        /// </summary>
        public int SelectedDeletableCount => _actionableHoldingPenEvents.Where(x => x.IsChecked).Sum(x => x.AnimalCount);
        public int SelectedApprovableCount => EventsToApprove.Count();
        public int SelectedWarningCount => _actionableHoldingPenEvents.Where(x => x.IsChecked).Sum(x => x.WarningCount);

        public string HerdBpNumber => _session.CurrentHerd.AnimalGroupBPNumber;

        /// <summary>
        /// Yields every key in EventApprovable of each checked row, whatever its flag, while
        /// EventsToApprove keeps only keys whose flag is true. For a checked row holding {a: true,
        /// b: false}, delete yields a and b and approve yields a. Both are lazy queries, evaluated
        /// again on each enumeration.
        /// </summary>
        public IEnumerable<Guid> EventsToDelete
        {
            get
            {
                return _actionableHoldingPenEvents
                    .Where(x => x.IsChecked).SelectMany(x =>
                    {
                        return x.EventApprovable.Select(y => y.Key);
                    });
            }
        }

        public IEnumerable<Guid> EventsToApprove
        {
            get
            {
                return _actionableHoldingPenEvents.Where(x => x.IsChecked)
                    .SelectMany(x =>
                    {
                        return x.EventApprovable.Where(y => y.Value).Select(y => y.Key);
                    });
            }
        }

        #endregion Public Properties

        #region Public Events

        public Action ActionModeChanged;
        public Action<bool> ItemsChanged;

        #endregion Public Events

        #region Private Properties

        /// <summary>
        /// Resolved from the container on every access, so a change of herd in the session is seen
        /// at once.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// Does nothing without a current herd. The summary is read inside a transaction, newest
        /// first, and each row is wrapped in a new model whose IsChecked starts false.
        /// </summary>
        public void LoadBackgroundHoldingPenEvents(bool forced = false)
        {
            if (_session.CurrentHerd == null)
            {
                return;
            }

            _dataContext.RunInTransaction(() =>
            {
                _readonlyHoldingPenEvents = _dataContext.HoldingPen
                    .GetHoldingPenSummary(_session.CurrentHerd.AnimalGroupBPNumber)
                    .OrderByDescending(x => x.EventDate)
                    .Select(x => new HoldingPenHomeEventModel(x))
                    .ToList();
            });

            // In action mode the fresh list waits in _readonlyHoldingPenEvents until the switch
            // goes off. A forced load publishes it anyway, which drops any current checks because
            // the rows are new instances. Only the publishing path clears IsHoldingPenRefreshing
            // and raises ItemsChanged with force true.
            if (!IsActionModeSwitchOn || forced)
            {
                _actionableHoldingPenEvents = _readonlyHoldingPenEvents;

                HasLoadedHoldingPenEvents = true;
                IsHoldingPenRefreshing = false;

                ItemsChanged?.Invoke(true);
            }
        }

        public void ViewEvent(HoldingPenHomeEventModel model)
        {
            // Stores the chosen row on the session as the current holding pen filter.
            _session.CurrentHoldingPenFilter = model;
        }

        public void ResetChecks()
        {
            // Only the shown list is touched. When both fields point to the same list, this also
            // clears the checks in the read-only one.
            foreach (var item in _actionableHoldingPenEvents.Where(x => x.IsChecked))
            {
                item.IsChecked = false;
            }
        }

        public void LogEvent(string action, int value)
        {
            // The recorded name is "Landing Page " plus the action, so the action Delete gives
            // "Landing Page Delete".
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, $"Landing Page {action}", null,
                value);
        }

        #endregion Public Methods

        #region Refresh Methods

        /// <summary>
        /// Only sets flags and drops the session's detail batch. The list is replaced by a later
        /// LoadBackgroundHoldingPenEvents call, which clears IsHoldingPenRefreshing once it
        /// publishes.
        /// </summary>
        public void ForceRefreshHoldingPen()
        {
            HasLoadedHoldingPenEvents = false;
            IsHoldingPenRefreshing = true;

            _session.CurrentHoldingPenDetailBatch = null;
        }

        /// <summary>
        /// Pair with ListenToCheckChange around changes to IsActionModeSwitchOn that should not
        /// raise ItemsChanged.
        /// </summary>
        public void IgnoreCheckChange()
        {
            _shouldIgnoreCheckChange = true;
        }

        public void ListenToCheckChange()
        {
            _shouldIgnoreCheckChange = false;
        }

        public void ClearBatchSession()
        {
            _session.CurrentHoldingPenDetailBatch = null;
        }

        /// <summary>
        /// Reloads with force when the first event of the session batch was edited or updated on
        /// the detail page. The batch stays on the session, and ClearBatchSession is what removes
        /// it.
        /// </summary>
        public void CheckAnyProcessingEvents()
        {
            if (_session.CurrentHoldingPenDetailBatch is not null)
            {

                //If this is true then the final result page has been successful.
                if (_session.CurrentHoldingPenDetailBatch.FirstEvent.WasEditedOnDetailPage ||
                    _session.CurrentHoldingPenDetailBatch.FirstEvent.WasUpdatedOnDetailPage)
                {
                    LoadBackgroundHoldingPenEvents(true);
                }
            }
        }

        #endregion Refresh Methods
    }
}
