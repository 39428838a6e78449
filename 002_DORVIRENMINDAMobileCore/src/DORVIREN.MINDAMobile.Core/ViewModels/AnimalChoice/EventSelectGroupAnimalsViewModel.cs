/*
 * Lists a group's animals so the user can tick which ones join the event being recorded.
 * LoadAnimals reads the group and its animals from the DataContext and builds one model per
 * animal, keeping earlier ticks by animal key and marking animals already on the event or male.
 * Filter then groups the matching models into display sections and raises AnimalsChanged. Every
 * toggle or removal changes the models in _animals and runs Filter again, so the sections, counts
 * and select-all state are rebuilt from that one list. Subclasses supply the event's current
 * animal keys, the removal hook and the male rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// Choosing an event's animals from a group: the group's animals are listed (those already on the event
    /// apart, removable), searched, ticked one by one or all together; each event kind adds the ticked animals
    /// its own way.
    /// </summary>
    public abstract class EventSelectGroupAnimalsViewModel
    {
        protected readonly DataContext _dataContext;
        protected readonly ApplicationSettings _settings;

        /// <summary>
        /// Replaced as a whole on each LoadAnimals call; ticks survive a reload only through the
        /// key set built from the previous list.
        /// </summary>
        private List<SelectGroupAnimalModel> _animals = new List<SelectGroupAnimalModel>();
        /// <summary>
        /// Only ever incremented, once per RemoveAnimalFromEvent call, and reported by
        /// AnalyticsRemovedFromEvent.
        /// </summary>
        private int _removedFromEventCount;

        /// <summary>
        /// Resolved from IoC on every access, so each read sees whatever session object IoC holds
        /// at that moment.
        /// </summary>
        protected ApplicationSession _session => IoC.Get<ApplicationSession>();

        protected EventSelectGroupAnimalsViewModel(DataContext dataContext, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            _settings = settings;
        }

        public event EventHandler AnimalsChanged;
        public event EventHandler GroupLoaded;

        /// <summary>The animals already on the event being recorded.</summary>
        protected abstract List<int> AlreadyAddedAnimalKeys { get; }

        /// <summary>Takes the animal off the event being recorded.</summary>
        protected abstract void RemoveAnimalKeyFromEvent(int animalKey);

        /// <summary>Whether only female animals can be added (male animals are then listed as errors).</summary>
        protected virtual bool ShouldExcludeMaleAnimals => false;

        /// <summary>
        /// Guid.Empty stands in when the session has no current group, and that value is passed on
        /// to the group queries in LoadAnimals.
        /// </summary>
        public Guid GroupId => _session.CurrentGroupId ?? Guid.Empty;

        public string GroupName { get; private set; }

        public SetType GroupType { get; private set; }

        public bool HasLoadedGroup { get; private set; }

        public bool HasLoadedAnimals { get; private set; }

        public string FilterText { get; set; } = string.Empty;

        public bool ErrorDialogSeen { get; set; }

        public List<SectionModel> FilteredAnimalSections { get; private set; } = new List<SectionModel>();

        /// <summary>
        /// Only animals flagged as male are counted, which happens only when
        /// ShouldExcludeMaleAnimals was true at the last load, so otherwise this stays 0.
        /// </summary>
        public int ErrorAnimalsCount => _animals.Count(x => x.ValidationResult.HasFlag(GroupAnimalValidationResult.IsMale));

        /// <summary>
        /// Requires Selectable as well as Selected, so a ticked model that has become unselectable
        /// is not counted or added.
        /// </summary>
        protected List<SelectGroupAnimalModel> SelectedAnimals => _animals.Where(x => x.Selected && x.Selectable).ToList();

        public bool AnySelected => SelectedAnimals.Any();

        public string AnimalCountDisplay => $"{SelectedAnimals.Count} selected";

        public string AnimalsAlreadyAddedDisplay
        {
            get
            {
                // An empty string, rather than "0 already added", when no animal is on the event
                // yet.
                var count = _animals.Count(x => x.AlreadyAdded);
                return count == 0 ? string.Empty : $"{count} already added";
            }
        }

        /// <summary>
        /// The wording depends on whether a search is active, since an empty list then means no
        /// match rather than an empty group.
        /// </summary>
        public string NoAnimalsMessage => string.IsNullOrWhiteSpace(FilterText) ? "There are no animals in this group" : "No animals match the search";

        public void LoadAnimals()
        {
            // The herd's group number goes with the group id into every group query below.
            var animalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber;

            // A missing group leaves GroupName null and GroupType at its default, but
            // HasLoadedGroup still becomes true. GroupLoaded fires before the animals are read.
            var group = _dataContext.Groups.Get(GroupId, animalGroupBPNumber);
            GroupName = group?.Name;
            GroupType = group?.Type ?? default;
            HasLoadedGroup = true;
            GroupLoaded?.Invoke(this, EventArgs.Empty);

            // Captured from the old list before it is replaced, so ticks made before a reload
            // carry over by animal key.
            var selectedKeys = _animals.Where(x => x.Selected).Select(x => x.AnimalKey).ToHashSet();
            // A null list from a subclass is treated as no animals on the event.
            var alreadyAdded = (AlreadyAddedAnimalKeys ?? new List<int>()).ToHashSet();
            var groupAnimalKeys = _dataContext.Groups.GetAnimals(GroupId, animalGroupBPNumber);
            // Stays null when males are not excluded, and the male test below then yields false
            // for every animal.
            var females = ShouldExcludeMaleAnimals ? _dataContext.Groups.GetFemaleAnimals(GroupId, animalGroupBPNumber).ToHashSet() : null;

            // Sorted by primary identifier, falling back to the secondary one when the primary is
            // null, using the domain's IdComparer.
            _animals = _dataContext.Animals.GetWithIds(groupAnimalKeys)
                .OrderBy(x => x.PrimaryIdentifier ?? x.SecondaryIdentifier, new DomainHelper.IdComparer())
                .Select(animal =>
                {
                    // Any animal missing from the female set counts as male, not only those
                    // recorded as male.
                    var isMale = females != null && !females.Contains(animal.AnimalKey);
                    var model = new SelectGroupAnimalModel(animal, selectedKeys.Contains(animal.AnimalKey), alreadyAdded.Contains(animal.AnimalKey))
                    {
                        ValidationResult = isMale ? GroupAnimalValidationResult.IsMale : GroupAnimalValidationResult.None,
                        PrimaryValidationResult = isMale ? GroupAnimalValidationResult.IsMale : GroupAnimalValidationResult.None
                    };
                    // An animal already on the event or male can't be ticked. A tick carried over
                    // from before the reload is dropped for it: previously ticked and now already
                    // added gives Selectable false, so Selected becomes false.
                    model.Selectable = !model.AlreadyAdded && !isMale;
                    model.Selected = model.Selected && model.Selectable;
                    return model;
                })
                .ToList();

            HasLoadedAnimals = true;
            // Builds the sections from the new list. It is not a scan, so nothing is auto-ticked.
            Filter(false, false);
        }

        /// <summary>Lists the animals matching <see cref="FilterText"/>; a scanned EID matching one animal ticks it.</summary>
        public void Filter(bool keepSelection, bool isScan)
        {
            // Matching ignores case and surrounding spaces, and a null FilterText behaves like an
            // empty search.
            var search = FilterText?.Trim().ToLowerInvariant() ?? string.Empty;
            // With no search text every animal is kept. Otherwise an animal matches when any of
            // its four identifiers contains the text, so "12" matches an identifier "A1234".
            var filtered = string.IsNullOrEmpty(search)
                ? _animals
                : _animals.Where(x => new[] { x.PrimaryIdentifier, x.BirthId, x.AhbId, x.EId }.Any(id => id != null && id.ToLowerInvariant().Contains(search))).ToList();

            // Only a scan whose text matches exactly one selectable animal ticks it. Typed
            // searches and scans with several matches never change a tick.
            if (isScan && filtered.Count == 1 && filtered[0].Selectable)
            {
                filtered[0].Selected = true;
            }

            var sections = new List<SectionModel>();

            // Animals already on the event get their own section, placed first and without a
            // select-all.
            var added = filtered.Where(x => x.AlreadyAdded).ToList();
            if (added.Any())
            {
                sections.Add(new SectionModel { Header = "Already added", Items = added.Cast<object>().ToList() });
            }

            // This section also lists unselectable (male) animals, so they can be shown as errors.
            var toAdd = filtered.Where(x => !x.AlreadyAdded).ToList();
            if (toAdd.Any())
            {
                // Select-all is offered only when something can be ticked. It shows as on only
                // when every selectable animal is ticked: 3 selectable with 2 ticked shows it off.
                var selectable = toAdd.Where(x => x.Selectable).ToList();
                sections.Add(new SelectAllSectionModel
                {
                    Header = "Animals",
                    ShowSelectAll = selectable.Any(),
                    Selected = selectable.Any() && selectable.All(x => x.Selected),
                    SelectAllText = "Select all",
                    Items = toAdd.Cast<object>().ToList()
                });
            }

            FilteredAnimalSections = sections;
            // Raised only after FilteredAnimalSections has been replaced, so handlers read the new
            // sections.
            AnimalsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void ToggleSelection(SelectGroupAnimalModel animal)
        {
            // Taps on unselectable animals are ignored, so already added and male animals can't be
            // ticked.
            if (!animal.Selectable)
            {
                return;
            }

            animal.Selected = !animal.Selected;
            // Rebuilds the sections so the select-all state and the counts follow the new tick.
            Filter(true, false);
        }

        public void ToggleFilteredAnimalsSelected(SelectAllSectionModel section)
        {
            // Inverts the section's shown state. A section showing all ticked unticks them all;
            // otherwise every selectable animal in it is ticked. Only the animals in this section,
            // which are the filtered ones, change.
            var select = !section.Selected;
            foreach (var animal in section.Items.OfType<SelectGroupAnimalModel>().Where(x => x.Selectable))
            {
                animal.Selected = select;
            }
            Filter(true, false);
        }

        public void RemoveAnimalFromEvent(SelectGroupAnimalModel animal)
        {
            // The event is changed first through the subclass hook, then the model.
            RemoveAnimalKeyFromEvent(animal.AnimalKey);
            animal.AlreadyAdded = false;
            // The animal becomes tickable again only if it has no validation flag, so a male stays
            // unselectable. It is not ticked automatically.
            animal.Selectable = animal.ValidationResult == GroupAnimalValidationResult.None;
            _removedFromEventCount++;
            Filter(true, false);
        }

        /// <summary>
        /// Picks the tab to show for an event type. Null and any type not listed fall through to
        /// Summary.
        /// </summary>
        public Tab SelectTab(EventType? eventType)
        {
            switch (eventType)
            {
                case EventType.HealthRecord:
                case EventType.DryOff:
                    return Tab.Health;
                case EventType.Liveweight:
                case EventType.BodyConditionScore:
                    return Tab.Weight;
                case EventType.Calving:
                case EventType.DIYMating:
                case EventType.NaturalMating:
                case EventType.Heat:
                case EventType.PregnancyDiagnosis:
                    return Tab.Reproduction;
                default:
                    return Tab.Summary;
            }
        }

        public DialogContent RemoveAnimalDialog(string animalId) => new DialogContent
        {
            Title = "Remove animal",
            Message = $"Are you sure you want to remove animal {animalId} from this event?",
            PositiveButtonText = "Remove",
            NegativeButtonText = "Cancel",
            Destructive = true
        };

        /// <summary>
        /// Makes the wording agree with the count: 1 gives "1 male animal is", 3 gives "3 male
        /// animals are".
        /// </summary>
        public DialogContent GroupHasMaleAnimalsDialog(int count) => new DialogContent
        {
            Title = "Male animals",
            Message = $"{count} male animal{(count == 1 ? " is" : "s are")} in this group and cannot be added to this event.",
            PositiveButtonText = "OK"
        };

        public void AnalyticsSelectedForEvent() => RecordCount("Selected for event", SelectedAnimals.Count);

        /// <summary>
        /// Counts animals that could have been ticked but were not, leaving out already added and
        /// male animals.
        /// </summary>
        public void AnalyticsNotSelectedForEvent() => RecordCount("Not selected for event", _animals.Count(x => x.Selectable && !x.Selected));

        public void AnalyticsRemovedFromEvent() => RecordCount("Removed from event", _removedFromEventCount);

        private void RecordCount(string action, int count)
        {
            // Every count is recorded under the SelectGroup category with the number as text.
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.SelectGroup, action, count.ToString());
        }
    }
}
