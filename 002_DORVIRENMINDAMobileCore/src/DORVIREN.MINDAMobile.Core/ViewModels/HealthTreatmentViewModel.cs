/*
 * Builds the sectioned treatment pick list for a health event step and writes the chosen treatment
 * back onto the events. Initialise must run first: it loads the treatment categories, builds a
 * lookup from treatment code to category description, and sets the starting filter. Refresh then
 * gathers recent treatments for the event's diagnosis from stored health events and historical
 * health records, and calls FilterTypes to rebuild Sections. SelectTreatment and RevertToSavedData
 * change every event in the current batch together with Event, so the batch and the step's own
 * event stay in step.
 */
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HealthTreatmentViewModel : AnimalEventStepBaseViewModel<HealthEvent>
    {
        bool _isEdit;

        List<TreatmentTypeCategory> _allCategories;
        Dictionary<string, string> _treatmentCategoryLookup;
        List<RecentTreatmentViewModel> _allRecentTreatments;

        public const string RecentTreatmentsHeader = "Recently used";
        
        /// <summary>
        /// Returns an empty list when there is no batch, so the Union with Event used below still
        /// yields Event alone.
        /// </summary>
        public virtual List<HealthEvent> Events
        {
            get
            {
                if (_session.CurrentEventBatch == null)
                {
                    return new List<HealthEvent>();
                }

                return _session.CurrentEventBatch.GetEventsAsType<HealthEvent>();
            }
        }

        /// <summary>
        /// The "No treatment" entry is offered only once a diagnosis code is set and the batch
        /// event is not a clone.
        /// </summary>
        public virtual bool ShouldShowNoTreatment
        {
            get
            {
                return !string.IsNullOrEmpty(BatchEventWithData.Data.DiagnosisCode) && !BatchEventWithData.IsClone;
            }
        }

        /// <summary>
        /// Overridable switch: when true, a recent treatment also matches the filter through its
        /// category description.
        /// </summary>
        public virtual bool FilterRecentsByGroupTitle
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Overridable switch: when true, recents come only from records with the same diagnosis
        /// code as the current event.
        /// </summary>
        public virtual bool OnlyShowRecentsMatchingDiagnosis
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// An empty filter matches everything, because every string contains the empty string, so
        /// every category is listed in full.
        /// </summary>
        public virtual string GetDefaultFilter(bool isEdit)
        {
            return string.Empty;
        }

        public string Title
        {
            get
            {
                return "Treatment";
            }
        }

        public string CurrentFilter { get; set; }

        public List<SectionModel> Sections { get; private set; }

        public HealthTreatmentViewModel(DataContext dataContext, ApplicationSettings settings)
            : base(dataContext, settings)
        {
            Sections = new List<SectionModel>();
        }

        public void Initialise(bool isEdit)
        {
            _allCategories = _dataContext.TreatmentTypes.GetAll();

            // Flattens every category's treatment types into a code-to-category-description map;
            // ToDictionary throws if the same treatment code appears twice across categories.
            _treatmentCategoryLookup = _allCategories.SelectMany(c => c.TreatmentTypes.Select(t => new { Category = c, Treatment = t })).ToDictionary(x => x.Treatment.Code, x => x.Category.Description);

            CurrentFilter = GetDefaultFilter(isEdit);
        }

        public void Refresh(bool isEdit)
        {
            _isEdit = isEdit;

            // Compile the data for the list of recent treatments
            _allRecentTreatments = GetRecentTreatments(Event.Data.DiagnosisCode);

            FilterTypes(CurrentFilter);
        }

        private List<RecentTreatmentViewModel> GetRecentTreatments(string diagnosisCode)
        {
            // Past health events for the herd count only if they have a treatment code that the
            // lookup knows and, when restricted, the same diagnosis code.
            var recentActualTreatments = _dataContext.AnimalEvents.GetAllHealthEvents(_session.CurrentHerd.AnimalGroupBPNumber)
                .OfType<HealthEvent>()
                .Where(e => (!OnlyShowRecentsMatchingDiagnosis || e.Data.DiagnosisCode == diagnosisCode)
                            && e.Data.TreatmentCode != null
                            && _treatmentCategoryLookup.ContainsKey(e.Data.TreatmentCode))
                .Select(e => RecentTreatmentViewModel.Create(e));

            // Passes null rather than a diagnosis list when recents are not restricted by
            // diagnosis.
            var matchingDiagnoses = OnlyShowRecentsMatchingDiagnosis ? new[] {diagnosisCode} : null;

            var recents = _dataContext.HealthRecords.GetDistinctForHerd(_session.CurrentHerd.AnimalGroupBPNumber, matchingDiagnoses);

            var recentFromHistoricalRecords = recents
                .Where(hr => hr.TreatmentCode != null)
                .Select(hr => RecentTreatmentViewModel.Create(hr));

            // Union drops entries that compare equal under RecentTreatmentViewModel's equality
            // before grouping.
            var dataPointViewModels = recentActualTreatments.Union(recentFromHistoricalRecords);

            var groupedByTreatmentCode = dataPointViewModels.GroupBy(rt => rt.TreatmentCode);

            // Each treatment code yields one entry, and the list is ordered newest use first.
            var combined = groupedByTreatmentCode.Select(GetLastOrMerge);

            var orderedByDateUsed = combined.OrderByDescending(rt => rt.DateUsed);

            return orderedByDateUsed.ToList();
        }

        
        /// <summary>
        /// Walks one code's entries newest first and folds in, through Merge, every entry whose
        /// local calendar date equals that of the running result, stopping at the first entry from
        /// an earlier day. For example, uses on day D at 14:00, D at 08:00 and D-1 produce the two
        /// day-D entries merged, and the D-1 entry is ignored. A group is never empty, so the
        /// result is never null.
        /// </summary>
        private static RecentTreatmentViewModel GetLastOrMerge(IGrouping<string, RecentTreatmentViewModel> g)
        {
            var orderedByDateUsed = g.OrderByDescending(rt => rt.DateUsed);

            RecentTreatmentViewModel last = null;
        
            foreach (var x in orderedByDateUsed)
            {
                if (last == null)
                {
                    last = x;
                }
                else
                {
                    if (last.DateUsed.ToLocalTime().Date == x.DateUsed.ToLocalTime().Date)
                    {
                        last = RecentTreatmentViewModel.Merge(last, x);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return last;
        }

        /// <summary>
        /// Matching is a lower-cased substring test, and filter must not be null. Sections is
        /// cleared and rebuilt in this order: recents, then categories in alphabetical order, with
        /// "No treatment" finally put at the top.
        /// </summary>
        public void FilterTypes(string filter)
        {
            CurrentFilter = filter;

            var lowerFilter = filter.ToLower();

            Sections.Clear();

            // Before Refresh has run, _allRecentTreatments is null, and the recents part becomes
            // an empty list.
            var filtered = _allRecentTreatments?.Where(x =>
                    x.TreatmentDescription.ToLower().Contains(lowerFilter) ||
                    (FilterRecentsByGroupTitle && _treatmentCategoryLookup.TryGetValue(x.TreatmentCode, out var categoryDescription) && categoryDescription.ToLower().Contains(lowerFilter)))
                .ToList() ?? new List<RecentTreatmentViewModel>();

            // The "Recently used" section is left out while a holding-pen event is being edited,
            // or when no recent entry matches.
            if (!IsEditingHoldingPen && filtered.Any())
            {
                var recentsSection = new SectionModel
                {
                    Header = RecentTreatmentsHeader,
                    Items = new List<object>(),
                };

                foreach (var recentTypes in filtered)
                {
                    recentsSection.Items.Add(recentTypes);
                }

                Sections.Add(recentsSection);
            }

            foreach (var category in _allCategories.OrderBy(c => c.Description))
            {
                // If the category name matches, all of its types are shown; otherwise only the
                // types whose own description matches are shown, and categories with none are
                // dropped.
                if (category.Description.ToLower().Contains(lowerFilter))
                {
                    Sections.Add(new SectionModel
                    {
                        Header = category.Description,
                        Items = category.TreatmentTypes.OrderBy(d => d.Description).ToList<object>()
                    });
                }
                else
                {
                    var categoryTypes = category.TreatmentTypes.Where(x => x.Description.ToLower().Contains(lowerFilter))
                        .OrderBy(d => d.Description)
                        .ToList();

                    if (categoryTypes.Any())
                    {
                        var section = new SectionModel
                        {
                            Header = category.Description,
                            Items = new List<object>(),
                        };

                        section.Items.AddRange(categoryTypes);

                        Sections.Add(section);
                    }
                }
            }

            // Inserted at index 0 so it sits above the recents section. Its TreatmentType has no
            // Code, so picking it reaches SelectTreatment with a null code.
            if (ShouldShowNoTreatment)
            {
                Sections.Insert(0, new SectionModel
                    {
                        HideHeader = true,
                        Header = "No treatment",
                        Items = new List<object>
                        {
                            new TreatmentType
                            {
                                Description = "No treatment"
                            }
                        }
                    });
            }
        }

        public bool SelectTreatment(TreatmentType type)
        {
            return SelectTreatment(type.Code, type.Description);
        }

        /// <summary>
        /// Returns true when the batch event now differs from its saved data or the treatment code
        /// changed. prevTreatmentCode is read before any event is changed, so the comparison sees
        /// the old value.
        /// </summary>
        public bool SelectTreatment(string code, string description)
        {
            var prevTreatmentCode = BatchEventWithData.Data.TreatmentCode;

            // This branch runs outside holding-pen editing, or whenever a real code is chosen.
            // Union adds Event unless it is already equal to a batch member, so no event is
            // updated twice.
            if (_session.CurrentEditHoldingPenEvent == null || !string.IsNullOrEmpty(code))
            {
                Events.Union(new List<HealthEvent>{ this.Event }).ToList().ForEach(x =>
                {
                    x.Data.TreatmentCode = code;
                    x.Data.TreatmentDescription = description;

                    // FirstDoseGiven is reset to null only when there was no previous treatment;
                    // switching from one treatment to another keeps it.
                    x.Data.FirstDoseGiven = string.IsNullOrEmpty(prevTreatmentCode) ? (bool?)null : x.Data.FirstDoseGiven;
                });
            }
            else
            {
                // Holding-pen edit with no code ("No treatment"): all dose, frequency and
                // withholding fields are cleared on each event, and then on the session's current
                // event, which UpdateData refreshes.
                Events.Union(new List<HealthEvent>{ this.Event }).ToList().ForEach(x =>
                {
                    x.Data.TreatmentCode = null;
                    x.Data.TreatmentDescription = description;
                    x.Data.NumberOfDoses = null;
                    x.Data.DoseAmount = null;
                    x.Data.DoseUnitOfMeasure = null;
                    x.Data.MilkWithholdingPeriod = null;
                    x.Data.MilkWithholdingInDays = false;
                    x.Data.MeatWithholdingPeriod = null;
                    x.Data.Frequency = null;
                    x.Data.FrequencyInterval = Interval.Hour;
                    x.Data.ScheduledFirstDoseDate = null;
                    x.Data.FirstDoseGiven = false;
                });

                ((HealthEvent)_session.CurrentEvent).Data.TreatmentCode = null;
                ((HealthEvent)_session.CurrentEvent).Data.TreatmentDescription = description;
                ((HealthEvent)_session.CurrentEvent).Data.NumberOfDoses = null;
                ((HealthEvent)_session.CurrentEvent).Data.DoseAmount = null;
                ((HealthEvent)_session.CurrentEvent).Data.DoseUnitOfMeasure = null;
                ((HealthEvent)_session.CurrentEvent).Data.MilkWithholdingPeriod = null;
                ((HealthEvent)_session.CurrentEvent).Data.MilkWithholdingInDays = false;
                ((HealthEvent)_session.CurrentEvent).Data.MeatWithholdingPeriod = null;
                ((HealthEvent)_session.CurrentEvent).Data.Frequency = null;
                ((HealthEvent)_session.CurrentEvent).Data.FrequencyInterval = Interval.Hour;
                ((HealthEvent)_session.CurrentEvent).Data.ScheduledFirstDoseDate = null;
                ((HealthEvent)_session.CurrentEvent).Data.FirstDoseGiven = false;
                ((HealthEvent)_session.CurrentEvent).UpdateData();
            }

            return !BatchEventWithData.DoesDataMatchSaved() || prevTreatmentCode != code;
        }
        
        public void RevertToSavedData()
        {
            // Nothing is reverted when Event has no saved data.
            if (!Event.HasSavedData)
            {
                return;
            }

            if (IsEditingHoldingPen)
            {
                // In holding-pen editing, only Event is reverted, and its treatment, dose and
                // withholding fields are copied onto the first batch event; First() throws if the
                // batch is empty.
                Event.RevertToSavedData();

                var groupedEvent = Events.First();
                groupedEvent.Data.TreatmentCode = Event.Data.TreatmentCode;
                groupedEvent.Data.TreatmentDescription = Event.Data.TreatmentDescription;
                groupedEvent.Data.Treatment = Event.Data.Treatment;
                groupedEvent.Data.NumberOfDoses = Event.Data.NumberOfDoses;
                groupedEvent.Data.DoseAmount = Event.Data.DoseAmount;
                groupedEvent.Data.DoseUnitOfMeasure = Event.Data.DoseUnitOfMeasure;
                groupedEvent.Data.MilkWithholdingPeriod = Event.Data.MilkWithholdingPeriod;
                groupedEvent.Data.MilkWithholdingInDays = Event.Data.MilkWithholdingInDays;
                groupedEvent.Data.MeatWithholdingPeriod = Event.Data.MeatWithholdingPeriod;
                groupedEvent.Data.Frequency = Event.Data.Frequency;
                groupedEvent.Data.FrequencyInterval = Event.Data.FrequencyInterval;
                groupedEvent.Data.ScheduledFirstDoseDate = Event.Data.ScheduledFirstDoseDate;
                groupedEvent.Data.FirstDoseGiven = Event.Data.FirstDoseGiven;
            }
            else
            {
                var events = Events.Union(new List<HealthEvent>{ this.Event }).ToList();
                events.ForEach(x => x.RevertToSavedData());
            }
        }
    }
}
