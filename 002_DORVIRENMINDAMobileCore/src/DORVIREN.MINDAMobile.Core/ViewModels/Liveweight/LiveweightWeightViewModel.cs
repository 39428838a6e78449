/*
 * Drives the weight-entry step for one animal. The typed text is kept as a string and parsed in
 * the invariant culture. UpdateValidation checks it against a 1 to 2000 kg range, and UpdateEvent
 * writes it to the event. Initialise must run first, to fill the text from the event and find the
 * animal's latest recorded weight for display.
 */
using System;
using System.Globalization;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The weight step of a liveweight session: the weight typed for the current animal, checked against the
    /// weights an animal can have, shown beside the animal's last recorded weight.
    /// </summary>
    public class LiveweightWeightViewModel : AnimalEventStepBaseViewModel<LiveweightEvent>
    {
        public const decimal MinimumWeight = 1m;
        public const decimal MaximumWeight = 2000m;

        private string _weight = string.Empty;
        private Liveweight _lastLiveweight;

        public LiveweightWeightViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public event EventHandler WeightChanged;

        public string Title => "Weight";

        public string Weight
        {
            get => _weight;
            set
            {
                // Null becomes empty, and WeightChanged fires on every set, even when the value
                // has not changed.
                _weight = value ?? string.Empty;
                WeightChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public WeightValidationResult ValidationResult { get; private set; }

        /// <summary>
        /// Only blocks empty input; the range check is separate, in UpdateValidation.
        /// </summary>
        public bool CanNext => !string.IsNullOrWhiteSpace(_weight);

        public bool HasLastLiveweight => _lastLiveweight != null;

        public string PreviousWeight => _lastLiveweight == null
            ? string.Empty
            : $"{_lastLiveweight.Weight:N1} kg ({_lastLiveweight.Date.ToLocalTime().GetDateTheWayEliLikesIt()})";

        public string NoLiveweightMessage => "No previous weight recorded";

        public DialogContent InvalidWeightDialog => new DialogContent
        {
            Title = "Invalid weight",
            Message = $"Enter a weight between {MinimumWeight:N0} and {MaximumWeight:N0} kg.",
            PositiveButtonText = "OK"
        };

        public void Initialise()
        {
            // A positive weight is shown with at most one decimal, for example 452.5 as "452.5"
            // and 452 as "452". A zero weight leaves the box empty.
            _weight = Event.Data.Weight > 0 ? Event.Data.Weight.ToString("0.#", CultureInfo.InvariantCulture) : string.Empty;

            var animal = Event.Data.Animal;
            var animalKey = Event.AssociatedAnimals?.FirstOrDefault()?.AnimalKey;
            // When the event's animal lacks weight history, the animal is reloaded from the store
            // by its first associated key.
            if (animal?.Liveweights == null && animalKey.HasValue)
            {
                animal = _dataContext.Animals.Get(animalKey.Value);
            }
            // The latest weight is the one with the latest date, whatever order the history is
            // stored in.
            _lastLiveweight = animal?.Liveweights?.OrderBy(x => x.Date).LastOrDefault();
        }

        public void UpdateValidation()
        {
            // A weight outside the range gets InvalidFormat just like unparseable text; for
            // example, "0.5" parses but is below 1 kg.
            ValidationResult = TryParseWeight(out var weight) && weight >= MinimumWeight && weight <= MaximumWeight
                ? WeightValidationResult.Valid
                : WeightValidationResult.InvalidFormat;
        }

        public void UpdateEvent()
        {
            // Unparseable text leaves the event's weight as it was.
            if (TryParseWeight(out var weight))
            {
                Event.Data.Weight = weight;
                Event.UpdateData();
            }
        }

        public void UpdateEditFromHoldingPen()
        {
            UpdateEvent();

            // If the batch's first event is a separate object from the current event, it gets the
            // same weight and its data is serialised again.
            if (_session.CurrentEventBatch?.Events.FirstOrDefault() is LiveweightEvent batchEvent && batchEvent != Event)
            {
                batchEvent.Data.Weight = Event.Data.Weight;
                batchEvent.UpdateData();
            }
        }

        private bool TryParseWeight(out decimal weight)
        {
            // The invariant culture means "." is the decimal separator whatever the device's
            // locale.
            return decimal.TryParse(_weight, NumberStyles.Number, CultureInfo.InvariantCulture, out weight);
        }
    }
}
