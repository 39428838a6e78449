using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>A cow of the high SCC list: her latest qualifying somatic cell count, ticked for treatment or not.</summary>
    public class HighSccAnimalModel
    {
        public int AnimalKey { get; set; }
        public string AnimalDisplay { get; set; }
        public LookupScope Scope { get; set; }
        public int SomaticCellCount { get; set; }
        public string SomaticCellCountDisplay => $"{SomaticCellCount:N0}";
        public bool Selected { get; set; }
        internal Animal Animal { get; set; }
    }

    /// <summary>
    /// The high SCC section: the cows with the highest somatic cell counts at the latest herd test, from which
    /// the farmer ticks the ones to treat and starts a health treatment for them.
    /// </summary>
    public class HighSccViewModel
    {
        public const int HerdPercentage = 10;
        public const int MaximumAnimals = 30;

        private readonly DataContext _dataContext;

        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        public HighSccViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
        }

        public List<HighSccAnimalModel> HighSccAnimals { get; private set; } = new List<HighSccAnimalModel>();

        public bool HasLoadedAnimals { get; private set; }

        public bool HasAnyAnimals => HighSccAnimals.Any();

        public bool SyncRequired { get; private set; }

        public int AnimalsSelected => HighSccAnimals.Count(x => x.Selected);

        public string Header => $"Highest SCC cows (top {HerdPercentage}% of the herd)";

        public string HerdTestDateDisplay => _session.CurrentHerd?.LatestHerdTestDate?.ToLocalTime().GetDateTheWayEliLikesIt() ?? string.Empty;

        public string SccRangeDisplay => HasAnyAnimals
            ? $"{HighSccAnimals.Min(x => x.SomaticCellCount):N0} - {HighSccAnimals.Max(x => x.SomaticCellCount):N0}"
            : string.Empty;

        public string TreatButtonText => AnimalsSelected == 0 ? "Treat" : $"Treat {AnimalsSelected} animal{(AnimalsSelected == 1 ? string.Empty : "s")}";

        /// <summary>Loads the list; the ticks are kept unless a flow has just finished (then every cow starts unticked).</summary>
        public void LoadAnimals(bool lastFlowCompleted)
        {
            var herd = _session.CurrentHerd;
            if (herd == null)
            {
                HighSccAnimals = new List<HighSccAnimalModel>();
                HasLoadedAnimals = true;
                return;
            }

            SyncRequired = !_dataContext.LastSyncStatus.HasSyncedFeature(herd.AnimalGroupBPNumber, SyncFeature.HerdTestPerformedInHerdMarker);

            var selected = lastFlowCompleted ? new HashSet<int>() : HighSccAnimals.Where(x => x.Selected).Select(x => x.AnimalKey).ToHashSet();
            var earliestTest = herd.LatestHerdTestDate?.AddDays(-7);

            HighSccAnimals = _dataContext.Animals.GetHighSccAnimals(herd.AnimalGroupBPNumber, HerdPercentage, MaximumAnimals)
                .Select(animal => new HighSccAnimalModel
                {
                    AnimalKey = animal.AnimalKey,
                    AnimalDisplay = animal.PrimaryIdentifier,
                    Scope = animal.PrimaryScope,
                    SomaticCellCount = (animal.LatestIsForCurrentHerd && animal.LatestHerdTestDate >= earliestTest && animal.LatestSomaticCellCount >= animal.SccThreshold
                        ? animal.LatestSomaticCellCount
                        : animal.PreviousSomaticCellCount) ?? 0,
                    Selected = selected.Contains(animal.AnimalKey),
                    Animal = animal
                })
                .ToList();

            HasLoadedAnimals = true;
        }

        /// <summary>Starts a health treatment with one event per ticked cow, ready for the diagnosis and treatment steps.</summary>
        public void StartTreatment()
        {
            var herd = _session.CurrentHerd;
            var eventDate = DateTime.Now.ToUniversalTime();

            var template = NewHealthEvent(herd, eventDate);
            _session.CurrentEvent = template;
            _session.CurrentEventBatch = new EventBatch();

            // Each event's data is made here, as the group's treatment makes it: the batch is saved on another thread.
            var events = HighSccAnimals.Where(x => x.Selected).Select(x =>
            {
                var healthEvent = HealthEvent.CopyFrom(template);
                healthEvent.AssociatedAnimals.Add(new AssociatedCow(x.Animal) { Id = Guid.NewGuid(), EventID = healthEvent.Id });
                healthEvent.UpdateData();
                return healthEvent;
            }).ToList();

            _session.CurrentEventBatch.AddEvents(events);
        }

        private static HealthEvent NewHealthEvent(Herd herd, DateTime eventDate)
        {
            return new HealthEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = eventDate,
                EventType = EventType.HealthRecord,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = herd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()
            };
        }
    }
}
