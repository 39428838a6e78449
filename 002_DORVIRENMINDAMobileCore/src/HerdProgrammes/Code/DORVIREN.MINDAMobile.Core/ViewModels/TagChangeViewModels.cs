/*
 * Holds the view models for the tag-change workflow. The tag range editor parses the minimum and
 * maximum tags, validates them and writes them to the herd settings. The home screen groups the
 * current herd's tag events by local day and counts the animals not yet uploaded. The new-tag step
 * works out which tags in the configured range are still free, validates the typed tag against
 * tags in use and on pending events, and filters the free tags as the user types. Callers must run
 * each model's Initialise or load step first, and UpdateValidation before reading CanFinish or
 * ValidationResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	/// <summary>
	/// Date holds the EventDate of the first event added for that day, which is the newest because
	/// LoadRecentEvents sorts newest first.
	/// </summary>
	public class RecentTagDateGroupModel
    {
        public DateTime Date { get; set;  }
        public string DateDisplay => Date.ToLocalTime().GetDateTheWayEliLikesIt();
        public List<RecentTagModel> Tags { get; set; }

		public RecentTagDateGroupModel()
		{
            Tags = new List<RecentTagModel>();
		}
    }

    public class RecentTagModel
    {
		public TagEvent Event;

		public RecentTagModel(TagEvent animalEvent)
        {
            Event = animalEvent;
        }

		public string EventDateDisplay => Event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();
		public bool ShowHeader { get; set; }
		/// <summary>
		/// First requires at least one associated animal and throws on an event with none.
		/// </summary>
		public string AnimalID => "Animal " + Event.AssociatedAnimals.First().AnimalDisplayID;
		public string NewTag => Event.Data.Tag;
		public EventStatus Status => Event.Status;
		public bool CanViewDetails => false;
    }

	public class TagChangeTagRangeViewModel
    {
		private readonly ApplicationSettings settings;

		private int minTag;
		private int maxTag;
		private bool minTagValid;
		private bool maxTagValid;

		/// <summary>
		/// A failed parse sets the validity flag false but keeps the last good number, so typing
		/// "abc" leaves minTag unchanged and the getter still returns it.
		/// </summary>
		public string TagRangeMinimum
        {
			get => minTag.ToString();
			set
            {
                minTagValid = int.TryParse(value, out int iValue);
                if (minTagValid)
                {
                    minTag = iValue;
                }
            }
        }

        public string TagRangeMaximum
        {
            get => maxTag.ToString();
            set
            {
                maxTagValid = int.TryParse(value, out int iValue);
                if (maxTagValid)
                {
                    maxTag = iValue;
                }
            }
        }

        public string Title => "Tag range";

        /// <summary>
        /// ValidationMessage starts as null, so CanFinish is true until UpdateValidation has set a
        /// message.
        /// </summary>
        public bool CanFinish => string.IsNullOrWhiteSpace(ValidationMessage);
        public string ValidationMessage { get; set; }

        public TagChangeTagRangeViewModel(ApplicationSettings settings)
        {
            this.settings = settings;
        }

        public void Initialise()
        {
            TagRangeMinimum = settings.TagRangeMinimumForHerd.ToString();
            TagRangeMaximum = settings.TagRangeMaximumForHerd.ToString();
        }

        /// <summary>
        /// The checks run in order and the first failure sets the message. For example, min 5 and
        /// max 5 gives the "must be greater" message. Min 0 and max 99999 passes that check and
        /// gets the combined message. Only a fully passing pair clears the message to empty.
        /// </summary>
        public void UpdateValidation()
        {
			if (!minTagValid)
            {
                ValidationMessage = $"The minimum tag entered is not a number";
                return;
            }

            if (!maxTagValid)
            {
                ValidationMessage = $"The maximum tag entered is not a number";
                return;
            }
            
            if (maxTag <= minTag)
            {
                ValidationMessage = "The maximum tag number must be greater than the minimum tag number";
                return;
            }
            if (minTag == 0 && maxTag == 99999)
            {
                ValidationMessage = "The minimum tag number available is 1 and the maximum tag number available is 99998";
                return;
            }
            if (minTag == 0)
            {
                ValidationMessage = "The minimum tag number available is 1";
                return;
            }
            if (maxTag == 99999)
            {
                ValidationMessage = "The maximum tag number available is 99998";
                return;
            }

            ValidationMessage = string.Empty;
        }

        /// <summary>
        /// Nothing is written unless the last validation passed. The troubleshooting event is
        /// recorded only when either value actually differs from the stored setting.
        /// </summary>
        public void SaveValues()
        {
            if (CanFinish)
            {
                if (settings.TagRangeMinimumForHerd != minTag || settings.TagRangeMaximumForHerd != maxTag)
                {
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Tag, "Tag Range Changed");
                }

			    settings.TagRangeMinimumForHerd = minTag;
				settings.TagRangeMaximumForHerd = maxTag;
            }
        }
    }

	public class TagHomeViewModel
	{
		private readonly string TAG = $"{MobileAppConstants.TAG} RemovalHomeViewModel";

		private DataContext _dataContext;
		private ApplicationSettings _settings;
		/// <summary>
		/// The session is fetched from the IoC container on every access rather than held, so it
		/// always reflects the current registration.
		/// </summary>
		private ApplicationSession _session => IoC.Get<ApplicationSession>();

		public TagHomeViewModel(ApplicationSettings settings, DataContext dataContext)
		{
			_dataContext = dataContext;
			_settings = settings;

			RecentEvents = new List<RecentTagDateGroupModel>();
		}

        public Herd CurrentHerd => _session.CurrentHerd;
        public List<RecentTagDateGroupModel> RecentEvents { get; private set; }
		public int UnsentEventsCount { get; private set; }

		public string UnsentEventsMessage
        {
            get
            {
                // An empty list reports "No recent events" before the count is checked. Otherwise
                // a count of 1 gives "1 unsent event" and 3 gives "3 unsent events".
                if (RecentEvents.Count == 0)
                {
                    return "No recent events";
                }

                if (UnsentEventsCount > 0)
                {
					return $"{UnsentEventsCount} unsent event{(UnsentEventsCount == 1 ? string.Empty : "s")}";
                }
                else
                {
                    return "All events uploaded";
                }
            }
        }
		public bool HasLoadedEvents { get; set; }

		/// <summary>
		/// Events are sorted newest first and grouped by local calendar day. The first event of
		/// each new group gets ShowHeader, which makes it the latest of that day. The unsent count
		/// adds up associated animals whose status is not Uploaded, so it counts animals rather
		/// than events. The results are built in locals and assigned at the end, so the properties
		/// change together.
		/// </summary>
		public void LoadRecentEvents()
		{
			// With no current herd, the earlier results and HasLoadedEvents are left as they were.
			if (CurrentHerd == null) { return; }

            var tagEvents = _dataContext.AnimalEvents.GetAllTagEvents(CurrentHerd.AnimalGroupBPNumber)
                                                 .OrderByDescending(x => x.EventDate)
                                                 .ToList();

            int unsentCount = 0;
            var recentEvents = new List<RecentTagDateGroupModel>();

            foreach (var tagEvent in tagEvents)
            {
                var animalModel = new RecentTagModel(tagEvent);

                var dateModel = recentEvents.FirstOrDefault(x => x.Date.ToLocalTime().Date == tagEvent.EventDate.ToLocalTime().Date);
                if (dateModel == null)
                {
                    dateModel = new RecentTagDateGroupModel()
                    {
                        Date = tagEvent.EventDate,
                    };
                    recentEvents.Add(dateModel);
                    animalModel.ShowHeader = true;
                }
                dateModel.Tags.Add(animalModel);
                unsentCount += tagEvent.AssociatedAnimals.Count(x => x.Status != EventStatus.Uploaded);
            }

            UnsentEventsCount = unsentCount;
            RecentEvents = recentEvents;
            HasLoadedEvents = true;
		}

        public AnimalEvent CurrentEvent => _session.CurrentEvent;

		protected virtual void RunOnBackgroundThread(Action action)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(context => action.Invoke());
		}

		public void StartTagEvent()
		{
            // EventDate is today's local midnight converted to UTC. This line needs a current
            // herd, because it reads CurrentHerd.AnimalGroupBPNumber.
            this._session.CurrentEvent = new TagEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = DateTime.Now.Date.ToUniversalTime(),
				EventType = EventType.Tag,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>(),
            };
		}

        public void BeginEditEvent(RecentTagModel recentEvent)
        {
            // The EditingUnsent status is persisted before the event becomes the session's current
            // event, so the stored copy shows it is being edited.
            recentEvent.Event.Status = EventStatus.EditingUnsent;
            _dataContext.AnimalEvents.Update(recentEvent.Event);

            _session.CurrentEvent = recentEvent.Event;
            _session.IsEditingUnsent = true;
        }
    }

	public class TagNewTagViewModel : AnimalEventStepBaseViewModel<TagEvent>
    {
        public string Title => "New tag";

        private string _tag;
        /// <summary>
        /// TagChanged fires only when the value actually changes. LoadDataFromEvent writes _tag
        /// directly and so raises no event.
        /// </summary>
        public string Tag
        {
            get => _tag;
            set
            {
                if (_tag != value)
                {
                    _tag = value;
                    TagChanged?.Invoke(this, null);
                }
            }
        }

        private string _animalId;
        public string AnimalID => _animalId;
        public event EventHandler<string> TagChanged;
        public TagValidationResult ValidationResult { get; private set; }
        /// <summary>
        /// CanNext only requires some text; the format and use checks live in ValidationResult.
        /// </summary>
        public bool CanNext => !string.IsNullOrEmpty(_tag);

        public List<int> ApprovedTags { get; private set; }
        public List<int> PendingTags { get; private set; }
        public List<int> UnassignedTags { get; private set; }
        private bool _anyTagsAvailableInRange => UnassignedTags?.Any() ?? false;

        /// <summary>
        /// Reads "No matching tags…" when the range has free tags but none match the filter, and
        /// "No tags…" when the range has none free.
        /// </summary>
        public string NoTagsMessage => $"No {(_anyTagsAvailableInRange ? "matching " : "")}tags are available in the tag range selected";

        public event EventHandler UnassignedTagsFilterUpdated;
        public List<SectionModel> FilteredUnassignedTagList { get; private set; } = new List<SectionModel>();

        public TagNewTagViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings) { }

        /// <summary>
        /// The tag and animal ID are loaded synchronously. The approved and pending lists are
        /// loaded on a thread-pool thread, which then calls Reload. UpdateValidation below can run
        /// before those lists exist; it then skips the in-use checks and only checks the format.
        /// </summary>
        public void Initialise()
        {
            LoadDataFromEvent();
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                ApprovedTags = _dataContext.Animals.GetAllTags(_session.CurrentHerd.AnimalGroupBPNumber);

                // Passing Event.Id leaves out the event being edited, so its own tag does not
                // count as pending. Tags that are not numbers are dropped.
                PendingTags = _dataContext.AnimalEvents.GetAllTagEvents(_session.CurrentHerd.AnimalGroupBPNumber, Event.Id)
                                                       .Select(e => { if (Int32.TryParse(e.Data.Tag, out int i)) { return (int?)i; } else { return null; } })
                                                       .Where(x => x.HasValue)
                                                       .Cast<int>()
                                                       .ToList();

                Reload();
            });
            UpdateValidation();
        }

        public void Reload()
        {
            // The count argument is max − min + 1, so both ends are included. A maximum below the
            // minimum would give a negative count, and Enumerable.Range throws on that.
            if (ApprovedTags == null || PendingTags == null) { return; }
            //  Filter approved and pending tags to those in available range e.g. 2-600
            UnassignedTags = Enumerable.Range(_settings.TagRangeMinimumForHerd, _settings.TagRangeMaximumForHerd - _settings.TagRangeMinimumForHerd + 1)
                                       .ToList()
                                       .Except(ApprovedTags)
                                       .ToList()
                                       .Except(PendingTags)
                                       .ToList();
            ApplyFilter();
        }

        public void UpdateValidation()
        {
            // A null or non-numeric tag fails the parse, and so does any tag not matching
            // DomainHelper.TagRegex or above 99998; all of these give InvalidFormat. A tag can be
            // AlreadyUsed only after the approved list has loaded.
            if (!int.TryParse(_tag, out int tagInt) || !DomainHelper.TagRegex.IsMatch(_tag) || tagInt > 99998)
            {
                ValidationResult = TagValidationResult.InvalidFormat;
                return;
            }
            if (ApprovedTags != null && ApprovedTags.Contains(tagInt))
            {
                ValidationResult = TagValidationResult.AlreadyUsed;
                return;
            }
            if (PendingTags != null && PendingTags.Contains(tagInt))
            {
                ValidationResult = TagValidationResult.AlreadyUsedOnPendingEvent;
                return;
            }
            ValidationResult = TagValidationResult.Valid;
        }

        public void LoadDataFromEvent()
        {
            // The tag is kept non-null here, which lets ApplyFilter run Contains on it.
            _tag = Event.Data.Tag ?? string.Empty;
            _animalId = Event.AssociatedAnimals.FirstOrDefault()?.AnimalDisplayID ?? "";
        }

        public void UpdateEvent()
        {
            // An empty tag is stored as null rather than as an empty string.
            Event.Data.Tag = string.IsNullOrEmpty(_tag) ? null : _tag;
        }

        public void ApplyFilter()
        {
            if (UnassignedTags == null)
                return;

            // The match is a substring of each free tag's decimal form. For example, "12" matches
            // 12, 112 and 120, and an empty tag matches every free tag.
            using (new LoggingStopwatch("Processing: Tag Filter:"))
            {
                // Reference tag at the point of filtering to allow early termination without old results
                var tagReference = Tag;
                var filteredTags = StringSearchFilter(tagReference, UnassignedTags);

                // Tag has changed so abort any adding of results
                if (Tag != tagReference)
                    return;

                if (filteredTags.Any())
                {
                    FilteredUnassignedTagList = new List<SectionModel>()
                    {
                        new SectionModel()
                        {
                            Header = "Available tags",
                            Items = filteredTags.Select(x => new UnassignedTagViewModel() { Tag = x }).Cast<object>().ToList()
                        }
                    };
                }
                else
                {
                    // With no matches, the list holds no section at all rather than an empty
                    // "Available tags" section.
                    FilteredUnassignedTagList = new List<SectionModel>();
                }
            }

            UnassignedTagsFilterUpdated?.Invoke(this, EventArgs.Empty);
        }

        public static List<int> StringSearchFilter(string tag, List<int> unassignedTags)
        {
            return unassignedTags
                    .Where(x => x.ToString().Contains(tag))
                    .ToList();
        }

        public DialogContent InvalidTagDialog => new DialogContent()
        {
            Title = "Invalid tag",
            Message = "The tag entered is in an invalid format.",
            PositiveButtonText = "Re-type tag"
        };

        public DialogContent TagAlreadyInUseDialog => new DialogContent()
        {
            Title = "Tag already in use",
            Message = "The tag entered is already in use in this herd.",
            PositiveButtonText = "Re-type tag"
        };

        /// <summary>
        /// Unlike the other two dialogs, this one offers Continue besides re-typing, so a tag
        /// already used on a pending event can still be kept.
        /// </summary>
        public DialogContent TagAlreadyAssignedInPendingEventDialog => new DialogContent()
        {
            Title = "Tag already in use",
            Message = "The tag entered has already been assigned in a pending event on this device.",
            NegativeButtonText = "Re-type tag",
            PositiveButtonText = "Continue",
        };
    }
}
