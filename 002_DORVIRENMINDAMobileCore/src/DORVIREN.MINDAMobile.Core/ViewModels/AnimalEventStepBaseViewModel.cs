/*
 * Shared base for the view models of the steps that capture one kind of animal event, where T is
 * that event type. The event being captured, the batch it joins and the add-event status all live
 * on the session, so every step using that session sees the same state. A step fills Event, and
 * then AddEventToBatch moves it into the session batch and starts a fresh event of the same type
 * and date. The reset helpers choose which app section to show and which add-event status to leave
 * after an event is deleted or completed.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class AnimalEventStepBaseViewModel <T>  where T : AnimalEvent, new()

    {

        /// <summary>
        /// The session is resolved from the container on every read rather than stored, so it
        /// follows whatever session is registered at that moment.
        /// </summary>
        protected ApplicationSession _session => IoC.Get<ApplicationSession>();

        public readonly string TapToRecordText = "Tap to record";

        protected DataContext _dataContext;

        protected ApplicationSettings _settings;

        public AnimalEventStepBaseViewModel(DataContext dataContext, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            _settings = settings;
        }

        public bool IsEditingHoldingPen => _session.CurrentEditHoldingPenEvent != null;

        public virtual T Event
        {
            // The as cast yields null when the session's current event is of another type, so
            // callers must allow for a null Event.
            get => _session.CurrentEvent as T;
            set => _session.CurrentEvent = value;
        }

        /// <summary>
        /// Both batch-derived properties are computed from the session, so they are kept out of
        /// JSON serialisation of the view model.
        /// </summary>
        [JsonIgnore]
        public virtual T FirstBatchEvent
        {
            get => _session.CurrentEventBatch.Events.FirstOrDefault() as T;
            
        }

        [JsonIgnore]
        public virtual T BatchEventWithData
        {
            // Falls back to the current event when the batch has no first event of type T.
            get => FirstBatchEvent ?? Event;

        }

        public bool EventHasOneAnimal() {
            // True only for exactly one animal; a null event, a null list or an empty list all
            // give false.
            return Event?.AssociatedAnimals?.Any() == true && Event.AssociatedAnimals.Count == 1;
        }

        public virtual void AddEventToBatch()
        {
            if (_session.CurrentEventBatch == null)
            {
                _session.CurrentEventBatch = new EventBatch();
            }

            List<T> batchEvents = _session.CurrentEventBatch.GetEventsAsType<T>();
            if (Event?.AssociatedAnimals?.Any() == true)
            {
                Event.CreatedDate = DateTime.Now;

                // Keeps one editable event per animal, matching on the first associated animal
                // only: if the batch holds an editable event for key 42 and the current event's
                // first animal is 42, the old one is removed first.
                T previouslyAddedEvent = batchEvents
                        .FirstOrDefault(e => e.AssociatedAnimals.First().AnimalKey == Event.AssociatedAnimals.First().AnimalKey && e.Status.IsEditable());
                if (previouslyAddedEvent != null)
                {
                    _session.CurrentEventBatch.Events.Remove(previouslyAddedEvent);
                }

                _session.CurrentEventBatch.AddEvent(Event, IsEditingHoldingPen);
            }
            else
            {
                var ex = new Exception("Adding event to batch with no associated animals");
                ex.Data["EventType"] = Event.EventType.Description();
                LogHelper.Error(nameof(AnimalEventStepBaseViewModel<T>), ex);
            }

            // This runs whether or not the event was added, and starts the next capture with a new
            // Id, the same date and type, ready-for-upload status and an empty animal list.
            Event = new T()
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = Event.EventDate,
                EventType = Event.EventType,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()//populated during select animals step
            };

        }

        public virtual void RemoveCurrentSavedBatch(DeleteType type = DeleteType.Soft)
        {
            // A soft delete touches only the current batch and returns; a hard delete also removes
            // every batch listed in RecoveredBatchIds.
            if (type == DeleteType.Soft)
            {
                _dataContext.EventBatches.SoftDelete(_session.CurrentEventBatch.Id);
                return;
            }

            _dataContext.EventBatches.Delete(_session.CurrentEventBatch.Id);

            foreach (Guid eventBatchId in _session.CurrentEventBatch.RecoveredBatchIds)
            {
                _dataContext.EventBatches.Delete(eventBatchId);
            }

        }

        public enum DeleteType
        {
            Soft,
            Hard
        }
        /// <summary>
        /// The event was captured from 'Add Event' activity. The behaviour post event capture should no longer be be returning back to lookup.
        /// </summary>
        protected void ResetAddEventFromPreviousActivityOnDeleteEvent()
        {
            // Acts only while an add-event flow is active; returning to herd audit clears the
            // status, while any other origin goes to Lookup.
            if (_session.AddEventStatus == AddEventStatus.Create ||
                _session.AddEventStatus == AddEventStatus.CreateSuccesiveEvent)
            {
                    if (_settings.PreviousSection == MindaSection.HerdAudit)
                    {
                        _settings.CurrentSection = MindaSection.HerdAudit;
                        _session.AddEventStatus = AddEventStatus.None;
                    }
                    else
                    {
                        _settings.CurrentSection = MindaSection.Lookup;
                        //user confirmed events that were opened by add event should be deleted
                        _session.AddEventStatus = AddEventStatus.Delete;
                    }
            }
        }
        /// <summary>
        /// If event is being created from herd audit 'Add Event', ensure to reset the add event status back to none, 
        /// then go back to herd audit screen with the event deleted.
        /// </summary>
        protected void ResetAddEventFromPreviousActivityOnDeleteEventForHerdAudit()
        {
            if (_session.AddEventStatus == AddEventStatus.Create ||
                _session.AddEventStatus == AddEventStatus.CreateSuccesiveEvent)
            {
                // This always lands on the Health section with Lookup as the previous section, and
                // it also clears the stored animal key.
                _settings.PreviousSection = MindaSection.Lookup;
                _settings.CurrentSection = MindaSection.Health;
                _session.AddEventStatus = AddEventStatus.None;
                _session.AddEventAnimalKey = null;
            }
        }

        protected void ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection mindaSection, bool resetLookupAnimalKey = true)
        {
            if (_session.AddEventStatus == AddEventStatus.Create ||
                            _session.AddEventStatus == AddEventStatus.CreateSuccesiveEvent)
            {
                if (resetLookupAnimalKey)
                {
                    _session.AddEventAnimalKey = null;
                }

                // Passing false keeps the animal key and sets the status to CreateSuccesiveEvent,
                // so the next capture continues for the same animal; passing true clears both.
                _session.AddEventStatus = resetLookupAnimalKey ? AddEventStatus.None : AddEventStatus.CreateSuccesiveEvent;
                

                // A flow started from herd audit returns there; otherwise the caller's section is
                // shown.
                if (_settings.PreviousSection == MindaSection.HerdAudit)
                {
                    _settings.CurrentSection = _settings.PreviousSection;
                }
                else
                {
                    _settings.CurrentSection = mindaSection;
                }
            }
        }

    }
}
