/*
 * Builds the home screen state for body condition scoring in the current herd: a list of dated
 * groups, newest first, each pairing locally stored events with events recovered from saved
 * batches, plus a count of animal entries not yet uploaded. The start and edit methods create a
 * fresh blank event and place it, with an event batch, into the shared application session, where
 * other screens can read it; the edit paths also set session flags. The batch and date-group
 * models wrap event sequences and derive display text such as animal counts and average score.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class BodyConditionScoreHomeViewModel
	{
		DataContext _dataContext;

		/// <summary>
		/// Resolved from the container on every access rather than cached, so each read sees the
		/// session registered at that moment.
		/// </summary>
		private ApplicationSession _session
		{
			get { return IoC.Get<ApplicationSession>(); }
		}

		public bool HasLoadedEvents { get; set; }

		public List<RecentBodyConditionScoreEventDateGroupModel> RecentEvents { get; private set; }

		public int UnsentEventsCount { get; private set; }

		public BodyConditionScoreHomeViewModel(DataContext dataContext)
		{
			_dataContext = dataContext;

			//Recent Body Condition Scores
			RecentEvents = new List<RecentBodyConditionScoreEventDateGroupModel>();
		}

		public Herd CurrentHerd
		{
			get { return _session.CurrentHerd; }
		}

		/// <summary>
		/// Checked in order: no groups at all, then nothing unsent, then a count, so 1 gives "1
		/// unsent event" and 3 gives "3 unsent events".
		/// </summary>
		public string UnsentEventsMessage
		{
			get
			{
				if (RecentEvents.Count == 0)
				{
					return "No recent events";
				}
				if (UnsentEventsCount < 1)
				{
					return "All events uploaded";
				}

				return $"{UnsentEventsCount} unsent event{(UnsentEventsCount == 1 ? string.Empty : "s")}";
			}
		}

		public void LoadRecentEvents()
		{
			// Without a herd nothing is queried, and the previous RecentEvents, count and loaded
			// flag are left as they were.
			if (CurrentHerd == null) return;
			var events = _dataContext.AnimalEvents.GetAllBodyConditionScoreEvents(CurrentHerd.AnimalGroupBPNumber);

			// Batches are grouped by the date of their first event. Within each date, the events
			// of all batches are mapped to body condition score events and copies sharing an Id
			// collapse to the one with the latest CreatedDate, so copies created at 09:00 and
			// 10:00 keep the 10:00 one. The batch ids are kept so an edit can refer back to those
			// batches. The query is lazy and runs in the loop below.
			var recoveredEvents = _dataContext.EventBatches.GetBatchesByType(CurrentHerd.AnimalGroupBPNumber, EventType.BodyConditionScore).GroupBy(x => x.Events.First().EventDate)
								.Select(x => new
								{
									Date = x.Key,
									Events = _dataContext.AnimalEvents.MapAnimalEventsToEventType<BodyConditionScoreEvent>(x.SelectMany(b => b.Events)).GroupBy(e => e.Id).Select(group => group.OrderBy(e => e.CreatedDate).Last()).ToList(),
									BatchIds = x.Select(batch => batch.Id).ToArray()
								});

			var unSentEvents = new List<RecentBodyConditionScoreEventDateGroupModel>();
			foreach (IGrouping<DateTime, BodyConditionScoreEvent> e in events.GroupBy(x => x.EventDate))
			{
				unSentEvents.Add(new RecentBodyConditionScoreEventDateGroupModel { Date = e.Key, BodyConditionScores = new RecentBodyConditionScoreBatchModel(e) });
			}

			foreach (var p in recoveredEvents)
			{
				// Dates are compared in UTC so that a recovered date joins the local group for the
				// same instant. SingleOrDefault can rely on the local groups having distinct dates
				// because of the GroupBy above.
				var sent = unSentEvents.SingleOrDefault(m => m.Date.ToUniversalTime() == p.Date.ToUniversalTime());

				if (sent == null)
				{
					sent = new RecentBodyConditionScoreEventDateGroupModel { Date = p.Date };
					unSentEvents.Add(sent);
				}

				sent.BodyConditionScoresRecovered = new RecoveredBodyConditionScoreBatchModel(p.Events, p.BatchIds);
			}

			unSentEvents = unSentEvents.OrderByDescending(s => s.Date).ToList();

			RecentEvents = unSentEvents;
			// Only local events are counted, one per associated animal whose status is not
			// Uploaded. Groups built only from recovered batches have no BodyConditionScores and
			// add 0.
			UnsentEventsCount = unSentEvents.Sum(p => p.BodyConditionScores?.Events?.Sum(e => e.AssociatedAnimals.Count(a => a.Status != EventStatus.Uploaded)) ?? 0);
			HasLoadedEvents = true;
		}

		public AnimalEvent CurrentEvent
		{
			get { return _session.CurrentEvent; }
		}

		/// <summary>
		/// Requires a current herd. The new event is dated at today's local midnight converted to
		/// UTC, and it starts with no animals and an empty batch.
		/// </summary>
		public void StartBodyConditionScoreEvent()
		{
			var evnt = new BodyConditionScoreEvent
			{
				Id = Guid.NewGuid(),
				CreatedDate = DateTime.Now,
				EventDate = DateTime.Now.Date.ToUniversalTime(),
				EventType = EventType.BodyConditionScore,
				Status = EventStatus.ReadyForUpload,
				AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
				AssociatedAnimals = new List<AssociatedCow>(),
			};

			_session.CurrentEvent = evnt;
			_session.CurrentEventBatch = new EventBatch();
		}

		/// <summary>
		/// Marks the existing events for editing, then starts a blank event on the first existing
		/// event's date, or today, with a batch holding those existing events.
		/// </summary>
		public void BeginEditEvent(RecentBodyConditionScoreBatchModel recentEventsModel)
		{
			_dataContext.AnimalEvents.BeginEditForEvents(recentEventsModel.Events);

			var evnt = new BodyConditionScoreEvent
			{
				Id = Guid.NewGuid(),
				CreatedDate = DateTime.Now,
				EventDate =
					recentEventsModel.Events?.FirstOrDefault()?.EventDate ?? DateTime.Now.Date.ToUniversalTime(),
				EventType = EventType.BodyConditionScore,
				Status = EventStatus.ReadyForUpload,
				AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
				AssociatedAnimals = new List<AssociatedCow>()
			};

			_session.CurrentEvent = evnt;
			_session.CurrentEventBatch = new EventBatch
			{
				Events = recentEventsModel.Events?.ToList<AnimalEvent>(),
			};
			_session.IsEditingUnsent = true;
		}

		/// <summary>
		/// Unlike BeginEditEvent, nothing is marked for editing in the data context; the batch
		/// instead carries the recovered batch ids and an empty list of original editable event
		/// ids, and the recovery flag is set.
		/// </summary>
		public void BeginEditRecoveredEvent(RecoveredBodyConditionScoreBatchModel recentEventsModel)
		{
			var evnt = new BodyConditionScoreEvent
			{
				Id = Guid.NewGuid(),
				CreatedDate = DateTime.Now,
				EventDate =
					recentEventsModel.Events?.FirstOrDefault()?.EventDate ?? DateTime.Now.Date.ToUniversalTime(),
				EventType = EventType.BodyConditionScore,
				Status = EventStatus.ReadyForUpload,
				AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
				AssociatedAnimals = new List<AssociatedCow>()
			};

			_session.CurrentEvent = evnt;
			_session.CurrentEventBatch = new EventBatch
			{
				Events = recentEventsModel.Events?.ToList<AnimalEvent>(),
				RecoveredBatchIds = recentEventsModel.BatchIds,
				OriginalEditableEventIds = new List<Guid>(),
			};
			_session.IsEditingUnsent = true;
			_session.IsRecoveringBatch = true;
		}

		/// <summary>
		/// Queues the action on the thread pool and returns at once; being virtual, the dispatch
		/// can be replaced by a subclass.
		/// </summary>
		protected virtual void RunOnBackgroundThread(Action action)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(state => action());
		}
	}

	public class BodyConditionScoreViewModel
	{
		public Guid EventId { get; set; }
		public EventStatus Status { get; set; }
		public string AnimalScore { get; set; }
		public string AnimalDisplay { get; set; }
		public AssociatedCow Animal { get; set; }
	}

	public class RecentBodyConditionScoreBatchModel
	{
		/// <summary>
		/// Stored as given and enumerated again by every property; EventDateDisplay and EventDate
		/// throw if it is empty.
		/// </summary>
		public IEnumerable<BodyConditionScoreEvent> Events;
		public bool DateHeaderVisible = true;

		public RecentBodyConditionScoreBatchModel(IEnumerable<BodyConditionScoreEvent> animalEvents)
		{
			Events = animalEvents;
		}

		public string EventDateDisplay
		{
			get
			{
				return Events.First().EventDate.ToLocalTime().GetDateTheWayEliLikesIt(false);
			}
		}

		public DateTime EventDate
		{
			get
			{
				return Events.First().EventDate;
			}
		}

		/// <summary>
		/// Recomputed on each access, so AnimalSummary computes it twice.
		/// </summary>
		private List<BodyConditionScoreEvent> _applicableEvents => Events.GetApplicableEvents();

		public string AnimalSummary
		{
			get { return $"{_applicableEvents.Count()} animal{(_applicableEvents.Count() == 1 ? "" : "s")}"; }
		}

		public string AverageBCS
		{
			// Averages Data.Score over the applicable events to one decimal place; scores 2.5 and
			// 3.5 give "3.0".
			get { return _applicableEvents?.Average(e => e.Data.Score).ToString("F1") ?? string.Empty; }
		}

		public EventStatus Status
		{
			get { return Events.Select(x => x.Status).GetStatusForLandingPage(); }
		}
	}

	public class RecoveredBodyConditionScoreBatchModel : RecentBodyConditionScoreBatchModel
	{
		public RecoveredBodyConditionScoreBatchModel(IEnumerable<BodyConditionScoreEvent> animalEvents, Guid[] batchIds)
			: base(animalEvents)
		{
			BatchIds = batchIds;
		}

		public Guid[] BatchIds { get; set; }
	}

	/// <summary>
	/// BodyConditionScores is null when a date has only recovered batches, and
	/// BodyConditionScoresRecovered is null when it has none.
	/// </summary>
	public class RecentBodyConditionScoreEventDateGroupModel
	{
		public DateTime Date { get; set; }

		public string EventDateDisplay
		{
			get
			{
				return Date.ToLocalTime().GetDateTheWayEliLikesIt(false);
			}
		}

		public RecentBodyConditionScoreBatchModel BodyConditionScores { get; set; }

		public RecoveredBodyConditionScoreBatchModel BodyConditionScoresRecovered { get; set; }
	}
}
