using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The summary of a heat of one or more animals: shows what was recorded and saves it.</summary>
    public class HeatEventSummaryViewModel : AnimalEventStepBaseViewModel<HeatEvent>
    {
        public HeatEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public bool IsEventDirty { get; private set; }

        public bool IsEventFromHerdAudit => _settings.PreviousSection == MindaSection.HerdAudit;

        private bool IsEventFromLookup => _settings.PreviousSection == MindaSection.Lookup;

        #region Display

        public string Title => "Summary";

        public string DateLabel => "Date";

        public string DateDisplay => Event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();

        public string AnimalLabel => "Animal";

        public string AnimalDisplay
        {
            get
            {
                switch (Event.AssociatedAnimals?.Count ?? 0)
                {
                    case 0:
                        return TapToRecordText;
                    case 1:
                        return Event.AssociatedAnimals[0].AnimalDisplayID;
                    default:
                        return $"{Event.AssociatedAnimals.Count} animals";
                }
            }
        }

        /// <summary>The warnings of the animals (on heat lately), one line each.</summary>
        public string Warnings
        {
            get
            {
                var animals = Event.AssociatedAnimals ?? new List<AssociatedCow>();
                if (animals.Count == 1)
                {
                    return animals[0].Warnings;
                }

                return string.Join(Environment.NewLine, animals
                    .Where(x => !string.IsNullOrEmpty(x.Warnings))
                    .Select(x => $"{x.AnimalDisplayID}: {x.Warnings}"));
            }
        }

        public string DeleteLabel => "Delete this heat";

        #endregion

        #region Saving

        public void CompleteEvent()
        {
            if (Event == null || Event.AssociatedAnimals?.Any() != true)
            {
                return;
            }

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Heat, "Event animal count", Event.AssociatedAnimals.Count.ToString());

            Event.UpdateData();
            _dataContext.AnimalEvents.CompleteEvent(Event);

            // Heats added from wearables carry the wearable event's id: those wearable events are now dealt with.
            _dataContext.WearableEvents.SetEventStatus(Event.AssociatedAnimals.Select(x => x.Id), WearableEventStatus.Processed);
            Event = null;

            if (IsEventFromHerdAudit)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"{EventCategory.Heat}", "finish");
            }
            else if (IsEventFromLookup && _session.AddEventStatus != AddEventStatus.None)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, $"{EventCategory.Heat}", "finish");
            }
            else
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Heat, "finish");
            }

            ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.Heat);
        }

        #endregion

        #region Editing

        public void CheckIfUnsentEventIsDirty()
        {
            IsEventDirty = (!IsEditingHoldingPen && IsEventDirty) || IsUnsentEventDirty();
        }

        private bool IsUnsentEventDirty()
        {
            Event.UpdateData();
            if (_session.CurrentEditHoldingPenEvent != null)
            {
                var originalEvent = _session.CurrentEditHoldingPenEvent.ToAnimalEvent<HeatEvent>(_session.HoldingPenReferenceData);

                return Event.EventDate.Ticks != originalEvent.EventDate.Ticks
                    || !Event.AssociatedAnimals.Select(a => a.AnimalKey).SequenceEqual(originalEvent.AssociatedAnimals.Select(a => a.AnimalKey));
            }

            return _dataContext.AnimalEvents.IsUnsentEventDirty(Event);
        }

        public void UpdateUnsentEvent()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Heat, "Event animal count", Event.AssociatedAnimals.Count.ToString());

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
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Heat, "Summary edit", fieldEdited);
        }

        public void TrackHoldingPenEdit(string fieldEdited)
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "Heat edit", fieldEdited);
        }

        public DialogContent DeleteConfirmationDialog => new DialogContent
        {
            Title = "Delete heat",
            Message = "Are you sure you want to delete this heat?",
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

        #endregion
    }
}
