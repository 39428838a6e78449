using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The summary of a mating (DIY or natural) of one or more cows: shows what was recorded and saves it.</summary>
    public class MatingEventSummaryViewModel : AnimalEventStepBaseViewModel<MatingEvent>
    {
        public MatingEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public bool IsEventDirty { get; private set; }

        public bool IsEventFromHerdAudit => _settings.PreviousSection == MindaSection.HerdAudit;

        private bool IsEventFromLookup => _settings.PreviousSection == MindaSection.Lookup;

        #region Display

        public string Title => "Summary";

        public EventType EventType => Event.EventType;

        public string EventDate => Event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();

        public string CowDisplay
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

        public string ProductDisplay => Event.Data.Product?.Description() ?? TapToRecordText;

        public string SemenBatchDisplay => string.IsNullOrEmpty(Event.Data.SemenBatchCode) ? TapToRecordText : Event.Data.SemenBatchCode;

        public string BullCodeDisplay => Event.Data.BullCode?.ToString() ?? TapToRecordText;

        public string BullBirthIdDisplay => string.IsNullOrEmpty(Event.Data.BullDisplayId) ? TapToRecordText : Event.Data.BullDisplayId;

        /// <summary>The warnings of the cows (mated or on heat lately, contract cows), one line each.</summary>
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
                    .Select(x => $"{x.AnimalDisplayID}: {x.Warnings.Replace(Environment.NewLine, ", ")}"));
            }
        }

        public string AnimalAnalyticsLabel => "Animal";

        public string DateAnalyticsLabel => "Date";

        public string ProductAnalyticsLabel => "Product";

        public string BatchAnalyticsLabel => "Batch";

        public string BullAnalyticsLabel => "Bull";

        public string DeleteLabel => "Delete this mating";

        #endregion

        #region Saving

        public void CompleteEvent()
        {
            if (Event == null || Event.AssociatedAnimals?.Any() != true)
            {
                return;
            }

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Mating, "Event animal count", Event.AssociatedAnimals.Count.ToString());

            Event.UpdateData();
            _dataContext.AnimalEvents.CompleteEvent(Event);
            Event = null;

            if (IsEventFromHerdAudit)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"{EventCategory.Mating}", "finish");
            }
            else if (IsEventFromLookup && _session.AddEventStatus != AddEventStatus.None)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, $"{EventCategory.Mating}", "finish");
            }
            else
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Mating, "finish");
            }

            ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.Mating);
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
                var originalEvent = _session.CurrentEditHoldingPenEvent.ToAnimalEvent<MatingEvent>(_session.HoldingPenReferenceData);

                return Event.EventDate.Ticks != originalEvent.EventDate.Ticks
                    || Event.DataRaw != originalEvent.DataRaw
                    || !Event.AssociatedAnimals.Select(a => a.AnimalKey).SequenceEqual(originalEvent.AssociatedAnimals.Select(a => a.AnimalKey));
            }

            return _dataContext.AnimalEvents.IsUnsentEventDirty(Event);
        }

        public void UpdateUnsentEvent()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Mating, "Event animal count", Event.AssociatedAnimals.Count.ToString());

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
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "Mating edit", fieldEdited);
                return;
            }

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Mating, "Summary edit", fieldEdited);
        }

        public DialogContent DeleteConfirmationDialog => new DialogContent
        {
            Title = "Delete mating",
            Message = "Are you sure you want to delete this mating?",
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
