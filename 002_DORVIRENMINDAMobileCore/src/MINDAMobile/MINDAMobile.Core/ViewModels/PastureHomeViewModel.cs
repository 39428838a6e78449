/*
 * Drives the pasture home screen. It loads the current farm's most recent farm walk into a summary
 * and a per-paddock list. It decides whether to offer continuing yesterday's walk and supplies the
 * dialogs and banner text. Farm, sort order and selected farm live in the shared
 * ApplicationSession and ApplicationSettings, so changes here persist beyond this object. When the
 * session reports that paddocks have loaded, FarmChanged is raised so the view can reload. The
 * prompt flow works in order. CanContinueYesterdaysFarmWalk decides whether to ask, then either
 * ContinueYesterdaysFarmWalk or StartNewFarmWalk records the choice on the farm, and that stops
 * the prompt from returning the same day.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationSettings = DORVIREN.MINDAMobile.Core.Services.ApplicationSettings;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class PastureHomeViewModel
    {
        private ApplicationSettings _settings;
        private DataContext _dataContext;
        private DateTime _farmWalkDate;
        private bool _summaryVisible;

        /// <summary>
        /// Resolved from the container on every access rather than cached, so it always reflects
        /// the current registration.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        public event EventHandler FarmChanged;

        public PastureHomeViewModel(ApplicationSettings settings, DataContext dataContext)
        {
            _settings = settings;
            _dataContext = dataContext;

            _farmWalkDate = DateTime.Now.Date;
            FarmWalk = new List<FarmWalkPaddockViewModel>();
            // Starts with an empty summary and no farm, so the view has something to bind before
            // LoadFarmWalk runs.
            Summary = new FarmWalkSummaryViewModel(new List<FarmWalkPaddock>(), null, DateTime.Now, settings);

            // Subscribes for the lifetime of the session, so every paddock load raises FarmChanged
            // with an empty StartEventArgs.
            _session.PaddocksLoaded += () =>
            {
                OnFarmChanged(new StartEventArgs());
            };
        }

        private void OnFarmChanged(StartEventArgs e)
        {
            FarmChanged?.Invoke(this, e);
        }

        public Farm CurrentFarm => _session.CurrentFarm;

        public MindaSection CurrentSection => _settings.CurrentSection;

        /// <summary>
        /// Left at DateTime.MinValue until LoadFarmWalk sets it from the most recent farm walk.
        /// </summary>
        public DateTime SummaryPaddockDate { get; private set; }
        public FarmWalkSummaryViewModel Summary { get; private set; }

        /// <summary>
        /// These six flags let the view mark which summary column is sorted and in which direction.
        /// At most one is true at a time.
        /// </summary>
        public bool SummarySortedByAreaAsc => (_settings.SummarySortOrder == ApplicationSettings.SortOrder.Area && _settings.SummarySortDirection == ApplicationSettings.SortDirection.Ascending);
        public bool SummarySortedByAreaDesc => (_settings.SummarySortOrder == ApplicationSettings.SortOrder.Area && _settings.SummarySortDirection == ApplicationSettings.SortDirection.Descending);
        public bool SummarySortedByLastestCoverAsc => (_settings.SummarySortOrder == ApplicationSettings.SortOrder.LatestCover && _settings.SummarySortDirection == ApplicationSettings.SortDirection.Ascending);
        public bool SummarySortedByLastestCoverDesc => (_settings.SummarySortOrder == ApplicationSettings.SortOrder.LatestCover && _settings.SummarySortDirection == ApplicationSettings.SortDirection.Descending);
        public bool SummarySortedByAvailableDryMatterAsc => (_settings.SummarySortOrder == ApplicationSettings.SortOrder.AvailableDryMatter && _settings.SummarySortDirection == ApplicationSettings.SortDirection.Ascending);
        public bool SummarySortedByAvailableDryMatterDesc => (_settings.SummarySortOrder == ApplicationSettings.SortOrder.AvailableDryMatter && _settings.SummarySortDirection == ApplicationSettings.SortDirection.Descending);

        public string NavigationTitle
        {
            get
            {
                if (_session.CurrentFarm == null)
                    return "No farm selected";

                return _session.CurrentFarm.Name;
            }
        }

        public bool SummaryVisible
        {
            get { return _summaryVisible; }
            set
            {
                // The event is logged only when the summary goes from hidden to visible. Setting
                // the same value again, or hiding it, records nothing.
                if (_summaryVisible != value)
                {
                    _summaryVisible = value;
                    if (_summaryVisible)
                        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Pasture, "View summary tab", null, null, null);
                }
            }
        }
        public string GetBannerText()
        {
            if (!_settings.SelectedFarmID.HasValue)
                return string.Empty;

            string output;
            int count = _dataContext.PastureCovers.GetUnsentPastureCoversCount(_settings.SelectedFarmID.Value);

            // Only counts above one get a plural "s": 2 gives "2 unsent pasture covers" and 1
            // gives "1 unsent pasture cover".
            output = count.ToString() + " unsent pasture cover" + (count > 1 ? "s" : string.Empty);
            return output;
        }

        public void LogPaddockClick()
        {
            // A walk counts as resumed when any paddock in the loaded FarmWalk already has a cover
            // value.
            if (FarmWalk.Any(x => x.HasCoverValue))
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Pasture, "Resume farm walk", null, null, null);
            else
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Pasture, "Start farm walk", null, null, null);            
        }

        public List<FarmWalkPaddockViewModel> FarmWalk { get; set; }

        public string SummaryTabDateMessage
        {
            get
            {
                // MinValue is treated as today, so a summary with no dated farm walk reads "Today"
                // rather than a difference from year one.
                if (SummaryPaddockDate.Date == DateTime.Now.Date || SummaryPaddockDate.Date == DateTime.MinValue)
                    return "Today";

                if (SummaryPaddockDate.Date == DateTime.Now.AddDays(-1).Date)
                    return "Yesterday";

                return DateTimeExtensions.GetDifferenceString(SummaryPaddockDate, DateTime.Now);
            }
        }

        public bool SummaryIsForToday
        {
            get
            {
                // Uses the same rule as SummaryTabDateMessage for "Today", so the two stay
                // consistent.
                return (SummaryPaddockDate.Date == DateTime.Now.Date || SummaryPaddockDate.Date == DateTime.MinValue);
            }
        }

        public void LoadFarmWalk(DateTime farmWalkDate)
        {
            _farmWalkDate = farmWalkDate;

            if (_session.CurrentFarm == null)
            {
                FarmWalk = new List<FarmWalkPaddockViewModel>();
                Summary = new FarmWalkSummaryViewModel(new List<FarmWalkPaddock>(), _session.CurrentFarm, _farmWalkDate, _settings);
                return;
            }
                
            // Item1 is the date of the most recent farm walk and Item2 is its paddocks. The
            // summary and the FarmWalk list are both built from the same paddock list.
            var paddocks = _dataContext.Paddocks.GetMostRecentFarmWalk(_session.CurrentFarm.ID);
            SummaryPaddockDate = paddocks.Item1;
            Summary = new FarmWalkSummaryViewModel(paddocks.Item2, _session.CurrentFarm, _farmWalkDate, _settings);

            FarmWalk = new List<FarmWalkPaddockViewModel>();
            foreach (var paddock in paddocks.Item2)
                FarmWalk.Add(new FarmWalkPaddockViewModel(paddock));

            // Reloads the farm from storage using the selected farm ID from settings, replacing
            // the session's farm object after the lists are built.
            _session.CurrentFarm = _dataContext.Farms.Get(_settings.SelectedFarmID.Value);
        }

        /// <summary>
        /// Choosing a new column always starts descending, and choosing the same column again flips
        /// the direction. For example, from Area descending, Area gives ascending, and then
        /// LatestCover gives LatestCover descending. The result is written to settings, so it
        /// persists.
        /// </summary>
        public void SortSummaryBy(ApplicationSettings.SortOrder sort)
        {
            if (_settings.SummarySortOrder != sort)
            {
                _settings.SummarySortOrder = sort;
                _settings.SummarySortDirection = ApplicationSettings.SortDirection.Descending;
            }
            else
            {
                if (_settings.SummarySortDirection == ApplicationSettings.SortDirection.Ascending)
                    _settings.SummarySortDirection = ApplicationSettings.SortDirection.Descending;
                else
                    _settings.SummarySortDirection = ApplicationSettings.SortDirection.Ascending;
            }
        }

        /// <summary>
        /// Returns true only when every guard passes. A farm must be selected and not already
        /// prompted today, and it must not have continued a walk yesterday or later. Yesterday must
        /// hold at least one cover with a value, and today must have none. Finally, if yesterday's
        /// walk has paddocks, at least one paddock in rotation must still lack a cover. For
        /// example, if every in-rotation paddock was covered yesterday, there is nothing left to
        /// continue and the method returns false.
        /// </summary>
        public bool CanContinueYesterdaysFarmWalk()
        {
            if (_session.CurrentFarm == null)
                return false;

            var today = DateTime.Now.Date;
            var yesterday = DateTime.Now.Date.AddDays(-1);

            // Only the date part is compared, so one prompt per calendar day.
            if (_session.CurrentFarm.LastPromptedToContinueFarmWalk.Date == today)
                return false; //Wait until tomorrow to prompt again.

            if (_session.CurrentFarm.LastContinuedFarmWalkDate >= yesterday)
                return false;

            var todaysValues = _dataContext.PastureCovers.GetPastureCovers(_session.CurrentFarm.ID, today);
            var yesterdaysValues = _dataContext.PastureCovers.GetPastureCovers(_session.CurrentFarm.ID, yesterday);

            if (!yesterdaysValues.Any()) //No values were recorded yesterday - no need to prompt the user.
                return false;

            if (!yesterdaysValues.Any(x => x.Cover.HasValue)) //There were no valid cover values recorded yesterday!
                return false;

            if (todaysValues.Any())
                return false;

            var farmWalk = _dataContext.Paddocks.GetFarmWalk(_session.CurrentFarm.ID, yesterday);
            // An empty farm walk skips the check below and falls through to true.
            if (farmWalk.Count > 0)
            {
                if (farmWalk.Count(x => x.InRotation && (x.LatestPastureCover == null || x.LatestPastureCover.Cover == null)) == 0)
                    return false;
            }

            return true;
        }

        public void ContinueYesterdaysFarmWalk()
        {
            if (_session.CurrentFarm == null)
                return;          

            var yesterdaysCovers = _dataContext.PastureCovers.GetPastureCovers(_session.CurrentFarm.ID, DateTime.Now.Date.AddDays(-1));
            // Yesterday's covers are re-dated to today, so the next call to
            // CanContinueYesterdaysFarmWalk finds today's values and declines.
            _dataContext.PastureCovers.MovePastureCovers(yesterdaysCovers, DateTime.Now.Date);

            // Both dates are set to today, and either one alone is enough to stop another prompt
            // today.
            _session.CurrentFarm.LastContinuedFarmWalkDate = _session.CurrentFarm.LastPromptedToContinueFarmWalk = DateTime.Now.Date;

            // The farm is saved so the prompt dates survive a restart.
            _dataContext.Farms.UpdateFarm(_session.CurrentFarm);

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Pasture, "Multiday farm walk", null, null, null);
        }

        public void StartNewFarmWalk()
        {
            if (_session.CurrentFarm == null)
                return;

            //Put this farm off being prompted until tomorrow
            _session.CurrentFarm.LastPromptedToContinueFarmWalk = DateTime.Now.Date;
            _dataContext.Farms.UpdateFarm(_session.CurrentFarm);
        }

        public string FarmWalkHeading
        {
            get
            {
                return "Today's pasture cover";
            }
        }

        public DialogContent SignOutDialog
        {
            get
            {
                // Each dialog property builds a new DialogContent on every read, so callers may
                // change the returned object freely.
                return new DialogContent()
                {
                    Title = "Sign out",
                    Message = "Are you sure you wish to sign out?",
                    PositiveButtonText = "Sign out",
                    NegativeButtonText = "No"
                };
            }
        }

        public DialogContent NoPaddocksDialog
        {
            get
            {
                return new DialogContent()
                {
                    Title = "Farm unavailable",
                    Message = "This farm has no paddocks. Please check you have set up paddocks in MINDA Land & Feed.",
                    PositiveButtonText = "OK"
                };
            }
        }

        public DialogContent NoInternetConnectionDialog
        {
            get
            {
                return new DialogContent()
                {
                    Title = "Error",
                    Message = "MINDA pasture can't connect to the internet to download this farm.",
                    PositiveButtonText = "Retry",
                    NegativeButtonText = "Cancel"
                };
            }
        }

        public DialogContent FarmUnavailableDialog
        {
            get
            {
                return new DialogContent()
                {
                    Title = "Farm unavailable",
                    Message = "This farm is not currently available.",
                    PositiveButtonText = "OK"
                };
            }
        }

        public DialogContent ContinueYesterdaysFarmWalkDialog
        {
            get
            {
                return new DialogContent()
                {
                    Title = "Continue yesterday's farm walk?",
                    Message = "Yesterday’s recorded pasture covers will be added to today’s values when creating the feed wedge in MINDA Land & Feed.",
                    PositiveButtonText = "Continue farm walk",
                    NegativeButtonText = "Start new farm walk"
                };
            }
        }

        public DialogContent MINDAWebErrorLoadingFarmsDialog
        {
            get
            {
                return new DialogContent()
                {
                    Title = "Error",
                    Message = "MINDA has encountered an error and is currently unable to load your farms.",
                    PositiveButtonText = "Retry",
                    NegativeButtonText = "Cancel"
                };
            }
        }

        /// <summary>
        /// Queues the action on the thread-pool, so it runs on a background thread after this
        /// method returns. It is virtual so a subclass can choose another way to schedule work.
        /// </summary>
        protected virtual void RunOnBackgroundThread(Action action)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(context =>
            {
                action();
            });
        }
    }

    /// <summary>
    /// Carries no data and only marks the FarmChanged notification.
    /// </summary>
    public class StartEventArgs : EventArgs
    {
        public StartEventArgs()
        {
        }
    }
}
