using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The summary of a tag change: the date, the animal and its new tag; finishing saves the event for upload,
    /// and "add another" saves it and starts the next tag change on the same date.
    /// </summary>
    public class TagEventSummaryViewModel : AnimalEventStepBaseViewModel<TagEvent>
    {
        public TagEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public bool IsEventDirty { get; private set; }

        public bool IsEventFromHerdAudit => _settings.PreviousSection == MindaSection.HerdAudit;

        public bool IsEventFromLookup => _settings.PreviousSection == MindaSection.Lookup;

        public string Title => "Summary";

        public string DateLabel => "Date";

        public string AnimalLabel => "Animal";

        public string TagLabel => "New tag";

        public string DeleteLabel => "Delete this tag change";

        public string DateDisplay => Event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();

        public string AnimalDisplay => Event.AssociatedAnimals.FirstOrDefault()?.AnimalDisplayID ?? TapToRecordText;

        public string TagDisplay => string.IsNullOrEmpty(Event.Data.Tag) ? TapToRecordText : Event.Data.Tag;

        public string OfficialIdLabel => string.IsNullOrEmpty(Event.AssociatedAnimals.FirstOrDefault()?.AnimalBirthId) && !string.IsNullOrEmpty(Event.AssociatedAnimals.FirstOrDefault()?.AnimalAhbId)
            ? "AHB ID"
            : "Birth ID";

        public bool ShouldShowIdRow() => !string.IsNullOrEmpty(GetDisplayIdentifier());

        public string GetDisplayIdentifier()
        {
            var animal = Event.AssociatedAnimals.FirstOrDefault();
            return Event.Data.OfficialID ?? animal?.AnimalBirthId ?? animal?.AnimalAhbId;
        }

        public void CheckIfUnsentEventIsDirty()
        {
            IsEventDirty = (!IsEditingHoldingPen && IsEventDirty) || IsUnsentEventDirty();
        }

        private bool IsUnsentEventDirty()
        {
            Event.UpdateData();

            if (IsEditingHoldingPen)
            {
                var originalEvent = _session.CurrentEditHoldingPenEvent.ToAnimalEvent<TagEvent>(_session.HoldingPenReferenceData);
                return Event.EventDate.Ticks != originalEvent.EventDate.Ticks ||
                       Event.DataRaw != originalEvent.DataRaw ||
                       !Event.AssociatedAnimals.Select(a => a.AnimalKey).SequenceEqual(originalEvent.AssociatedAnimals.Select(a => a.AnimalKey));
            }

            return _dataContext.AnimalEvents.IsUnsentEventDirty(Event);
        }

        /// <summary>Saves the tag change for upload; <paramref name="isAddingAnother"/> keeps the add-event flow on the animal screen.</summary>
        public void CompleteEvent(bool isAddingAnother)
        {
            if (Event == null || Event.AssociatedAnimals.Count == 0)
            {
                return;
            }

            Event.UpdateData();
            _dataContext.AnimalEvents.CompleteEvent(Event);
            _dataContext.AnimalEvents.AddAssociatedCows(Event.AssociatedAnimals);

            if (IsEventFromHerdAudit)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"{EventCategory.Tag}", "finish");
            }
            else if (IsEventFromLookup && _session.AddEventStatus != AddEventStatus.None)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, $"{EventCategory.Tag}", "finish");
            }
            else
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Tag, "finish");
            }

            if (!isAddingAnother)
            {
                Event = null;
                ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.Tag);
            }
            else
            {
                ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.Tag, false);
            }
        }

        public void AddAnother()
        {
            var eventDate = Event.EventDate;
            CompleteEvent(true);

            Event = new TagEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = eventDate,
                EventType = EventType.Tag,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()
            };
        }

        public void UpdateUnsentEvent()
        {
            Event.UpdateData();
            _dataContext.AnimalEvents.UpdateUnsentEvent(Event);
            _session.IsEditingUnsent = false;
        }

        public void UpdateHoldingPenEvent()
        {
            if (!IsEventDirty)
            {
                return;
            }

            Event.UpdateData();
            _session.CurrentEditHoldingPenEvent.UpdateWithChangesFromEvent(Event);
            _session.CurrentEditHoldingPenEvent.UploadStatus = HoldingPenUploadStatus.ReadyForUpload;
            _dataContext.HoldingPen.UpdateEvent(_session.CurrentEditHoldingPenEvent);

            _session.CurrentHoldingPenDetailBatch = new HoldingPenEventBatch(_session.CurrentEditHoldingPenEvent);
            _session.CurrentHoldingPenDetailBatch.FirstEvent.WasEditedOnDetailPage = true;
        }

        public void CancelUnsentEdit()
        {
            _dataContext.AnimalEvents.CancelUnsentEdit(Event);
            Event = null;
            _session.IsEditingUnsent = false;
        }

        public void DeleteEvent()
        {
            Event = null;
            ResetAddEventFromPreviousActivityOnDeleteEvent();
        }

        public void DeleteUnsentEvent()
        {
            _dataContext.AnimalEvents.Delete(Event);
            _session.IsEditingUnsent = false;
            Event = null;
        }

        public void TrackSummaryEdit(string fieldEdited)
        {
            if (IsEditingHoldingPen)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "Tag edit", fieldEdited);
                return;
            }
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Tag, "Summary edit", fieldEdited);
        }

        public DialogContent DeleteConfirmationDialog => new DialogContent
        {
            Title = "Delete tag change",
            Message = "Are you sure you want to delete this tag change?",
            PositiveButtonText = "Delete",
            NegativeButtonText = "Cancel"
        };

        public DialogContent CancelEditConfirmationDialog => new DialogContent
        {
            Title = "Discard changes",
            Message = "Are you sure you want to discard your changes?",
            PositiveButtonText = "Discard",
            NegativeButtonText = "Cancel"
        };
    }
}
