/*
 * Drives the animal-lookup step of recording an event. The user enters an identifier in one of
 * four schemes (tag, birth ID, EID or AHB ID), and each scheme keeps its own input fields.
 * GetFindAnimalResult searches the current herd, sets Animal and returns FindCowResult flags.
 * DialogFor turns those flags into one dialog, checked in a fixed priority order, and UpdateEvent
 * then stores the found animal as the only associated animal of the session's current event. The
 * session supplies the herd, the event and the add-event animal key, while the settings object
 * holds the last used scope and the birth ID autofill flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class FindAnAnimalViewModel
    {
        /// <summary>
        /// Day window passed to FindDuplicateCalving when SetDuplicateEvent looks for a recent
        /// calving of the same animal on a calving event.
        /// </summary>
        public const int DaysTillNextCalve = 280;
        protected DataContext _dataContext;
        /// <summary>
        /// Settings given to the constructor; read for the birth ID autofill flag, and read and
        /// written through LastUsedScope.
        /// </summary>
        protected ApplicationSettings aqm;

        /// <summary>
        /// Raised with this view model as sender whenever the session reports a herd or farm
        /// change; the constructor wires both forwards.
        /// </summary>
        public EventHandler HerdChanged;
        public EventHandler FarmChanged;

        /// <summary>
        /// Written by SetDuplicateEvent and read by GetDuplicateCalvingEventDialog to choose the
        /// calving dialog wording; it keeps its last value until SetDuplicateEvent assigns it
        /// again.
        /// </summary>
        DuplicateCalvingEventType DuplicateCalvingDialogType;

        AutoMapperManager AutoMapper => IoC.Get<AutoMapperManager>();

        /// <summary>
        /// Resolved from the container on every read, so each use sees whatever session the
        /// container returns at that moment.
        /// </summary>
        protected ApplicationSession _session => IoC.Get<ApplicationSession>();
        public bool HasComeFromLookup { get; set; }

        /// <summary>
        /// Reads CurrentHerd without a null check, so it needs a current herd to be set.
        /// </summary>
        public bool HasSyncedGroups => _dataContext.LastSyncStatus.HasSyncedFeature(_session.CurrentHerd.AnimalGroupBPNumber,
            SyncFeature.GroupsAddDatabaseId);

        public virtual string PlaceholderText => "Lookup animal";

        public virtual LookupScope Scope { get; set; }

        /// <summary>
        /// Needs Animal to be set, normally by a successful GetFindAnimalResult.
        /// </summary>
        public virtual int CurrentAnimalKey => Animal.AnimalKey;

        /// <summary>
        /// Stored in settings, so the chosen scope carries over to the next lookup; the constructor
        /// starts Scope from this value.
        /// </summary>
        public virtual LookupScope LastUsedScope
        {
            get => aqm.LastUsedScope;
            set => aqm.LastUsedScope = value;
        }

        /// <summary>
        /// Set on each lookup by GetFindAnimalResultInternal; for calving duplicates found in the
        /// holding pen or among recent calvings it is a new empty AnimalEvent whose only job is to
        /// be non-null.
        /// </summary>
        public AnimalEvent DuplicateEvent;

        /// <summary>
        /// Overridable so SetDefaults can skip filling the participant code with the herd name; the
        /// BirthID setter's fallback does not consult it.
        /// </summary>
        protected virtual bool ShouldAutofillBirthIdPrefix => true;

        /// <summary>
        /// Forwards the session's herd and farm change events as this object's own events, then
        /// starts Scope from the stored last used scope; the input fields stay null until
        /// SetDefaults or a load runs.
        /// </summary>
        public FindAnAnimalViewModel(DataContext dataContext, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            aqm = settings;
            _session.HerdChanged += herd => HerdChanged?.Invoke(this, new EventArgs());
            _session.FarmChanged += farm => FarmChanged?.Invoke(this, new EventArgs());

            Scope = LastUsedScope;
        }

        public virtual void Initialise()
        {
            // Clears every input field and resets the birth ID participant code.
            SetDefaults(true);
        }

        /// <summary>
        /// With keepCurrentIdentifier true, the fields of the current Scope are kept and only the
        /// other schemes are cleared; otherwise currentScope is null and all four are cleared.
        /// Example: Scope BirthId and keepCurrentIdentifier true clear CowNumber, Eid and the AHB
        /// parts but keep the birth ID parts.
        /// </summary>
        public virtual void SetDefaults(bool resetBirthIdParticipant = true, bool keepCurrentIdentifier = false, string defaultYear ="")
        {
            var currentScope = keepCurrentIdentifier ? (LookupScope?)Scope : null;
            if (currentScope != LookupScope.Tag) CowNumber = string.Empty;
            if (currentScope != LookupScope.BirthId)
            {
                // The year gets defaultYear only when autofill is on; defaultYear is empty when no
                // argument is given, so the year then ends up empty either way.
                BirthIDYear = aqm.AutofillBirthIdPrefix ? defaultYear : string.Empty;
                BirthIDSequenceNumber = string.Empty;
                // When resetBirthIdParticipant is false, the existing participant code is only
                // trimmed, which needs it to be non-null already.
                if (resetBirthIdParticipant)
                    BirthIDParticipantCode = aqm.AutofillBirthIdPrefix && ShouldAutofillBirthIdPrefix && _session.CurrentHerd != null
                        ? _session.CurrentHerd.Name
                        : string.Empty;
                else BirthIDParticipantCode = BirthIDParticipantCode.Trim();
            }
            if (currentScope != LookupScope.Eid) Eid = string.Empty;
            if (currentScope != LookupScope.AhbId)
            {
                AhbIDHerdCode = string.Empty;
                AhbIDYear = string.Empty;
                AhbIDSequenceNumber = string.Empty;
            }
        }

        public virtual void LoadEventAnimal()
        {
            // Prefills from the first animal already associated with the current event, using the
            // identifier and scope saved on that entry.
            var animal = Event?.AssociatedAnimals?.FirstOrDefault();
            LoadAnimal(animal?.AnimalDisplayID,animal?.Scope);
        }
        public virtual void LoadAnimalFromAddEvent()
        {
            // Prefills from the animal whose key the session holds for the add-event flow, using
            // its primary identifier and scope.
            var animal = GetAnimalUsingSessionEventFromLookupAnimalKey();
            LoadAnimal(animal?.PrimaryIdentifier, animal?.PrimaryScope);
        }

        /// <summary>
        /// Guards run in order: a missing event or associated-animal list is recorded with the
        /// troubleshooting service and stops; a null scope returns silently and leaves Scope
        /// unchanged; a null identifier is recorded after Scope has already been switched.
        /// </summary>
        void LoadAnimal(string animalDisplayID, LookupScope? lookupScope)
        {
            if (Event == null)
            {
                TroubleshootingSupportService.Instance.RecordException(new Exception("Event is null"));
                return;
            }

            if (Event.AssociatedAnimals == null)
            {
                TroubleshootingSupportService.Instance.RecordException(new Exception("Event.AssociatedAnimals is null"));
                return;
            }

            if (lookupScope == null)
                return;

            Scope = lookupScope.Value;

            if (animalDisplayID == null)
            {
                TroubleshootingSupportService.Instance.RecordException(new Exception("animal.AnimalDisplayID is null"));
                return;
            }

            switch (Scope)
            {
                case LookupScope.Tag:
                    CowNumber = animalDisplayID;
                    break;
                case LookupScope.BirthId:
                    BirthID = animalDisplayID;
                    break;
                case LookupScope.Eid:
                    // Spaces are removed, so "982 000 123" becomes "982000123".
                    Eid = animalDisplayID.Replace(" ", "");
                    break;
                case LookupScope.AhbId:
                    AhbID = animalDisplayID;
                    break;
            }
        }

        Animal GetAnimalUsingSessionEventFromLookupAnimalKey()
        {
            int? animalKey = _session.AddEventAnimalKey;
            // Loads the animal with its children and events, so the Calvings and PrimaryIdentifier
            // used later are available.
            if (animalKey != null) return _dataContext.Animals.Get(animalKey.GetValueOrDefault(), getChildren: true, getEvents: true);
            return null;
        }
        public virtual string Title => "Animal";

        public virtual bool CanNext => !EmptyFields;

        /// <summary>
        /// The participant code and AHB herd code use IsNullOrEmpty, so a whitespace-only prefix
        /// counts as filled. The AHB year is not required, and an unknown scope always counts as
        /// empty.
        /// </summary>
        public bool EmptyFields => Scope switch
        {
            LookupScope.Tag => string.IsNullOrWhiteSpace(CowNumber),
            LookupScope.BirthId => string.IsNullOrEmpty(BirthIDParticipantCode) || string.IsNullOrWhiteSpace(BirthIDYear) || string.IsNullOrWhiteSpace(BirthIDSequenceNumber),
            LookupScope.Eid => string.IsNullOrWhiteSpace(Eid),
            LookupScope.AhbId => string.IsNullOrEmpty(AhbIDHerdCode) || string.IsNullOrWhiteSpace(AhbIDSequenceNumber),
            _ => true,
        };

        public AnimalEvent Event => _session.CurrentEvent;

        public virtual void UpdateEvent() => UpdateEvent(Animal);

        /// <summary>
        /// Picks the animal identifier that matches the current Scope, or null for an unknown
        /// scope.
        /// </summary>
        protected string GetScopeIdentifier(Animal animal)
        {
            switch (Scope)
            {
                case LookupScope.Tag:
                    return animal.ManagementNumber.ToString();
                case LookupScope.BirthId:
                    return animal.BirthId;
                case LookupScope.Eid:
                    return animal.EId;
                case LookupScope.AhbId:
                    return animal.AhbId;
                default: return null;
            }
        }

        /// <summary>
        /// Replaces the event's associated animals with one new entry built from the given animal,
        /// shown by its identifier in the current scope. The type-specific data at the end is taken
        /// from the Animal property rather than the parameter, so the two match when called through
        /// the parameterless overload.
        /// </summary>
        public virtual void UpdateEvent(Animal animal)
        {
            var associatedCow = new AssociatedCow
            {
                Id = Guid.NewGuid(),
                EventID = Event.Id,
                AnimalKey = animal.AnimalKey,
                Scope = Scope,
                AnimalDisplayID = GetScopeIdentifier(animal),
                AnimalManagementNumber = animal.ManagementNumber?.ToString(),
                AnimalBirthId = animal.BirthId,
                AnimalAhbId = animal.AhbId,
                AnimalEid = animal.EId,
                Warnings = Event.GetAnimalWarnings(animal)
            };

            // For a scanned EID the entry is saved under the animal's primary scope and identifier
            // instead, and the flag is reset so the next lookup starts as typed.
            if (Scope == LookupScope.Eid && EidWasScanned)
            {
                associatedCow.Scope = animal.PrimaryScope;
                associatedCow.AnimalDisplayID = animal.PrimaryIdentifier;
                EidWasScanned = false;
            }

            // Clearing before adding leaves exactly one associated animal after each call.
            Event.AssociatedAnimals.Clear();
            Event.AssociatedAnimals.Add(associatedCow);

            // A calving stores the dam in the session; pregnancy diagnosis and liveweight store
            // the animal on their data; a tag event takes the birth ID, or the AHB ID when the
            // birth ID is null.
            if (Event.EventType == EventType.Calving) _session.CurrentCalvingDam = Animal;
            else if (Event.EventType == EventType.PregnancyDiagnosis) (Event as PregnancyDiagnosisEvent).Data.Animal = Animal;
            else if (Event.EventType == EventType.Liveweight) (Event as LiveweightEvent).Data.Animal = Animal;
            else if (Event.EventType == EventType.Tag) (Event as TagEvent).Data.OfficialID = Animal.BirthId ?? Animal.AhbId;
        }

        public virtual void DeleteAssociatedCow(AssociatedCow animal, bool isEditingUnsent = false)
        {
            // Removes the given entry from the current event's associated animals.
            Event.AssociatedAnimals.Remove(animal);
        }

        /// <summary>
        /// The getter rebuilds the ID from its three parts. The setter splits a value through the
        /// regex's Prefix, Year and SequenceNumber groups.
        /// </summary>
        public string BirthID
        {
            get => DomainHelper.BirthId(BirthIDParticipantCode, BirthIDYear, BirthIDSequenceNumber);
            set
            {
                // Regex.Match throws ArgumentNullException for a null value, so callers pass a
                // non-null string.
                var match = DomainHelper.BirthIDRegex.Match(value);

                if (match.Success)
                {
                    BirthIDParticipantCode = match.Groups["Prefix"].Value;
                    BirthIDYear = match.Groups["Year"].Value;
                    BirthIDSequenceNumber = match.Groups["SequenceNumber"].Value;
                }
                else
                {
                    // A value that doesn't match clears the year and sequence number; the
                    // participant code falls back to the herd name when autofill is on and a herd
                    // is current, otherwise to empty.
                    BirthIDYear = BirthIDSequenceNumber = string.Empty;
                    BirthIDParticipantCode = aqm.AutofillBirthIdPrefix && _session.CurrentHerd != null ? _session.CurrentHerd.Name : string.Empty;
                }
            }
        }

        public string BirthIDParticipantCode { get; set; }

        public string BirthIDYear { get; set; }

        public string BirthIDSequenceNumber { get; set; }

        public string CowNumber { get; set; }

        public string Eid { get; set; }
        public bool EidWasScanned { get; set; }

        /// <summary>
        /// Same split as BirthID, but a value that doesn't match clears all three parts, herd code
        /// included.
        /// </summary>
        public string AhbID
        {
            get => DomainHelper.AhbId(AhbIDHerdCode, AhbIDYear, AhbIDSequenceNumber);
            set
            {
                var match = DomainHelper.AhbIDRegex.Match(value);

                if (match.Success)
                {
                    AhbIDHerdCode = match.Groups["Prefix"].Value;
                    AhbIDYear = match.Groups["Year"].Value;
                    AhbIDSequenceNumber = match.Groups["SequenceNumber"].Value;
                }
                else
                {
                    AhbIDYear = string.Empty;
                    AhbIDSequenceNumber = string.Empty;
                    AhbIDHerdCode = string.Empty;
                }
            }
        }

        public string AhbIDHerdCode { get; set; }

        public string AhbIDYear { get; set; }

        public string AhbIDSequenceNumber { get; set; }

        /// <summary>
        /// Set by GetFindAnimalResult; it is null after a lookup that finds nothing or stops early.
        /// </summary>
        public Animal Animal { get; set; }

        /// <summary>
        /// Returns null when the fields are empty or the scope is unknown; otherwise it returns
        /// every match in the current herd's group, searched with recursive set.
        /// </summary>
        List<Animal> FindAnimals()
        {
            if (EmptyFields) return null;

            switch (Scope)
            {
                case LookupScope.Tag:
                    if (string.IsNullOrEmpty(CowNumber)) return null;
                    // int.Parse needs CowNumber to be a plain integer such as "123"; any other
                    // text throws FormatException.
                    return _dataContext.Animals.GetByTag(_session.CurrentHerd.AnimalGroupBPNumber, int.Parse(CowNumber), recursive: true);
                case LookupScope.BirthId:
                    if (string.IsNullOrEmpty(BirthID)) return null;
                    return _dataContext.Animals.GetByBirthId(_session.CurrentHerd.AnimalGroupBPNumber, BirthID, recursive: true);
                case LookupScope.Eid:
                    if (string.IsNullOrEmpty(Eid)) return null;
                    return _dataContext.Animals.GetByEId(_session.CurrentHerd.AnimalGroupBPNumber, Eid, recursive: true);
                case LookupScope.AhbId:
                    if (string.IsNullOrEmpty(AhbID)) return null;
                    return _dataContext.Animals.GetByAhbId(_session.CurrentHerd.AnimalGroupBPNumber, AhbID, recursive: true);
                default:
                    return null;
            }
        }

        public virtual FindCowResult GetFindAnimalResult()
        {
            // Clearing Animal first means a failed lookup never leaves the previous animal in
            // place.
            Animal = null;

            if (_session.CurrentHerd == null)
                return FindCowResult.NoHerd;

            var animals = FindAnimals();

            // Several matches are an error only for EID, where a short run of digits can match
            // many animals; other scopes take the first match.
            if (animals?.Count > 1
                && Scope == LookupScope.Eid)
                return FindCowResult.MultipleMatches;

            Animal = animals?.FirstOrDefault();

            if (Animal == null)
                return FindCowResult.NotFound;

            return GetFindAnimalResultInternal();
        }

        /// <summary>
        /// Builds a combined flag set. Example: a cow already on the event that has never calved
        /// gives AlreadyAdded | IsFemale | NotInMilk. DuplicateEvent is reset first, so a lookup
        /// with no event leaves it null.
        /// </summary>
        protected virtual FindCowResult GetFindAnimalResultInternal()
        {
            var result = FindCowResult.None;
            DuplicateEvent = null;

            // With no current event the null-coalescing makes this false.
            if (Event?.AssociatedAnimals.Any(x => x.AnimalKey == Animal.AnimalKey) ?? false)
                result |= FindCowResult.AlreadyAdded;

            if (Event != null)
            {
                SetDuplicateEvent();
                if (DuplicateEvent != null)
                    result |= FindCowResult.DuplicateEvent;
            }

            // Each found animal gets exactly one of IsMale or IsFemale; the not-in-milk and dry
            // checks run only for non-bulls.
            if (Animal.IsBull)
                result |= FindCowResult.IsMale;
            else
            {
                result |= FindCowResult.IsFemale;

                if (!Animal.Calvings.Any())
                    result |= FindCowResult.NotInMilk;

                if (Animal.DryOffDate != null)
                    result |= FindCowResult.IsDry;
            }

            return result;
        }

        /// <summary>
        /// A calving event with no on-device duplicate (tolerance 0) checks the holding pen first
        /// and then calvings within DaysTillNextCalve, and either hit stores a placeholder event.
        /// Every other case marks the type as onDevice.
        /// </summary>
        void SetDuplicateEvent()
        {
            var eventToCheck = GetDuplicateEvent();
            if (Event.EventType == EventType.Calving && eventToCheck == null)
            {
                if (_dataContext.HoldingPen.FindDuplicateCalvingEventInHoldingPen(Animal.AnimalKey) != null)
                {
                    eventToCheck = new AnimalEvent();
                    DuplicateCalvingDialogType = DuplicateCalvingEventType.HoldingPen;
                }
                else if (_dataContext.Animals.FindDuplicateCalving(Event, Animal.AnimalKey, DaysTillNextCalve) != null)
                {
                    eventToCheck = new AnimalEvent();
                    DuplicateCalvingDialogType = DuplicateCalvingEventType.RecentCalving;
                }
            }
            else DuplicateCalvingDialogType = DuplicateCalvingEventType.onDevice;
            DuplicateEvent = eventToCheck;
        }

        protected virtual AnimalEvent GetDuplicateEvent()
        {
            // Overridable search for an existing event of the same kind on this animal, using the
            // per-type day tolerance.
            return _dataContext.AnimalEvents.FindDuplicateEvent(Event, Animal.AnimalKey, GetDaysToleranceForDuplicateEvent(Event.EventType));
        }

        /// <summary>
        /// Calving uses 0 days; pregnancy diagnosis, tag, body condition score, liveweight and EID
        /// assignment use 8; any other type passes null.
        /// </summary>
        protected int? GetDaysToleranceForDuplicateEvent(EventType eventType)
        {
            switch (eventType)
            {
                case EventType.Calving:
                    return 0;
                case EventType.PregnancyDiagnosis:
                case EventType.Tag:
                case EventType.BodyConditionScore:
                case EventType.Liveweight:
                case EventType.AssignEid:
                    return 8;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the dialog for the first flag found in this order, so only one dialog is shown
        /// for a combined result. Example: AlreadyAdded | IsFemale | NotInMilk gives
        /// DuplicateAnimalDialog. Returns null when no listed flag is set.
        /// </summary>
        public virtual DialogContent DialogFor(FindCowResult result)
        {
            if (result.HasFlag(FindCowResult.NoHerd)) return NoHerdDialog;
            if (result.HasFlag(FindCowResult.NotFound)) return AnimalNotFoundDialog;
            if (result.HasFlag(FindCowResult.MultipleMatches)) return MultipleMatchesDialog;
            if (result.HasFlag(FindCowResult.AlreadyAdded)) return DuplicateAnimalDialog;
            if (result.HasFlag(FindCowResult.IsMale)) return AnimalIsMaleDialog;
            if (result.HasFlag(FindCowResult.IsFemale)) return AnimalIsFemaleDialog;
            if (result.HasFlag(FindCowResult.DuplicateEvent)) return GetDuplicateDialogForEvent();
            if (result.HasFlag(FindCowResult.NotInMilk)) return NotInMilkDialog;
            if (result.HasFlag(FindCowResult.IsDry)) return AnimalIsDryDialog;

            return null;
        }

        /// <summary>
        /// Fills the duplicate dialog's {0} with when the earlier event happened and, for removals
        /// and diagnoses, {1} with its detail; types not listed return null.
        /// </summary>
        DialogContent GetDuplicateDialogForEvent()
        {
            var eventToCheck = DuplicateEvent;
            // Converted to local time before formatting. "Today" and "Yesterday" are lowercased to
            // fit the sentence; any other date is prefixed with "on".
            var date = eventToCheck.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();

            var isToday = date == "Today";
            var isYesterday = date == "Yesterday";
            if (isToday || isYesterday)
                date = date.ToLowerInvariant();
            else
                date = $"on {date}";

            switch (Event.EventType)
            {
                case EventType.Removal:
                    // The stored duplicate is mapped to the typed event so its removal data can be
                    // read.
                    var removalEvent = AutoMapper.Mapper.Map<RemovalEvent>(eventToCheck);
                    var removalType = removalEvent.Data.RemovalType.Description().ToLowerInvariant();
                    return FormatDialogMessage(DuplicateEventDialog, date, removalType);

                case EventType.PregnancyDiagnosis:
                    var pregDiagEvent = AutoMapper.Mapper.Map<PregnancyDiagnosisEvent>(eventToCheck);
                    string pregDiagResult = pregDiagEvent.Data.DiagnosisDisplay.ToLowerInvariant();
                    // The age text is prefixed only for a Pregnant diagnosis with a known age,
                    // giving the age display followed by the diagnosis text.
                    if (pregDiagEvent.Data.Diagnosis == PregnancyDiagnosis.Pregnant && pregDiagEvent.Data.Age != null)
                        pregDiagResult = $"{pregDiagEvent.Data.AgeDisplay} {pregDiagResult}";
                    return FormatDialogMessage(DuplicateEventDialog, date, pregDiagResult);
                case EventType.Calving:
                case EventType.Tag:
                case EventType.BodyConditionScore:
                case EventType.Liveweight:
                case EventType.NaitMovement:
                case EventType.AssignEid:
                case EventType.DryOff:
                    return FormatDialogMessage(DuplicateEventDialog, date);
                default:
                    return null;

            }
        }

        /// <summary>
        /// Used for replacing {0}, {1} etc in dialog message property
        /// </summary>
        DialogContent FormatDialogMessage(DialogContent dialog, params string[] parameters)
        {
            // Changes and returns the same dialog instance. Extra parameters are ignored, so the
            // calving dialogs, which have no placeholders, drop the date.
            dialog.Message = string.Format(dialog.Message, parameters);
            return dialog;
        }

        /// <summary>
        /// Wording follows the current scope; an unknown scope gives "Animal not found" with
        /// "animal identifier".
        /// </summary>
        public DialogContent AnimalNotFoundDialog
        {
            get
            {
                string scope = "Animal";
                string animalIdentifier = "animal identifier";
                switch (Scope)
                {
                    case LookupScope.Tag:
                        scope = "Tag number";
                        animalIdentifier = "tag number";
                        break;
                    case LookupScope.BirthId:
                        scope = "Birth ID";
                        animalIdentifier = "birth ID";
                        break;
                    case LookupScope.Eid:
                        scope = "EID";
                        animalIdentifier = "EID";
                        break;
                    case LookupScope.AhbId:
                        scope = "AHB ID";
                        animalIdentifier = "AHB ID";
                        break;
                }

                return new DialogContent
                {
                    Title = $"{scope} not found",
                    Message = $"That {animalIdentifier} does not exist in the current herd.",
                    PositiveButtonText = "OK"
                };
            }
        }

        public DialogContent NoHerdDialog
        {
            get
            {
                return new DialogContent
                {
                    Title = "No herd available",
                    Message = "There are currently no herds available for MINDA.",
                    PositiveButtonText = "OK"
                };
            }
        }

        public DialogContent AnimalIsMaleDialog
        {
            get
            {
                return new DialogContent
                {
                    Title = "Invalid animal",
                    Message = "This animal is a bull.",
                    PositiveButtonText = "OK"
                };
            }
        }

        public DialogContent AnimalIsFemaleDialog
        {
            get
            {
                return new DialogContent
                {
                    Title = "Female or steer animal",
                    Message = "Only bulls can be selected.",
                    PositiveButtonText = "OK"
                };
            }
        }

        /// <summary>
        /// Virtual so derived view models can change the wording.
        /// </summary>
        public virtual DialogContent DuplicateAnimalDialog
        {
            get
            {
                return new DialogContent
                {
                    Title = "Duplicate animal",
                    Message = "This animal has already been added.",
                    PositiveButtonText = "OK"
                };
            }
        }

        public DialogContent NotInMilkDialog
        {
            get
            {
                return new DialogContent
                {
                    Title = "Animal not calved",
                    Message = "Animal has not calved. Do you wish to continue?",
                    NegativeButtonText = "Re-type ID",
                    PositiveButtonText = "Continue"
                };
            }
        }

        public DialogContent AnimalIsDryDialog
        {
            get
            {
                return new DialogContent
                {
                    Title = "Animal is dry",
                    Message = "This animal is recorded as dry. Do you wish to continue?",
                    NegativeButtonText = "Re-type ID",
                    PositiveButtonText = "Continue"
                };
            }
        }

        /// <summary>
        /// A description already in upper case is kept as is; any other is lowercased for use
        /// mid-sentence. Doubled braces leave {0} and {1} as placeholders for FormatDialogMessage
        /// to fill later.
        /// </summary>
        public DialogContent DuplicateEventDialog
        {
            get
            {
                var eventTypeDescription = Event.EventType.Description();
                if (eventTypeDescription.ToUpper() != eventTypeDescription)
                {
                    eventTypeDescription = eventTypeDescription.ToLowerInvariant();
                }

                var dialog = new DialogContent
                {
                    Title = $"Duplicate {eventTypeDescription}",
                    Message = $"This animal already has another {eventTypeDescription} recorded {{0}}. Do you wish to continue?",
                    NegativeButtonText = "Re-type ID",
                    PositiveButtonText = "Continue"
                };

                switch (Event.EventType)
                {
                    case EventType.Calving:
                        // Calving has its own dialogs chosen by DuplicateCalvingDialogType.
                        return GetDuplicateCalvingEventDialog();
                    case EventType.PregnancyDiagnosis:
                        dialog.Message = $"This animal already has another {eventTypeDescription} ({{1}}) recorded {{0}}. Do you wish to continue?";
                        return dialog;
                    case EventType.Tag:
                    case EventType.BodyConditionScore:
                    case EventType.Liveweight:
                    case EventType.NaitMovement:
                    case EventType.DryOff:
                        return dialog;
                    case EventType.Removal:
                        dialog.Message = $"This animal already has another removal ({{1}}) recorded {{0}}. Do you wish to continue?";
                        return dialog;
                    case EventType.AssignEid:
                        dialog.Title = "Duplicate animal";
                        // A plain literal, not an interpolated string, so single braces keep {0}
                        // as the date placeholder.
                        dialog.Message = "This animal has had an EID assigned {0}. Do you wish to continue?";
                        return dialog;
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Picks the wording from the type set by SetDuplicateEvent: holding pen, recent calving,
        /// or the default used for on-device duplicates. Each option offers recording twins.
        /// </summary>
        DialogContent GetDuplicateCalvingEventDialog()
        {
            switch (DuplicateCalvingDialogType)
            {
                case DuplicateCalvingEventType.HoldingPen:
                    return new DialogContent
                    {
                        Title = "Calving already recorded",
                        Message = $"A calving is currently in the holding pen for this animal.",
                        NegativeButtonText = "Re-type ID",
                        PositiveButtonText = "Record twins"
                    };
                case DuplicateCalvingEventType.RecentCalving:
                    return new DialogContent
                    {
                        Title = "Calving already recorded",
                        Message = $"A calving already exists for this animal.",
                        NegativeButtonText = "Re-type ID",
                        PositiveButtonText = "Record twins"
                    };
                default:
                    return new DialogContent
                    {
                        Title = "Duplicate cow ID",
                        Message = $"Do you want to record that this cow had twins?",
                        NegativeButtonText = "Re-type ID",
                        PositiveButtonText = "Record twins"
                    };
            }
        }

        /// <summary>
        /// Reached only for EID lookups, since only EID scope returns MultipleMatches.
        /// </summary>
        public DialogContent MultipleMatchesDialog
        {
            get
            {
                return new DialogContent
                {
                    Title = "Multiple matches",
                    Message = $"Multiple matches found. Please enter more digits from the end of the animal's EID.",
                    PositiveButtonText = "OK"
                };
            }
        }

        /// <summary>
        /// The session's add-event animal is preferred when its key is set, the screen is not
        /// editing, the event is not a successive tag or calving, and one of the three checks below
        /// holds. Otherwise the field is filled from the event's associated animal unless
        /// skipDefaultInputBoxValueInitialisation is set.
        /// </summary>
        public void SetLookupAnimalInputBoxValue(bool isEdit, bool isBatchEvent, bool isNavigationFromSelectAnimalsScreen, bool skipDefaultInputBoxValueInitialisation)
        {
            if (_session.AddEventAnimalKey != null && !isEdit && !IsRecurrsiveEvent())
            {
                if (IsNotBatchEventAndNoAnimalsSelected(isBatchEvent, isNavigationFromSelectAnimalsScreen) ||
                    IsDiyMatingAndDefaultAnimalSelected(isBatchEvent, isNavigationFromSelectAnimalsScreen) ||
                    IsBatchEventAndNoAnimalsSelectedForBatch(isBatchEvent))
                {
                    LoadAnimalFromAddEvent();
                    return;
                }
            }
            if (!skipDefaultInputBoxValueInitialisation)
            {
                LoadEventAnimal();
            }
        }

        bool IsNotBatchEventAndNoAnimalsSelected(bool isBatchEvent, bool isNavigationFromSelectAnimalsScreen)
        {
            // A single event that has no animals yet and was not reached from the select-animals
            // screen.
            return !isBatchEvent && _session.CurrentEvent.AssociatedAnimals.Count == 0 && !isNavigationFromSelectAnimalsScreen;
        }

        bool IsDiyMatingAndDefaultAnimalSelected(bool isBatchEvent, bool isNavigationFromSelectAnimalsScreen)
        {
            // A single event reached from the select-animals screen whose first associated animal
            // is missing or differs from the session's add-event animal.
            return !isBatchEvent && _session.CurrentEvent.AssociatedAnimals.FirstOrDefault()?.AnimalKey != _session.AddEventAnimalKey &&
                isNavigationFromSelectAnimalsScreen;
        }

        bool IsBatchEventAndNoAnimalsSelectedForBatch(bool isBatchEvent)
        {
            // A batch that has no events yet while the add-event status is Create.
            return isBatchEvent && _session.CurrentEventBatch.Events.Count() == 0 &&
                _session.AddEventStatus == AddEventStatus.Create;
        }

        bool IsRecurrsiveEvent()
        {
            // True for a tag or calving event recorded as a successive event, where the add-event
            // animal is not reloaded.
            return _session.AddEventStatus == AddEventStatus.CreateSuccesiveEvent &&
                (Event.EventType == EventType.Tag || Event.EventType == EventType.Calving);
        }
    }
}
