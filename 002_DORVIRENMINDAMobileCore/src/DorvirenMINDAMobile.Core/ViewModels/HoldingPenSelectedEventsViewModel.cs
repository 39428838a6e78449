/*
 * Holds the holding pen events that match the session's current filter for the current herd, and
 * feeds the date-grouped list page. LoadBackgroundHoldingPenEvents reads the events once from the
 * data context. After that, the other methods edit the in-memory list directly: they refresh
 * events that are still processing, remove deleted, approved or resolved ones, and swap in edits
 * brought back from the detail page. ViewEvent puts a batch into the session, and
 * CheckForEventResult reads it back when the page returns. Changes are reported through the
 * ItemsChanged, ActionModeChanged, ReselectRows and ShowEmptyEventToast callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The ViewModel supplies the data for the holding pen selected events view
    /// The page contents are grouped by event date
    /// </summary>        
    public class HoldingPenSelectedEventsViewModel
    {
        #region private attributes
        private DataContext _dataContext;

        /// <summary>
        /// Working list behind every count and section below; it starts empty, is replaced on the
        /// first load, and is then edited in place.
        /// </summary>
        private List<HoldingPenEventModel> _holdingPenSelectedEvents;
        private bool _isActionModeSwitchOn;

        public Action ItemsChanged;
        public Action ActionModeChanged;
        public Action ReselectRows;

        /// <summary>
        /// Resolved from IoC on every access, so the herd and filter used are whatever the session
        /// holds at that moment.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        private TimeSpan HoldingPenDownloadDelay => TimeSpan.FromMinutes(3);

        #endregion
        #region public properties

        public bool CanActionEvents => _session.CurrentHerd.EditPermission;
        public int SelectedDeletableCount => EventsToDelete.Count();
        public int SelectedApprovableCount => EventsToApprove.Count();

        public string Title => Utilities.HoldingPenEventHelper.GetEventListTitle(_filter.LandingPageType);

        private HoldingPenEventTypeSummary _filter => _session.CurrentHoldingPenFilter;

        public bool IsHoldingPenSyncDelayed
        {
            get
            {
                // With no current herd, the ?. makes the left side null and the lifted comparison
                // gives false. Example: last download at 10:00, now 10:04, so 10:00 < 10:01 and
                // the result is true.
                return _session.CurrentHerd?.HoldingPenLastDownloaded < DateTime.Now - HoldingPenDownloadDelay;
            }
        }

        /// <summary>
        /// the grouping of the data based on the filter
        /// used by the XAML --> only needed when you load from database
        /// </summary>
        public List<GenericSectionModel<HoldingPenEventModel>> HoldingPenEventModels
        {
            get
            {
                var section = new List<GenericSectionModel<HoldingPenEventModel>>();
                // for whatever reason, this does not work if you use LINQ to go straight to a List<>
                var holdingPenEvents = _holdingPenSelectedEvents.OrderByDescending(d => d.Date.ToLocalTime().Date).GroupBy(x => x.Date.ToLocalTime().Date).ToList();
                foreach (var eventData in holdingPenEvents)
                {
                    section.Add(new GenericSectionModel<HoldingPenEventModel>
                    {
                        Header = eventData.Key.GetDateTheWayEliLikesIt(false),
                        Items = eventData.OrderBy(x => x.AnimalSummaryType).ThenBy(x => x.AnimalSummary, new DomainHelper.IdComparer()).ToList(),
                        HideHeader = false
                    });
                }

                return section;
            }
        }

        public bool HasAnyHoldingPenEvents => _holdingPenSelectedEvents.Any();

        public bool HasLoadedHoldingPenEvents { get; set; }


        public bool HasCheckedRows => _holdingPenSelectedEvents.Where(x => x.IsChecked).Any();

        /// <summary>
        /// All returns true on an empty list, so this is true when there are no events.
        /// </summary>
        public bool AllAnimalsSelected => _holdingPenSelectedEvents.All(x => x.IsChecked);

        public string HerdBpNumber => _session.CurrentHerd.AnimalGroupBPNumber;
        /// <summary>
        /// Lazy query that reads IsChecked again on every enumeration, so its result follows later
        /// check changes.
        /// </summary>
        public IEnumerable<Guid> EventsToDelete => _holdingPenSelectedEvents.Where(x => x.IsChecked).Select(x => x.Id);
        /// <summary>
        /// Only checked events with no errors that are not processing. Example: three checked, one
        /// with an error, one processing, gives one id.
        /// </summary>
        public IEnumerable<Guid> EventsToApprove => _holdingPenSelectedEvents.Where(x => x.IsChecked && x.Errors.Count == 0 && !x.IsProcessing).Select(x => x.Id);
        /// <summary>
        /// Sums the warnings themselves, while SelectedEventWithWarning below counts events and
        /// leaves out those that also have errors.
        /// </summary>
        public int SelectedWarningCount => _holdingPenSelectedEvents.Where(x => x.IsChecked).Sum(x => x.Warnings.Count);
        public int SelectedEventWithWarning => _holdingPenSelectedEvents.Where(x => x.IsChecked && x.Warnings.Count > 0 && x.Errors.Count == 0).Count();

        public virtual bool IsActionModeSwitchOn
        {
            get => _isActionModeSwitchOn;
            // ActionModeChanged is raised before the checks are cleared. Turning the mode off
            // unchecks every event, and ItemsChanged then redraws the rows.
            set
            {
                _isActionModeSwitchOn = value;
                ActionModeChanged?.Invoke();

                if (!value)
                {
                    SetAllAnimalsSelected(false);
                }

                ItemsChanged?.Invoke();
            }
        }

        public Action ShowEmptyEventToast { get; set; }

        public string EmptyToastText => "Event(s) have processed - refreshing holding pen";

        #endregion
        private readonly string TAG = string.Format("{0} {1}", MobileAppConstants.TAG, "HoldingPenHomeViewModel");
        #region constructor
        public HoldingPenSelectedEventsViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
            _holdingPenSelectedEvents = new List<HoldingPenEventModel>();
        }
        #endregion
        #region helper methods

        public Domain.Model.Herd? CurrentHerd => _session.CurrentHerd;

        public string? HoldingPenDownloadedMessage => CurrentHerd?.HoldingPenLastDownloadedDisplay ?? string.Empty;
        public bool HasProcessingEvent
        {
            get { return _holdingPenSelectedEvents.Any(x => x.IsProcessing); }
        }

        /// <summary>
        /// loads the data for the page, only called the first time, after that you need to update the list yourself
        /// </summary>
        public void LoadBackgroundHoldingPenEvents()
        {
            if (CurrentHerd == null)
            {
                return;
            }

            if (HasLoadedHoldingPenEvents)
            {
                return;
            }

            // Reads the events for the herd's BP number, the filter's event date and its landing
            // page type, and wraps each record in a model.
            _holdingPenSelectedEvents = _dataContext.HoldingPen.GetAllByDateAndType(CurrentHerd.AnimalGroupBPNumber, _filter.EventDate, _filter.LandingPageType).Select(x => new HoldingPenEventModel(x)).ToList();

            // Only events with an animal key belonging to the current herd are looked up. Any
            // other event gets a null AnimalWithIds from FirstOrDefault.
            var animalIds = _holdingPenSelectedEvents.Where(x => x.AnimalKey != null && x.AnimalGroupBpNumber == _session.CurrentHerd.AnimalGroupBPNumber).Select(x => x.AnimalKey.Value);
            var animals = _dataContext.Animals.GetWithIds(animalIds);

            // Reference data for the herd is loaded before each event's summary is built from the
            // session's holding pen reference data.
            ReferenceDataHelper.Load(CurrentHerd.AnimalGroupBPNumber);

            foreach (var ev in _holdingPenSelectedEvents)
            {
                ev.AnimalWithIds = animals.FirstOrDefault(x => x.AnimalKey == ev.AnimalKey);
                ev.EventSupplement = HoldingPenEventHelper.GetEventSummary(ev, _session.HoldingPenReferenceData);
            }

            // The flag makes later load calls return early, so later changes must go through the
            // update methods.
            HasLoadedHoldingPenEvents = true;
            ItemsChanged?.Invoke();
        }

        /// <summary>
        /// this method updates based on the Id of the item - which is part of the reason why I wanted to set Id under the hood 
        /// instead of explicitly saying what they would be each time.
        /// </summary>
        public void UpdateHoldingPenEditEvents()
        {
            if (CurrentHerd == null)
            {
                return;
            }

            // Before the first load, this delegates to a full load instead of refreshing.
            if (!HasLoadedHoldingPenEvents)
            {
                LoadBackgroundHoldingPenEvents();
                return;
            }

            ReferenceDataHelper.Load(_session.CurrentHerd.AnimalGroupBPNumber);

            // Only events still marked as processing are read from the store again.
            var eventsToCheck = _holdingPenSelectedEvents.Where(x => x.IsProcessing).Select(x => x.Id).ToList();
            if (eventsToCheck.Any())
            {
                var events = _dataContext.HoldingPen.GetEventByIds(eventsToCheck);

                var animalIds = events.Where(x => x.AnimalKey != null && x.AnimalGroupBpNumber == _session.CurrentHerd.AnimalGroupBPNumber).Select(x => x.AnimalKey.Value);
                var animals = _dataContext.Animals.GetWithIds(animalIds);

                foreach (var result in events)
                {
                    var model = new HoldingPenEventModel(result);
                    model.AnimalWithIds = animals.FirstOrDefault(x => x.AnimalKey == model.AnimalKey);
                    model.EventSupplement = HoldingPenEventHelper.GetEventSummary(model, _session.HoldingPenReferenceData);
                    model.WasEditedOnDetailPage = false;
                    model.WasResolvedOnDetailPage = false;
                    model.WasUpdatedOnDetailPage = false;

                    // The new model takes over the old row's checked state, and its detail-page
                    // flags are cleared.
                    var index = _holdingPenSelectedEvents.FindIndex(x => x.Id == model.Id);
                    model.IsChecked = _holdingPenSelectedEvents[index].IsChecked;
                    _holdingPenSelectedEvents[index] = model;
                    // Each id the store returned is struck off the list. Ids left over were not
                    // returned and are removed from the list. Example: three processing, two
                    // returned, so one row is dropped and the toast is shown.
                    eventsToCheck.Remove(model.Id);
                }

                if (eventsToCheck.Any())
                {
                    foreach (var id in eventsToCheck)
                    {
                        var index = _holdingPenSelectedEvents.FindIndex(x => x.Id == id);
                        _holdingPenSelectedEvents.RemoveAt(index);
                    }

                    ShowEmptyEventToast?.Invoke();
                }
            }

            ItemsChanged?.Invoke();

            // ReselectRows runs after ItemsChanged so the page can restore the checked rows after
            // redrawing.
            if (HasCheckedRows)
            {
                ReselectRows?.Invoke();
            }
        }

        public void LogEvent(string action, int value)
        {
            // Records a HoldingPen troubleshooting event labelled "Event Type {action}" with the
            // given value.
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, $"Event Type {action}", null, value);
        }

        /// <summary>
        /// viewEvent is the callback to the xaml page where you click on one of the groups
        /// </summary>
        /// <param name="model"></param>
        public void ViewEvent(HoldingPenEventModel model)
        {
            // The copied batch stays in the session until ClearSession; CheckForEventResult reads
            // its FirstEvent when the page returns.
            _session.CurrentHoldingPenDetailBatch = HoldingPenEventBatch.CopyFrom(model);
        }

        public void SetAllAnimalsSelected(bool newValue)
        {
            // Only sets IsChecked and raises no callback; callers raise ItemsChanged themselves.
            foreach (var item in _holdingPenSelectedEvents)
            {
                item.IsChecked = newValue;
            }

        }

        public void UpdateListAfterDelete() 
        {
            // EventsToDelete reads the checked state, so this must run before anything clears the
            // checks.
            _holdingPenSelectedEvents.RemoveAll(x => EventsToDelete.Contains(x.Id));
            ItemsChanged?.Invoke();
        }

        public void UpdateListAfterApprove()
        {
            // Removes only the approvable events, so checked events with errors or still
            // processing stay in the list.
            _holdingPenSelectedEvents.RemoveAll(x => EventsToApprove.Contains(x.Id));
            ItemsChanged?.Invoke();
        }

        #endregion
        #region overrides



        public void CheckForEventResult()
        {
            if (_session.CurrentHoldingPenDetailBatch != null)
            {
                // A resolved event is removed by id. An edited or updated one replaces the row
                // with the session's event, gets its summary rebuilt, and has those two flags
                // reset so a repeat check leaves it alone.
                if (_session.CurrentHoldingPenDetailBatch.FirstEvent.WasResolvedOnDetailPage)
                {
                    var currentEvent = _holdingPenSelectedEvents.Where(x => x.Id == _session.CurrentHoldingPenDetailBatch.FirstEvent.Id).FirstOrDefault();
                    if (currentEvent != null)
                    {
                        _holdingPenSelectedEvents.Remove(currentEvent);
                        ItemsChanged?.Invoke();
                    }
                }
                else if (_session.CurrentHoldingPenDetailBatch.FirstEvent.WasEditedOnDetailPage || _session.CurrentHoldingPenDetailBatch.FirstEvent.WasUpdatedOnDetailPage)
                {
                    var indexChange = _holdingPenSelectedEvents.FindIndex(x => x.Id == _session.CurrentHoldingPenDetailBatch.FirstEvent.Id);
                    _holdingPenSelectedEvents[indexChange] = _session.CurrentHoldingPenDetailBatch.FirstEvent;
                    _holdingPenSelectedEvents[indexChange].EventSupplement = HoldingPenEventHelper.GetEventSummary(_holdingPenSelectedEvents[indexChange], _session.HoldingPenReferenceData);
                    //reset the event property
                    _holdingPenSelectedEvents[indexChange].WasEditedOnDetailPage = false;
                    _holdingPenSelectedEvents[indexChange].WasUpdatedOnDetailPage = false;
                    ItemsChanged?.Invoke();
                }
            }
        }
        public void ClearSession()
        {
            // With the batch cleared, CheckForEventResult does nothing until the next ViewEvent.
            _session.CurrentHoldingPenDetailBatch = null;
        }
        #endregion
    }
}
