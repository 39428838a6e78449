/*
 * Holds the diagnosis step of a pregnancy diagnosis event: diagnosis, foetus age with its unit,
 * foetal count, and a summary of the animal's earlier matings. Call Initialise once Event is set,
 * because it reads the event and loads the matings. Setting Age or AgeUnit re-runs validation and
 * raises ValidationChanged, and CanNext depends on the result. UpdateEvent writes the entered
 * values back onto Event. UpdateHoldingPenEvent then copies them to the first event of the current
 * batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class PregnancyDiagnosisDiagnosisViewModel : AnimalEventStepBaseViewModel<PregnancyDiagnosisEvent>
    {
        /// <summary>
        /// All comparisons are made in days. The week values only appear in messages: 3 weeks is 21
        /// days, and 43 weeks is 301 days, which is within the 302-day limit. MAX_AGE_DAYS also
        /// sets how far back earlier matings are looked up.
        /// </summary>
        public readonly int MIN_AGE_DAYS = 21;
        public readonly int MAX_AGE_DAYS = 302;
        public readonly int MIN_AGE_WEEKS = 3;
        public readonly int MAX_AGE_WEEKS = 43;

        public const string ArtificialInseminationLabel = "Artificial insemination";
        public const string NaturalMatingLabel = "Observed natural";
        public const string RunWithBullLabel = "Run with bull";

        public string Title => "Diagnosis";

        private PregnancyDiagnosisInterval _ageUnit;
        private PregnancyDiagnosisFoetalCount _foetalCount = PregnancyDiagnosisFoetalCount.One;

        public List<PregnancyDiagnosisInterval> Intervals { get; private set; }
        public List<PregnancyDiagnosisFoetalCount> FoetalCounts { get; private set; }
        /// <summary>
        /// A new list is built on each read. It fixes the order in which mating groups are shown.
        /// </summary>
        private List<string> _previousMatingGroupOrder => new List<string> { ArtificialInseminationLabel, NaturalMatingLabel, RunWithBullLabel };

        public List<string> PreviousMatingGroupOrder { get; private set; }
        public Dictionary<string, List<PreviousMatingRowModel>> PreviousMatingGroups { get; private set; }

        public Domain.PregnancyDiagnosis Diagnosis { get; set; }

        public PregnancyDiagnosisInterval AgeUnit
        {
            get
            {
                return _ageUnit;
            }
            set
            {
                // The setter revalidates because AgeInDays depends on the unit. It also saves the
                // unit to settings, and Initialise reads it from there as the default next time.
                _ageUnit = value;
                UpdateValidation();
                AgeUnitChanged?.Invoke(this, null);
                _settings.PregnancyDiagnosisAgeUnit = value;
            }
        }

        public PregnancyDiagnosisFoetalCount FoetalCount
        {
            get
            {
                return _foetalCount;
            }
            set
            {
                // Changing the count raises FoetalCountChanged but does not revalidate.
                _foetalCount = value;
                FoetalCountChanged?.Invoke(this, null);
            }
        }

        private int? _age;

        public string Age
        {
            get
            {
                return _age.ToString();
            }
            set
            {
                // Empty or non-numeric text clears the age to null, which makes AgeEntered and
                // CanNext false. The getter then returns an empty string.
                _age = int.TryParse(value, out int age) ? (int?)age : null;
                UpdateValidation();
            }
        }

        public bool AgeEntered => _age != null;

        /// <summary>
        /// ValidationMessage starts as null, so CanNext stays false until validation has run at
        /// least once.
        /// </summary>
        public bool CanNext => ValidationMessage == string.Empty && AgeEntered;

        /// <summary>
        /// For example, 5 weeks gives 35 days; with no age the result is 0.
        /// </summary>
        public int AgeInDays => (_age ?? 0) * (AgeUnit == PregnancyDiagnosisInterval.Week ? 7 : 1);

        public string ValidationMessage { get; private set; }

        /// <summary>
        /// Messages are held back until the age first reaches 21 days or validation is forced.
        /// After that the flag stays on.
        /// </summary>
        private bool _shouldValidate = false;

        public event System.EventHandler<string> ValidationChanged;
        public event System.EventHandler AgeUnitChanged;
        public event System.EventHandler FoetalCountChanged;

        /// <summary>
        /// Cached after the first read, so a missing animal is checked and logged only once.
        /// </summary>
        private bool? _eventHasAnimal;
        public bool EventHasAnimal
        {
            get
            {
                if (!_eventHasAnimal.HasValue)
                {
                    _eventHasAnimal = CheckEventHasAnimal();
                }
                return _eventHasAnimal.Value;
            }
        }

        public string AnimalIdDisplay
        {
            get
            {
                if (!EventHasAnimal) return string.Empty;
                return Event.AssociatedAnimals.First().AnimalIdentifiers;
            }
        }

        public string PreviousDiagnosisDisplay {
            get {
                // Shows "-" when there is no animal or it has no status.
                return Animal?.PregnancyDiagnosisStatus ?? "-";
            }
        }

        public Animal Animal
        {
            get
            {
                return Event.Data.Animal;
            }
        }

        public PregnancyDiagnosisDiagnosisViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public void Initialise()
        {
            Intervals = EnumUtil.ToList<PregnancyDiagnosisInterval>();
            // When editing a holding pen, every foetal count value is offered, including
            // NotSpecified. Otherwise the choice is limited to One, Two or Three.
            if (IsEditingHoldingPen) FoetalCounts = EnumUtil.ToList<PregnancyDiagnosisFoetalCount>();
            else FoetalCounts = new List<PregnancyDiagnosisFoetalCount> { PregnancyDiagnosisFoetalCount.One, PregnancyDiagnosisFoetalCount.Two, PregnancyDiagnosisFoetalCount.Three};
            // Runs first and depends on Event having at least one associated animal.
            LoadPreviousMatings();
            if (IsEditingHoldingPen)
            {
                // These fields are set directly rather than through the setters, so Initialise
                // raises no events, runs no validation and writes nothing to settings. An event
                // without a foetal count shows NotSpecified.
                if (Event.Data.AgeUnit.HasValue) _ageUnit = Event.Data.AgeUnit.Value;
                else _ageUnit = _settings.PregnancyDiagnosisAgeUnit;
                _age = Event.Data.Age;
                if (Event.Data.FoetalCount.HasValue) _foetalCount = Event.Data.FoetalCount.Value;
                else _foetalCount = PregnancyDiagnosisFoetalCount.NotSpecified;
            }
            else
            {
                _ageUnit = _settings.PregnancyDiagnosisAgeUnit;
            }
        }

        /// <summary>
        /// Logs an error carrying the current herd and batch size, and returns false rather than
        /// throwing.
        /// </summary>
        public bool CheckEventHasAnimal()
        {
            if (Event?.AssociatedAnimals == null || !Event.AssociatedAnimals.Any() )
            {
                Exception ex;
                if (Event?.AssociatedAnimals == null)
                {
                    ex = new Exception("Associated animals object is null after animal selection when recording pregnancy diagnosis.");
                }
                else
                {
                    ex = new Exception("No associated animals after animal selection when recording pregnancy diagnosis.");
                }
                ex.Data["CurrentHerd"] = _session.CurrentHerd?.AnimalGroupBPNumber;
                ex.Data["CurrentEventBatchCount"] = _session.CurrentEventBatch?.Events?.Count;
                LogHelper.Error("PregnancyDiagnosisDiagnosisViewModel", ex);
                return false;
            }
            return true;
        }

        public override void AddEventToBatch()
        {
            // The assessor set before the base call is written back onto Event after it, whatever
            // the base call does to the event data.
            var currentAssessor = Event.Data.Assessor;
            base.AddEventToBatch();
            Event.Data.Assessor = currentAssessor;
        }

        public void UpdateValidation(bool force = false)
        {
            Validate(force);
            ValidationChanged?.Invoke(this, ValidationMessage);
        }

        private void Validate(bool force)
        {
            // Forcing turns validation on for the rest of the view model's life.
            if (force) _shouldValidate = true;

            if (!AgeEntered)
            {
                ValidationMessage = "";
                return;
            }

            // For example, typing "30" in days passes through "3". That is 3 days, below 21, so no
            // message is shown while the user is still typing.
            _shouldValidate = _shouldValidate || AgeInDays >= MIN_AGE_DAYS;

            if (!_shouldValidate)
            {
                ValidationMessage = "";
                return;
            }

            bool isWeek = AgeUnit == PregnancyDiagnosisInterval.Week;
            string unitLabel = AgeUnit.ToString().ToLower();

            // For example, 44 weeks is 308 days, which is over 302, and gives "Age must be at most
            // 43 weeks". The unit label is the enum name lowercased with an "s" added.
            if (AgeInDays > MAX_AGE_DAYS)
            {
                int maxAge = isWeek ? MAX_AGE_WEEKS : MAX_AGE_DAYS;
                ValidationMessage = $"Age must be at most {maxAge} {unitLabel}s";
                return;
            }
            if (AgeInDays < MIN_AGE_DAYS)
            {
                int minAge = isWeek ? MIN_AGE_WEEKS : MIN_AGE_DAYS;
                ValidationMessage = $"Age must be at least {minAge} {unitLabel}s";
                return;
            }
            else
            {
                ValidationMessage = "";
            }
        }

        private void LoadPreviousMatings()
        {
            // Looks back 302 days from the event date, the longest valid foetus age.
            DateTime minMatingDate = Event.EventDate.AddDays(-MAX_AGE_DAYS);
            DateTime maxMatingDate = Event.EventDate;

            var matings = _dataContext.Matings.GetPreviousMatingsForAnimal(Event.AssociatedAnimals.First().AnimalKey,
                                                    minMatingDate, maxMatingDate);

            var groups = new Dictionary<string, List<PreviousMatingRowModel>>();

            // Mating types without a mapping fall under an empty key. That key is not in the group
            // order, so those matings are dropped.
            var matingsDict = matings
                .GroupBy(m => GroupMap(m.MatingType))
                .ToDictionary(g => g.Key, g => g.ToList());

            foreach (var groupName in _previousMatingGroupOrder)
            {
                if (matingsDict.ContainsKey(groupName))
                {
                    groups.Add(groupName, new List<PreviousMatingRowModel>());
                    var rows = new List<PreviousMatingRowModel>();
                    var eventDate = Event.EventDate.ToLocalTime();
                    if (groupName != RunWithBullLabel)
                    {
                        foreach (var mating in matingsDict[groupName])
                        {
                            // StartDays is the number of whole days from the mating to the event
                            // date. Matings less than 21 days before the event are disabled. Only
                            // the last three rows are kept, in the order the query returned them;
                            // when there are fewer than three, the negative skip keeps all of
                            // them.
                            var startDifference = eventDate.Subtract(mating.MatingDate.Value).Days;
                            rows.Add(new PreviousMatingRowModel { StartDays = startDifference, Disabled = (startDifference < MIN_AGE_DAYS) });
                        }

                        groups[groupName] = rows.Skip(rows.Count - 3).ToList();
                  }
                  else
                  {
                      List<Mating> runWithBullMatings = matingsDict[groupName];
                      // Each start-run-with-bull entry is paired with the entry after it as the
                      // period's end. EndDays is 0 when that end falls after the event date. For
                      // example, a start 100 days before the event and a next entry 40 days before
                      // give StartDays 100 and EndDays 40.
                      for (int i = 0; i < runWithBullMatings.Count - 1; i++)
                      {
                          if (runWithBullMatings[i].MatingType == MatingType.StartRunWithBull)
                          {
                              var endPeriod = runWithBullMatings[i + 1].MatingDate.Value;
                              rows.Add(new PreviousMatingRowModel()
                              {
                                  StartDays = eventDate.Subtract(runWithBullMatings[i].MatingDate.Value).Days,
                                  EndDays = endPeriod > eventDate ? 0 : eventDate.Subtract(endPeriod).Days,
                                  Disabled = true
                              });
                          }
                      }
                      // A final start with nothing after it is treated as a period ending 120 days
                      // later. Only the last two run-with-bull rows are kept.
                      var lastBullStart = runWithBullMatings.Last();
                      if (lastBullStart.MatingType == MatingType.StartRunWithBull)
                      {
                          var endPeriod = lastBullStart.MatingDate.Value.AddDays(120);
                          rows.Add(new PreviousMatingRowModel()
                          {
                              StartDays = eventDate.Subtract(lastBullStart.MatingDate.Value).Days,
                              EndDays = endPeriod > eventDate ? 0 : eventDate.Subtract(endPeriod).Days,
                              Disabled = true
                          });
                      }
                        groups[groupName] = rows.Skip(rows.Count - 2).ToList();
                   }
                }
            }

            PreviousMatingGroups = groups;
            // Lists only the groups that have rows, in the fixed display order.
            PreviousMatingGroupOrder = _previousMatingGroupOrder.Where(g => PreviousMatingGroups.ContainsKey(g)).ToList();
        }

        /// <summary>
        /// Does not revalidate or raise ValidationChanged.
        /// </summary>
        public void ClearAge()
        {
            _age = null;
        }

        private string GroupMap(MatingType type)
        {
            switch (type)
            {
                case MatingType.ArtificialMatingByTech:
                case MatingType.ArtificialMatingDIY:
                case MatingType.ArtificialMatingABDocket:
                case MatingType.ArtificialMatingNoDocket:
                    return ArtificialInseminationLabel;
                case MatingType.NaturalMating:
                    return NaturalMatingLabel;
                case MatingType.StartRunWithBull:
                case MatingType.FinishRunWithBull:
                    return RunWithBullLabel;
                default:
                    return string.Empty;
            }
        }

        public void UpdateEvent()
        {
            Event.Data.Diagnosis = Diagnosis;
            // Any diagnosis other than Pregnant clears age, unit and foetal count.
            if (Diagnosis != Domain.PregnancyDiagnosis.Pregnant)
            {
                Event.Data.Age = null;
                Event.Data.AgeUnit = null;
                Event.Data.FoetalCount = null;
            }
            else
            {
                // The unit is stored only when an age was entered. The foetal count is kept only
                // when it is not NotSpecified and either the RecordFoetalCount setting is on or a
                // holding pen is being edited.
                Event.Data.AgeUnit = AgeEntered ? (PregnancyDiagnosisInterval?)AgeUnit : null;
                Event.Data.Age = _age;
                if (
                        (_settings.RecordFoetalCount && FoetalCount != PregnancyDiagnosisFoetalCount.NotSpecified)
                        ||
                        (IsEditingHoldingPen && FoetalCount != PregnancyDiagnosisFoetalCount.NotSpecified)
                )
                {
                    Event.Data.FoetalCount = FoetalCount;
                }
                else
                {
                    Event.Data.FoetalCount = null;
                }
            }
        }

        public void UpdateHoldingPenEvent()
        {
           Event.UpdateData();

           // Values are copied only when the batch's first event is a pregnancy diagnosis event;
           // otherwise nothing is copied.
           if(_session.CurrentEventBatch.Events.First() is PregnancyDiagnosisEvent singleEvent){
              singleEvent.Data.Diagnosis = Event.Data.Diagnosis;
              singleEvent.Data.Age = Event.Data.Age;
              singleEvent.Data.AgeUnit = Event.Data.AgeUnit;
              singleEvent.Data.FoetalCount = Event.Data.FoetalCount;
            }
        }

    }
}
