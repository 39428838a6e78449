/*
 * Drives the calving summary screen, turning the calving under way into display text and falling
 * back to TapToRecordText for anything not yet recorded. CompleteCalving stores the event as
 * either a temporary tag or a completed calving. It then logs the finish under the section the
 * user came from and clears Event. The twin and another-cow actions save through
 * SaveBeforeNextCalving, then StartCalving builds a fresh event on the same date. The editing
 * methods compare an unsent or holding pen event with its stored copy, then write or discard the
 * changes.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The summary of a calving: shows what was recorded, and saves it (a temp-tagged calf is held as a
    /// temporary tag until it is resolved), or starts a twin or the next cow's calving.
    /// </summary>
    public class CalvingSummaryViewModel : CalvingStepViewModel
    {
        public CalvingSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        /// <summary>
        /// Set only by CheckIfUnsentEventIsDirty. UpdateHoldingPenEvent writes nothing while this
        /// is false.
        /// </summary>
        public bool IsEventDirty { get; private set; }

        public bool IsEventFromHerdAudit => _settings.PreviousSection == MindaSection.HerdAudit;

        private bool IsEventFromLookup => _settings.PreviousSection == MindaSection.Lookup;

        /// <summary>Whether the herd still has temp tags to resolve.</summary>
        public bool TempTagsRemaining => _dataContext.AnimalEvents.GetTempTagCalvingEvents(_session.CurrentHerd.AnimalGroupBPNumber).Any();

        #region Display

        public string Title => "Summary";

        public string EventDate => Event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();

        /// <summary>
        /// The first associated animal is taken as the dam. With no animal, the screen prompts for
        /// one.
        /// </summary>
        public string CowDisplay => Event.AssociatedAnimals?.FirstOrDefault()?.AnimalDisplayID ?? TapToRecordText;

        public string CalfSexDisplay => Event.Data.CalfSex?.Description() ?? TapToRecordText;

        public string CalfFateDisplay => Event.Data.CalfFate?.Description() ?? TapToRecordText;

        /// <summary>A temp-tagged calf shows its temp tag in place of a birth ID.</summary>
        public bool CanEditBirthID => !Event.IsTempTag;

        public bool IsRearedFate => Event.Data.CalfFate == CalfFate.Reared;

        public bool IsNaitEnrolled => _session.NaitEnrolled;

        public string CalfIDLabel => "Calf ID";

        public string CalfIDDisplay => Event.Data.BirthId ?? TapToRecordText;

        public string TempTagIDLabel => "Temp tag ID";

        public string TempTagIDDisplay => Event.Data.TemporaryTagIdAlphanumeric ?? TapToRecordText;

        public string TagColourDisplay => Event.Data.TemporaryTagColour?.Description() ?? TapToRecordText;

        public string ProductionLabel => "Production";

        public string ProductionDisplay => Event.Data.ProductionType?.Description ?? TapToRecordText;

        public string LocationLabel => "NAIT location";

        public string LocationDisplay
        {
            get
            {
                // With no location number the prompt shows, even if a name is stored. A name is
                // shown only beside a number.
                if (Event.Data.NaitCurrentLocationNumber == null)
                {
                    return TapToRecordText;
                }

                var display = Event.Data.NaitCurrentLocationNumber.ToString();
                // For example, number 123 with name Home gives "123\nHome" on two lines, while a
                // blank name gives just "123".
                if (!string.IsNullOrWhiteSpace(Event.Data.NaitCurrentLocationName))
                {
                    display += "\n" + Event.Data.NaitCurrentLocationName;
                }
                return display;
            }
        }

        public string AssistanceLabel => "Assistance";

        public string AssistanceDisplay => Event.Data.AssistanceLevel?.Description() ?? TapToRecordText;

        public string NotesLabel => "Notes";

        public string NotesDisplay => string.IsNullOrWhiteSpace(Event.Notes) ? TapToRecordText : Event.Notes;

        public string CommentsLabel => "Comments";

        /// <summary>
        /// Each code is shown by its Description, and the descriptions are joined with a comma and
        /// a space.
        /// </summary>
        public string CommentsDisplay => Event.Data.CommentCodes.Any()
            ? string.Join(", ", Event.Data.CommentCodes.Select(x => x.Description()))
            : TapToRecordText;

        /// <summary>A reared calf of a NAIT herd is registered with NAIT by its birth ID.</summary>
        public string NaitEnrolledMessage => IsNaitEnrolled && IsRearedFate && CanEditBirthID && Event.Data.BirthId == null
            ? "A calf ID is needed to register this calf with NAIT"
            : null;

        #endregion

        #region Saving

        /// <summary>Saves the calving; <paramref name="startingAnotherCalving"/> when a twin or the next cow's calving follows.</summary>
        public void CompleteCalving(bool startingAnotherCalving)
        {
            // With no event or no dam, nothing is saved or logged and Event is left as it is.
            if (Event == null || Event.AssociatedAnimals?.Any() != true)
            {
                return;
            }

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Calving, Event.IsTempTag ? "Temp tag recorded" : "Calving recorded");

            // A temp tag is stored apart from completed calvings, to be resolved later. Only a
            // calving that is not a temp tag is completed.
            if (Event.IsTempTag)
            {
                _dataContext.AnimalEvents.SaveTemporaryTag(Event);
            }
            else
            {
                // A tag that was never uploaded has no copy on MINDA to replace, so it goes
                // straight to CompleteEvent.
                if (IsResolvingTempTag && Event.Data.TemporaryTagUploadedDate != null)
                {
                    // The calving takes the place of the temporary tag MINDA has; deleting it here has it deleted there.
                    _dataContext.AnimalEvents.Delete(Event);
                }

                _dataContext.AnimalEvents.CompleteEvent(Event);
            }

            // When another calving follows, the finish logging, the add-event reset and the
            // clearing of Event are all skipped, because StartCalving replaces Event next.
            if (startingAnotherCalving)
            {
                return;
            }

            // The finish is logged under herd audit first. It goes under lookup only while an
            // add-event is active there, and under calving otherwise.
            if (IsEventFromHerdAudit)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, $"{EventCategory.Calving}", "finish");
            }
            else if (IsEventFromLookup && _session.AddEventStatus != AddEventStatus.None)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, $"{EventCategory.Calving}", "finish");
            }
            else
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Calving, "finish");
            }

            ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.Calving);
            // Cleared after saving, so the next calving starts from a fresh event.
            Event = null;
        }

        /// <summary>Saves the calving and starts the dam's next calf, on the same date.</summary>
        public void AddTwinCalving(bool isEditingUnsent, Action finish)
        {
            // The dam and date are taken before saving, so the twin gets the same dam and date as
            // the calving just saved.
            var dam = Event.AssociatedAnimals?.FirstOrDefault();
            var eventDate = Event.EventDate;

            SaveBeforeNextCalving(isEditingUnsent, finish);
            // StartCalving copies the dam into a new AssociatedCow with its own Id, linked to the
            // new event.
            StartCalving(eventDate, dam);

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Calving, "Add twin");
        }

        /// <summary>Saves the calving and starts another cow's, on the same date.</summary>
        public void CompleteEventAndAddCalvingToAnotherCow(bool isEditingUnsent, Action finish)
        {
            var eventDate = Event.EventDate;

            SaveBeforeNextCalving(isEditingUnsent, finish);
            // No dam is passed and CurrentCalvingDam is cleared, so the expected calf details read
            // as empty until another cow is chosen.
            StartCalving(eventDate, null);
            _session.CurrentCalvingDam = null;

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Calving, "Add another cow");
        }

        private void SaveBeforeNextCalving(bool isEditingUnsent, Action finish)
        {
            // An unsent edit is updated in place, which also clears IsEditingUnsent. Otherwise
            // CompleteCalving(true) saves the calving without the finish logging or the reset.
            if (isEditingUnsent)
            {
                // The summary opened to edit a saved calving goes; the next calving starts its own workflow.
                UpdateUnsentEvent();
                finish?.Invoke();
            }
            else
            {
                CompleteCalving(true);
            }
        }

        private void StartCalving(DateTime eventDate, AssociatedCow dam)
        {
            // The new calving starts ReadyForUpload with an empty animal list. It keeps the
            // previous event date, but its created time is the local time now.
            var calving = new CalvingEvent
            {
                Id = Guid.NewGuid(),
                EventType = EventType.Calving,
                EventDate = eventDate,
                CreatedDate = DateTime.Now,
                AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                Status = EventStatus.ReadyForUpload,
                AssociatedAnimals = new List<AssociatedCow>()
            };

            if (dam != null)
            {
                calving.AssociatedAnimals.Add(new AssociatedCow(dam) { Id = Guid.NewGuid(), EventID = calving.Id });
            }

            Event = calving;
            // A calving started here is never a tag resolution, even when the one just saved was.
            _session.IsResolvingTempTag = false;
        }

        #endregion

        #region Editing

        public void CheckIfUnsentEventIsDirty()
        {
            // Outside holding pen editing, once the event is dirty it stays dirty across calls.
            // When editing a holding pen event, each call recomputes the flag from scratch.
            IsEventDirty = (!IsEditingHoldingPen && IsEventDirty) || IsUnsentEventDirty();
        }

        private bool IsUnsentEventDirty()
        {
            // Refreshes the event first, because the checks below compare its stored data.
            Event.UpdateData();
            // A holding pen edit is compared field by field with the stored holding pen event:
            // date to the tick, raw data, notes, and animal keys in order. A reordered animal list
            // therefore counts as a change.
            if (_session.CurrentEditHoldingPenEvent != null)
            {
                var originalEvent = _session.CurrentEditHoldingPenEvent.ToAnimalEvent<CalvingEvent>(_session.HoldingPenReferenceData);

                return Event.EventDate.Ticks != originalEvent.EventDate.Ticks
                    || Event.DataRaw != originalEvent.DataRaw
                    || Event.Notes != originalEvent.Notes
                    || !Event.AssociatedAnimals.Select(a => a.AnimalKey).SequenceEqual(originalEvent.AssociatedAnimals.Select(a => a.AnimalKey));
            }

            return _dataContext.AnimalEvents.IsUnsentEventDirty(Event);
        }

        public void UpdateUnsentEvent()
        {
            Event.UpdateData();
            _dataContext.AnimalEvents.UpdateUnsentEvent(Event);
            _session.IsEditingUnsent = false;
        }

        public void UpdateHoldingPenEvent()
        {
            // Nothing is written or marked for upload unless CheckIfUnsentEventIsDirty found a
            // change.
            if (!IsEventDirty)
            {
                return;
            }

            Event.UpdateData();
            _session.CurrentEditHoldingPenEvent.UpdateWithChangesFromEvent(Event);
            _session.CurrentEditHoldingPenEvent.UploadStatus = HoldingPenUploadStatus.ReadyForUpload;
            _dataContext.HoldingPen.UpdateEvent(_session.CurrentEditHoldingPenEvent);

            // The detail page batch is rebuilt from the edited event, and its first event is
            // flagged as edited on the detail page.
            _session.CurrentHoldingPenDetailBatch = new HoldingPenEventBatch(_session.CurrentEditHoldingPenEvent);
            _session.CurrentHoldingPenDetailBatch.FirstEvent.WasEditedOnDetailPage = true;
        }

        public void CancelUnsentEdit()
        {
            _dataContext.AnimalEvents.CancelUnsentEdit(Event);
            Event = null;
            _session.IsEditingUnsent = false;
        }

        public void DeleteCalving()
        {
            // Only a temp tag being resolved is deleted from storage. In any other case the event
            // is just dropped by clearing Event.
            if (IsResolvingTempTag)
            {
                _dataContext.AnimalEvents.Delete(Event);
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.TempTag, "Delete temp tag");
            }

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
            // Holding pen edits are logged under HoldingPen instead of Calving.
            if (IsEditingHoldingPen)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, "Calving edit", fieldEdited);
                return;
            }

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Calving, "Summary edit", fieldEdited);
        }

        public DialogContent DeleteConfirmationDialog => new DialogContent
        {
            Title = "Delete calving",
            Message = "Are you sure you want to delete this calving?",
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
