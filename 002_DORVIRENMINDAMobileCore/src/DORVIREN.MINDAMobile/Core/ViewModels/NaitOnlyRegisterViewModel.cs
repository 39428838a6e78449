/*
 * Backs the NAIT only register screen: it reads the current herd's register events, groups them
 * into date sections for display, and starts new or edited events in the shared application
 * session. LoadRecentEvents fills RecentEvents and UnsentEventsCount, then raises ItemsChanged.
 * StartRegisterEvent and BeginEditEvent put the event to work on in the session's
 * CurrentNaitOnlyEvent. BeginEditEvent also keeps a copy of the chosen event in
 * OriginalNaitOnlyEvent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class NaitOnlyRegisterViewModel
	{
		private readonly string TAG = string.Format("{0} {1}",MobileAppConstants.TAG,"NaitOnlyRegisterViewModel");

		/// <summary>
		/// Raised at the end of a LoadRecentEvents run that found a herd, after RecentEvents and
		/// UnsentEventsCount have been replaced.
		/// </summary>
		public Action ItemsChanged;

		private ApplicationSettings _settings;
        private DataContext _dataContext;

        public string Title { get {return "NAIT only";} }
        public string ButtonText { get { return EnumUtil.Description(NaitOnlyType.Register); } }
        public bool HasLoadedEvents { get; set; }
        public int UnsentEventsCount { get; private set; }

        public List<GenericSectionModel<RecentNaitOnlyRegisterDateGroupModel>> RecentEvents { get; private set; }

		/// <summary>
		/// Resolved from IoC on every read rather than stored, so each access sees whatever session
		/// IoC returns at that moment.
		/// </summary>
		private ApplicationSession _session { get { return IoC.Get<ApplicationSession>(); } }

        public NaitOnlyRegisterViewModel(ApplicationSettings settings, DataContext dataContext)
		{
			_settings = settings;
            _dataContext = dataContext;
			RecentEvents = new List<GenericSectionModel<RecentNaitOnlyRegisterDateGroupModel>>();
		}

		#region Computed properties

		public Herd CurrentHerd { get { return _session.CurrentHerd; } }
        /// <summary>
        /// Reads CurrentHerd.AnimalGroupBPNumber, so it needs a current herd in the session.
        /// </summary>
        public bool ShouldSeeIntroduction { get { return _settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.Register, CurrentHerd.AnimalGroupBPNumber); } }

        public string UnsentEventsText
        {
            get
            {
                // An empty section list wins over the count. Otherwise a count of 1 gives "1
                // unsent event" and 3 gives "3 unsent events".
                if (RecentEvents.Count == 0)
                {
                    return "No recent events";
                }
                else if (UnsentEventsCount < 1)
                {
                    return "All events uploaded";
                }
                else
                {
                    return string.Format("{0} unsent event{1}", UnsentEventsCount, UnsentEventsCount == 1 ? string.Empty : "s");
                }
            }
        }

		#endregion Computed properties

        public void ResetSession()
        {
            _session.CurrentNaitOnlyEvent = null;
            _session.OriginalNaitOnlyEvent = null;
            _session.IsRecoveringBatch = false;
        }

        public void LoadRecentEvents()
		{
            // Without a herd nothing is queried. RecentEvents keeps its old value, HasLoadedEvents
            // is not set and ItemsChanged is not raised.
            if (CurrentHerd == null)
            {
                return;
            }

            var events = _dataContext.NaitOnly.GetAllEventsOfType<NaitOnlyRegisterEvent>(CurrentHerd.AnimalGroupBPNumber, NaitOnlyType.Register);
            // Both lists keep only events with at least one selected EID. Pending and
            // PendingEditingUnsent events go to the pending list, and every other status goes to
            // the sent list.
            var pendingEvents = events.Where(x => ((x.Status == EventStatus.Pending || x.Status == EventStatus.PendingEditingUnsent)) && (x.AssociatedEids.Any(a => a.Selected))).ToList();
            var sentEvents = events.Where(x => !(x.Status == EventStatus.Pending || x.Status == EventStatus.PendingEditingUnsent) && (x.AssociatedEids.Any(a => a.Selected))).ToList();
            var eventsByDate = new List<RecentNaitOnlyRegisterDateGroupModel>();

            foreach (var e in sentEvents)
            {
                // The display date is the birth date when one is recorded, otherwise the event
                // date. Sent events fill RegisterGroup and pending ones fill RegisterPendingGroup.
                eventsByDate.Add(new RecentNaitOnlyRegisterDateGroupModel
                {
                    Date = e.Data.BirthDate ?? e.EventDate,
                    RegisterGroup = new RecentNaitOnlyRegisterGroupModel(e),
                });
            }

            foreach (var e in pendingEvents)
            {
                eventsByDate.Add(new RecentNaitOnlyRegisterDateGroupModel
                {
                    Date = e.Data.BirthDate ?? e.EventDate,
                    RegisterPendingGroup = new RecoveredNaitOnlyRegisterGroupModel(e), 
                });
            }

            eventsByDate = eventsByDate.OrderByDescending(s => s.Date).ToList();


            // Groups by local calendar day, newest day first. For example, events at 09:00 and
            // 17:00 local time on one day share a single section.
            var sortedAndGroupedResults = eventsByDate.OrderByDescending(d => d.Date.ToLocalTime().Date).GroupBy(x => x.Date.ToLocalTime().Date).ToList();
            var eventSections = new List<GenericSectionModel<RecentNaitOnlyRegisterDateGroupModel>>();

            foreach (var date in sortedAndGroupedResults)
            {
                eventSections.Add(new GenericSectionModel<RecentNaitOnlyRegisterDateGroupModel>
                {
                    Header = date.Key.GetDateTheWayEliLikesIt(false),
                    Items = GetOrderedDateList(date),
                    HideHeader = false
                });
            }

            RecentEvents = eventSections;

            // Counts selected EIDs, not events, and only on events outside Uploaded, Pending and
            // PendingEditingUnsent. An event with three selected EIDs, one of them already
            // Uploaded, adds 2.
            UnsentEventsCount = events.Where(r => r.Status != EventStatus.Uploaded && r.Status != EventStatus.Pending && r.Status != EventStatus.PendingEditingUnsent).Sum(n => n.AssociatedEids.Count(a => a.Selected && a.Status != EventStatus.Uploaded && a.Status != EventStatus.Pending));
            HasLoadedEvents = true;

            if (ItemsChanged != null) ItemsChanged();
        }

        private List<RecentNaitOnlyRegisterDateGroupModel> GetOrderedDateList(IGrouping<DateTime, RecentNaitOnlyRegisterDateGroupModel> date)
        {
            if (date == null)
            {
                return new List<RecentNaitOnlyRegisterDateGroupModel>();
            }
            // Within a day, items are ordered by the last modified time of whichever group is set,
            // latest first.
            return date.OrderByDescending(x => x.RegisterGroup?.LastModifiedTime ?? x.RegisterPendingGroup?.LastModifiedTime).ToList();
        }

        public void StartRegisterEvent()
        {
            // Runs first so the introduction flag, event type and associated EID table are set
            // before the new event exists. Only CurrentNaitOnlyEvent is replaced; other session
            // fields keep their values.
            QueueRegisterEvent();

			_session.CurrentNaitOnlyEvent = new NaitOnlyRegisterEvent
			{
				Id = Guid.NewGuid(),
				CreatedDate = DateTime.Now,
				EventDate = DateTime.Today,
				EventType = NaitOnlyType.Register,
				Status = EventStatus.Pending,				
				AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
				AssociatedEids = new List<NaitOnlyAssociatedEid>(),
			};
        }

        public void QueueRegisterEvent()
        {
            // Needs a current herd in the session, and passes its LastDownloaded time to the EID
            // table sync.
            _session.ShouldShowNaitOnlyRegisterIntroduction = _settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.Register, _session.CurrentHerd.AnimalGroupBPNumber);
            _session.CurrentNaitOnlyEventType = NaitOnlyType.Register;
            _dataContext.NaitOnly.SyncNaitOnlyAssociatedEIDTableWithEventBucket(_session.CurrentHerd.AnimalGroupBPNumber, _session.CurrentHerd.LastDownloaded, NaitOnlyType.Register);
        }

        public void BeginEditEvent(RecentNaitOnlyRegisterGroupModel recentEvent)
        {
            // Clears the previous event, original and recovery flag so none of them carry into
            // this edit.
            ResetSession();

            // A non-pending event is marked EditingUnsent, and a Pending ghost copy is saved with
            // its EIDs and edited instead.
            if (recentEvent.Status != EventStatus.Pending && recentEvent.Status != EventStatus.PendingEditingUnsent)
            {
                _dataContext.NaitOnly.SetStatus(recentEvent.Event, EventStatus.EditingUnsent);

                var editEvent = NaitOnlyRegisterEvent.CopyGhostEventFrom(recentEvent.Event, EventStatus.Pending);
                _dataContext.NaitOnly.Update(editEvent);
                _dataContext.NaitOnly.AddAssociatedEids(editEvent.AssociatedEids);
                _session.CurrentNaitOnlyEvent = editEvent;
            }
            else
            {
                // A pending event is edited in place. If it carries an UnsentEditId, its status
                // becomes PendingEditingUnsent.
                _session.IsRecoveringBatch = true;
                _session.CurrentNaitOnlyEvent = recentEvent.Event;

                if (_session.CurrentNaitOnlyEvent.UnsentEditId != null)
                {
                    _session.CurrentNaitOnlyEvent.Status = EventStatus.PendingEditingUnsent;
                }
            }

            // Taken after the branch above, so in the pending case the copy already holds any
            // status change made there.
            _session.OriginalNaitOnlyEvent = NaitOnlyRegisterEvent.CopyFrom(recentEvent.Event);
            _session.CurrentNaitOnlyEventType = NaitOnlyType.Register;
            _session.CurrentNaitOnlyEvent.UpdateData();

            _session.IsEditingUnsent = true;
        }
    }
}
