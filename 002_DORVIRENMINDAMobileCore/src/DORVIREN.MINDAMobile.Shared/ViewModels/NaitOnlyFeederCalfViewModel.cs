/*
 * Builds the state of the feeder calf NAIT-only screen. It reads the current herd's feeder calf
 * events from the data context and splits them into processed and pending rows. It groups those
 * rows by local day, counts unsent animals, and raises ItemsChanged once everything is set.
 * Starting and editing events work through the shared application session, which holds the event
 * being worked on. StartFeederCalfEvent syncs the EID table and then places a fresh pending event
 * there. BeginEditEvent either recovers a pending event in place or switches to a saved ghost copy
 * of a processed one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class NaitOnlyFeederCalfViewModel
    {
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyFeederCalfViewModel)}";
        private ApplicationSettings _settings;
        private DataContext _dataContext;

        /// <summary>
        /// Resolved from the container on every access rather than held in a field.
        /// </summary>
        ApplicationSession _session => IoC.Get<ApplicationSession>();
        public string Title => "NAIT only";

        public string ButtonText => EnumUtil.Description(NaitOnlyType.FeederCalf);
        public bool HasLoadedEvents { get; set; }
        public int UnsentEventsCount { get; private set; }
        public List<GenericSectionModel<RecentNaitOnlyFeederCalfDateGroupModel>> RecentEvents { get; private set; }
        public Action ItemsChanged;

        public NaitOnlyFeederCalfViewModel(ApplicationSettings settings, DataContext dataContext)
        {
            _settings = settings;
            _dataContext = dataContext;

            RecentEvents = new List<GenericSectionModel<RecentNaitOnlyFeederCalfDateGroupModel>>();
        }

        public Herd CurrentHerd => _session.CurrentHerd;

        public bool ShouldSeeIntroduction =>
            _settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.FeederCalf,
                CurrentHerd.AnimalGroupBPNumber);

        public string UnsentEventsText
        {
            get
            {
                // Checked before the count, so an empty list always shows this text whatever
                // UnsentEventsCount holds.
                if (RecentEvents.Count == 0)
                {
                    return "No recent events";
                }

                if (UnsentEventsCount < 1)
                {
                    return "All events uploaded";
                }

                // For example, a count of 1 gives "1 unsent event" and a count of 3 gives "3
                // unsent events".
                return $"{UnsentEventsCount} unsent event{(UnsentEventsCount == 1 ? string.Empty : "s")}";
            }
        }

        public void ResetSession()
        {
            _session.CurrentNaitOnlyEvent = null;
            _session.OriginalNaitOnlyEvent = null;
            _session.IsRecoveringBatch = false;
        }

        public void LoadRecentEvents()
        {
            // With no herd selected nothing is loaded, RecentEvents keeps its previous value and
            // ItemsChanged is not raised.
            if (CurrentHerd == null)
            {
                return;
            }

            var allEvents = _dataContext.NaitOnly.GetAllEventsOfType<NaitOnlyFeederCalfEvent>(
                CurrentHerd.AnimalGroupBPNumber, NaitOnlyType.FeederCalf);
            // Both filters need at least one selected EID, so an event with none selected never
            // appears as a row.
            var feederCalfPendingEvents = allEvents
                .Where(x => (x.Status == EventStatus.Pending || x.Status == EventStatus.PendingEditingUnsent) &&
                            x.AssociatedEids.Any(a => a.Selected)).ToList();
            var feederCalfProcessedEvents = allEvents
                .Where(x => x.Status != EventStatus.Pending && x.Status != EventStatus.PendingEditingUnsent &&
                            x.AssociatedEids.Any(a => a.Selected)).ToList();

            var feederCalfGroups = new List<RecentNaitOnlyFeederCalfDateGroupModel>();

            foreach (var evt in feederCalfProcessedEvents)
            {
                feederCalfGroups.Add(new RecentNaitOnlyFeederCalfDateGroupModel
                {
                    Date = evt.EventDate, FeederCalfGroup = new RecentNaitOnlyFeederCalfGroupModel(evt)
                });
            }

            // Pending events fill FeederCalfPendingGroup instead of FeederCalfGroup, so each row
            // has exactly one of the two set.
            foreach (var evt in feederCalfPendingEvents)
            {
                var recentNaitOnlyFeedCalfGroup = new RecentNaitOnlyFeederCalfDateGroupModel
                {
                    Date = evt.EventDate, FeederCalfPendingGroup = new RecoveredNaitOnlyFeederCalfGroupModel(evt)
                };
                feederCalfGroups.Add(recentNaitOnlyFeedCalfGroup);
            }

            feederCalfGroups = feederCalfGroups
                .OrderByDescending(x => x.Date)
                .ToList();
            // GroupBy keeps the order in which keys first appear, so sorting by local day first
            // puts the newest day's section at the top. GetOrderedDateList then re-sorts the rows
            // inside each section.
            var recentNaitOnlyEventsByDate = feederCalfGroups
                .OrderByDescending(d => d.Date.ToLocalTime().Date)
                .GroupBy(x => x.Date.ToLocalTime().Date).ToList();

            var headers = new List<GenericSectionModel<RecentNaitOnlyFeederCalfDateGroupModel>>();
            foreach (var date in recentNaitOnlyEventsByDate)
            {
                headers.Add(new GenericSectionModel<RecentNaitOnlyFeederCalfDateGroupModel>
                {
                    Header = date.Key.GetDateTheWayEliLikesIt(), Items = GetOrderedDateList(date), HideHeader = false
                });
            }

            RecentEvents = headers;
            // Only selected EIDs on events outside the two pending states are counted, and an EID
            // is skipped if it is itself Uploaded or Pending. For example, an EditingUnsent event
            // with three selected EIDs, one of them Uploaded, adds 2.
            UnsentEventsCount = allEvents.Where(r =>
                    r.Status != EventStatus.Uploaded && r.Status != EventStatus.Pending &&
                    r.Status != EventStatus.PendingEditingUnsent)
                .Sum(n => n.AssociatedEids.Count(a => a.Selected && a.Status != EventStatus.Uploaded && a.Status != EventStatus.Pending));
            // Set after RecentEvents and the count, so ItemsChanged handlers see both already
            // updated.
            HasLoadedEvents = true;
            ItemsChanged?.Invoke();
        }
        
        
        private List<RecentNaitOnlyFeederCalfDateGroupModel> GetOrderedDateList(IGrouping<DateTime, RecentNaitOnlyFeederCalfDateGroupModel> date)
        {
            if (date == null)
            {
                return new List<RecentNaitOnlyFeederCalfDateGroupModel>();
            }
            
            // Processed rows sort on FeederCalfGroup and pending rows on FeederCalfPendingGroup. A
            // row with neither group yields null, which sorts last in this descending order.
            return date.OrderByDescending(x =>
                x.FeederCalfGroup != null ? x.FeederCalfGroup.LastModifiedTime : x.FeederCalfPendingGroup?.LastModifiedTime).ToList();
        }

        public void StartFeederCalfEvent()
        {
            // Queueing runs first, setting the session's event type and introduction flag and
            // syncing the EID table. Only then does the new pending event replace
            // CurrentNaitOnlyEvent, and CurrentHerd must not be null.
            QueueFeederCalfEvent();
            _session.CurrentNaitOnlyEvent = new NaitOnlyFeederCalfEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = DateTime.Today,
                EventType = NaitOnlyType.FeederCalf,
                Status = EventStatus.Pending,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedEids = new List<NaitOnlyAssociatedEid>()
            };
        }

        public void QueueFeederCalfEvent()
        {
            // Copies the herd's introduction setting into the session as it stands at queue time.
            _session.ShouldShowNaitOnlyFeederCalfIntroduction =
                _settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.FeederCalf,
                    _session.CurrentHerd.AnimalGroupBPNumber);
            _session.CurrentNaitOnlyEventType = NaitOnlyType.FeederCalf;
            _dataContext.NaitOnly.SyncNaitOnlyAssociatedEIDTableWithEventBucket(_session.CurrentHerd.AnimalGroupBPNumber,
                _session.CurrentHerd.LastDownloaded, NaitOnlyType.FeederCalf);
        }

        public void BeginEditEvent(RecentNaitOnlyFeederCalfGroupModel recentEvent)
        {
            // Pending events are edited directly, while processed ones are left in place and
            // shadowed by a ghost copy.
            if (recentEvent.Status == EventStatus.Pending ||
                recentEvent.Status == EventStatus.PendingEditingUnsent)
            {
                _session.IsRecoveringBatch = true;
                _session.CurrentNaitOnlyEvent = recentEvent.Event;
                // A pending event that carries an unsent edit id is flagged as an edit in
                // progress.
                if (_session.CurrentNaitOnlyEvent.UnsentEditId.HasValue)
                {
                    _session.CurrentNaitOnlyEvent.Status = EventStatus.PendingEditingUnsent;
                }
            }
            else
            {
                // The stored event is marked EditingUnsent, and a pending ghost copy is saved
                // together with its EIDs so that edits land on the copy.
                _dataContext.NaitOnly.SetStatus(recentEvent.Event, EventStatus.EditingUnsent);
                var ghostEvent =
                    NaitOnlyFeederCalfEvent.CopyGhostEventFrom(recentEvent.Event, EventStatus.Pending);
                _dataContext.NaitOnly.Update(ghostEvent);
                _dataContext.NaitOnly.AddAssociatedEids(ghostEvent.AssociatedEids);
                _session.CurrentNaitOnlyEvent = ghostEvent;
            }
            // The snapshot is taken after the branch, so in the pending case it already carries
            // any PendingEditingUnsent status set above.
            _session.OriginalNaitOnlyEvent = NaitOnlyFeederCalfEvent.CopyFrom(recentEvent.Event);
            _session.CurrentNaitOnlyEventType = NaitOnlyType.FeederCalf;
            // Runs on whichever event the session now holds: the recovered original or the ghost.
            _session.CurrentNaitOnlyEvent.UpdateData();
            _session.IsEditingUnsent = true;
        }
    }
}
