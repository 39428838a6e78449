/*
 * Drives the Add event screen for one animal. It lists the event types the user may pick, then
 * builds a new event of the chosen type. That event, the animal key and the target section go into
 * the shared session and settings, ready for the event workflow. The session comes from the IoC
 * container on each access, while the settings and the data context are passed in. The clearing
 * methods undo this state when the flow ends, and ClearEventFromAddEvent must reset sections
 * before it overwrites PreviousSection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.Events;

namespace DORVIREN.MINDAMobile.Core.ViewModels.Lookup
{
    public class AddEventViewModel
    {
        #region Public props

        public static string Title => "Add event";

        public bool IsEventFromHerdAudit => _settings.PreviousSection == MindaSection.HerdAudit;

        public List<AddEventType> EventTypeList
        {
            get
            {
                var enumValues = EnumUtil.ToList<AddEventType>();

                // NaitMovement is hidden unless the session's NaitEnrolled flag is set; every
                // other type is always kept.
                var filterEventTypes = enumValues.Where(AddEventType =>
                {
                    if (_session.NaitEnrolled)
                        return true;

                    if (AddEventType == AddEventType.NaitMovement)
                        return false;

                    return true;
                }).ToList();

                // Sorted by the enum descriptions, that is by the text shown, not by enum value.
                return filterEventTypes.OrderBy(type => EnumUtil.GetDescription(type)).ToList();
            }
        }
        #endregion  Public props

        private readonly DataContext _dataContext;
        /// <summary>
        /// Resolved from the IoC container on each use; this view model holds no session reference
        /// of its own.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();
        private ApplicationSettings _settings;

        public Herd CurrentHerd => _session.CurrentHerd;

        #region Constructor

        public AddEventViewModel(ApplicationSettings settings, DataContext dataContext)
        {
            _settings = settings;
            _dataContext = dataContext;
        }

        #endregion

        #region public methods
        public void SelectEventType(AddEventType eventType)
        {
            // A null key becomes 0, and like any non-positive key it ends the method before any
            // session state is touched.
            var animalKey = _session.AddEventAnimalKey.GetValueOrDefault();

            if (animalKey <= 0)
                return;

            // Set before the animal lookup and the switch, so it stays Create even when a case
            // below returns early for a null animal.
            _session.AddEventStatus = AddEventStatus.Create;

            // Only the HealthRecord and DryOff cases use this record, and they stop if it is null.
            // The other cases pass on the session key without loading anything.
            var animal = _dataContext.Animals.Get(animalKey, true, true);

            switch (eventType)
            {
                case AddEventType.HealthRecord:
                    var healthEvent = CreateAnimalEvent<HealthEvent>(EventType.HealthRecord);
                    if (animal == null)
                        return;

                    healthEvent.AssociatedAnimals = new List<AssociatedCow>
                    {
                        new AssociatedCow(animal)
                            {
                                Id = Guid.NewGuid(), EventID = healthEvent.Id
                            }
                    };
                    // The key passed on comes from the loaded animal record, not from the session
                    // key read above.
                    InitaliseLookupSessionValues(healthEvent, healthEvent.AssociatedAnimals.FirstOrDefault().AnimalKey, MindaSection.Health, true);
                    break;

                case AddEventType.PregnancyDiagnosis:
                    var pregnancyDiagnosis = CreateAnimalEvent<PregnancyDiagnosisEvent>(EventType.PregnancyDiagnosis);
                    InitaliseLookupSessionValues(pregnancyDiagnosis, animalKey, MindaSection.PregnancyDiagnosis, true);
                    break;

                case AddEventType.Calving:
                    var calvingEvent = CreateAnimalEvent<CalvingEvent>(EventType.Calving);
                    _session.IsResolvingTempTag = false;
                    InitaliseLookupSessionValues(calvingEvent, animalKey, MindaSection.Calving, true);
                    break;

                case AddEventType.Mating:
                    // Built with the parameterless constructor, so none of CreateAnimalEvent's
                    // defaults (Id, dates, status, herd number, empty animal list) are set. With
                    // no batch argument, the existing CurrentEventBatch is left unchanged.
                    var matingEvent = new MatingEvent();
                    InitaliseLookupSessionValues(matingEvent, animalKey, MindaSection.Mating);
                    break;

                case AddEventType.Tag:
                    var tagEvent = CreateAnimalEvent<TagEvent>(EventType.Tag);
                    InitaliseLookupSessionValues(tagEvent, animalKey, MindaSection.Tag, true);
                    break;

                case AddEventType.DryOff:
                    var dryOffEvent = CreateAnimalEvent<DryOffEvent>(EventType.DryOff);
                    // A dry-off event carries its own HealthRecord event as Treatment, built with
                    // the same defaults.
                    dryOffEvent.Treatment = CreateAnimalEvent<HealthEvent>(EventType.HealthRecord);
                    if (animal == null)
                        return;
                    dryOffEvent.AssociatedAnimals = new List<AssociatedCow>
                    {
                        new AssociatedCow(animal)
                        {
                            Id = Guid.NewGuid(),
                            EventID = dryOffEvent.Id
                        }
                    };
                    InitaliseLookupSessionValues(dryOffEvent, animalKey, MindaSection.DryOff, true);
                    break;
                case AddEventType.Heat:
                    var heatEvent = CreateAnimalEvent<HeatEvent>(EventType.Heat);
                    InitaliseLookupSessionValues(heatEvent, animalKey, MindaSection.Heat);
                    break;

                case AddEventType.AssignEid:
                    var assignEidEvent = CreateAnimalEvent<AssignEidEvent>(EventType.AssignEid);
                    InitaliseLookupSessionValues(assignEidEvent, animalKey, MindaSection.AssignEid, true);
                    break;

                case AddEventType.Liveweight:
                    var liveweightEvent = CreateAnimalEvent<LiveweightEvent>(EventType.Liveweight);
                    InitaliseLookupSessionValues(liveweightEvent, animalKey, MindaSection.Liveweight, true);
                    break;

                case AddEventType.BodyConditionScore:
                    var bodyConditionEvent = CreateAnimalEvent<BodyConditionScoreEvent>(EventType.BodyConditionScore);
                    InitaliseLookupSessionValues(bodyConditionEvent, animalKey, MindaSection.BodyConditionScore, true);
                    break;

                case AddEventType.NaitMovement:
                    var naitMovementEvent = CreateAnimalEvent<NaitMovementEvent>(EventType.NaitMovement);
                    InitaliseLookupSessionValues(naitMovementEvent, animalKey, MindaSection.NaitMovement);
                    break;

                case AddEventType.Removal:
                    var removalEvent = CreateAnimalEvent<RemovalEvent>(EventType.Removal);
                    InitaliseLookupSessionValues(removalEvent, animalKey, MindaSection.Removal);
                    break;
            }
        }

        public void ClearReturnHomeSetting()
        {
            // Only the Lookup section clears the forced home-navigation discard flag; other
            // sections leave it as it is.
            if (_settings.CurrentSection == MindaSection.Lookup)
            {
                _session.ForceHomeNavigationDiscard = false;
            }
        }

        public void ClearEventFromAddEvent()
        {
            // This must run before PreviousSection is overwritten below. It may copy
            // PreviousSection into CurrentSection, and running it afterwards would copy Lookup
            // instead.
            ClearAddEventStatusAndSetSections();
            _session.AddEventAnimalKey = null;
            _session.CurrentEvent = null;
            _session.CurrentEventBatch = null;
            _settings.PreviousSection = MindaSection.Lookup;
        }

        /// <summary>
        /// Sections other than Lookup or HerdAudit go back to PreviousSection. For example, Calving
        /// set by SelectEventType reverts to the section held before it.
        /// </summary>
        public void ClearAddEventStatusAndSetSections()
        {
            _session.AddEventStatus = AddEventStatus.None;
            // only reset the current section if we have not already navigated to an event workflow
            if (_settings.CurrentSection != MindaSection.Lookup && _settings.CurrentSection != MindaSection.HerdAudit)
                _settings.CurrentSection = _settings.PreviousSection;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Writes the new event, the animal key and the target section into shared state. A new
        /// empty EventBatch is created only for batch events; otherwise CurrentEventBatch keeps
        /// whatever it held.
        /// </summary>
        private void InitaliseLookupSessionValues(AnimalEvent animalEvent, int animalKey, MindaSection currentSection, bool isBatchEvent = false)
        {
            _session.CurrentEvent = animalEvent;
            if (isBatchEvent)
            {
                _session.CurrentEventBatch = new EventBatch();
            }
            _session.AddEventAnimalKey = animalKey;
            _settings.CurrentSection = currentSection;
        }

        /// <summary>
        /// Gives each event a fresh Id, the local time as CreatedDate, ReadyForUpload status, the
        /// current herd's group number and an empty animal list. This needs the session's
        /// CurrentHerd to be set.
        /// </summary>
        private T CreateAnimalEvent<T>(EventType eventType) where T : AnimalEvent, new()
        {
            // EventDate is today's local midnight converted to UTC. With a UTC+12 offset, local
            // 00:00 becomes 12:00 UTC on the previous day.
            var animalEvent = new T
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                // set to UTC time
                EventDate = DateTime.Now.Date.ToUniversalTime(),
                EventType = eventType,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()
            };
            return animalEvent;
        }

        /// <summary>
        /// Resets the forced home-navigation saved flag whatever the current section is, unlike
        /// ClearReturnHomeSetting.
        /// </summary>
        public void ClearHomeNavigationSavedActivity()
        {
            _session.ForceHomeNavigationSaved = false;
        }

        #endregion
    }
}
