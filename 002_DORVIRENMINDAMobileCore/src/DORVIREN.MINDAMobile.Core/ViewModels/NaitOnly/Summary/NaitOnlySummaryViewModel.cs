/*
 * View-model for the summary screen of a single NAIT-only event (register, removal or feeder
 * calf). It reads the current event and its edit context from the application session and turns
 * the event's data into labelled summary rows and dialog texts. It also persists what the user
 * chooses: finishing, updating, cancelling or deleting an unsent event, or saving an edit back
 * into a holding-pen event. Dirty tracking compares the live event with the session's original
 * copy, or with a fresh conversion of the holding-pen event. Most actions end by clearing the
 * NAIT-only session state, so the event properties are not valid after those calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class NaitOnlySummaryViewModel
{
    private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlySummaryViewModel)}";
    protected DataContext _dataContext;
    protected ApplicationSettings _settings;
    /// <summary>
    /// Resolved from the IoC container on every access rather than stored, so each read sees the
    /// session's current values.
    /// </summary>
    protected ApplicationSession _session => IoC.Get<ApplicationSession>();

    public string Title => "Summary";
    public bool HasLoadedEvents { get; set; }

    public NaitOnlyType NaitOnlyType => _session.CurrentNaitOnlyEventType;
    public NaitOnlyEvent Event => _session.CurrentNaitOnlyEvent;
    public bool IsEditingHoldingPen => _session.CurrentEditHoldingPenEvent != null;
    public bool IsRecoveredBatch => _session.IsRecoveringBatch;

    /// <summary>
    /// A new list is built on each read; subclasses can override it to add, drop or reorder rows,
    /// and the Index properties below follow that order.
    /// </summary>
    public virtual List<string> SummaryList => new()
    {
        DateLabel,
        AnimalLabel,
        ProductionTypeLabel,
        NaitOnlyLocationLabel
    };

    public NaitOnlySummaryViewModel(ApplicationSettings settings, DataContext dataContext)
    {
        _settings = settings;
        _dataContext = dataContext;
    }

    public Herd CurrentHerd => _session.CurrentHerd;

    #region Display Content

    public string DeleteLabel => "Delete these NAIT events";
    public string TapToRecordText => "Tap to record";
    public string FinishToRecordText => "Finish to record";

    #region Date

    public virtual string DateLabel => "Birth date";

    public virtual string DateDisplay => GetBirthDateFromEvent();

    /// <summary>
    /// IndexOf returns -1 when a subclass's SummaryList leaves this row out.
    /// </summary>
    public int DateIndex => SummaryList.IndexOf(DateLabel);

    /// <summary>
    /// Expects Event to be the subclass that matches NaitOnlyType, because the as-cast result is
    /// used without a null check; removal events and any other type fall to "Unknown".
    /// </summary>
    string GetBirthDateFromEvent()
    {
        switch (NaitOnlyType)
        {
            case NaitOnlyType.Register:
                var registration = Event as NaitOnlyRegisterEvent;
                if (registration.Data.BirthDate.HasValue)
                {
                    // The stored birth date is converted to local time before formatting, so the
                    // date shown follows the device's time zone.
                    return registration.Data.BirthDate.Value.ToLocalTime().GetDateTheWayEliLikesIt();
                }
                else
                {
                    return "Unknown";
                }

            case NaitOnlyType.FeederCalf:
                var feederCalf = Event as NaitOnlyFeederCalfEvent;
                if (feederCalf.Data.BirthDate.HasValue)
                {
                    return feederCalf.Data.BirthDate.Value.ToLocalTime().GetDateTheWayEliLikesIt();
                }
                else
                {
                    return "Unknown";
                }

            default:
                return "Unknown";
        }
    }

    #endregion

    #region Animals

    /// <summary>
    /// The singular form is used only when editing a holding-pen event that carries exactly one
    /// EID; AnimalIndex reads this same property, so it still finds the row under either wording.
    /// </summary>
    public virtual string AnimalLabel => IsEditingHoldingPen && Event?.AssociatedEids.Count == 1 ? "Animal" : "Animals";

    public virtual string AnimalDisplay
    {
        get
        {
            // A holding-pen edit shows the first EID itself instead of a count; First() throws if
            // the event has no EIDs.
            if (IsEditingHoldingPen)
            {
                return Event.AssociatedEids.First().EID;
            }

            // Outside a holding-pen edit only the count is shown, for example three EIDs give "3
            // animals" and zero gives "0 animals".
            if (Event.AssociatedEids.Count == 1)
            {
                return "1 animal";
            }
            else
            {
                return $"{Event.AssociatedEids.Count} animals";
            }
        }
    }

    public int AnimalIndex => SummaryList.IndexOf(AnimalLabel);

    #endregion

    #region Production Type

    public string ProductionTypeLabel => "Production type";
    public string ProductionTypeDisplay => GetProductionTypeFromEvent();
    public int ProductionTypeIndex => SummaryList.IndexOf(ProductionTypeLabel);

    /// <summary>
    /// A null ProductionType and an empty description both lead to the "Tap to record" prompt, so
    /// the row invites the user to fill it in.
    /// </summary>
    string GetProductionTypeFromEvent()
    {
        switch (NaitOnlyType)
        {
            case NaitOnlyType.Register:
                var registration = Event as NaitOnlyRegisterEvent;
                // The null-conditional check covers a missing ProductionType as well as an empty
                // description.
                if (!String.IsNullOrEmpty(registration.Data.ProductionType?.Description))
                {
                    return registration.Data.ProductionType.Description.HumanReadableString();
                }
                else
                {
                    return TapToRecordText;
                }

            case NaitOnlyType.FeederCalf:
                var feederCalf = Event as NaitOnlyFeederCalfEvent;
                if (!String.IsNullOrEmpty(feederCalf.Data.ProductionType?.Description))
                {
                    return feederCalf.Data.ProductionType.Description.HumanReadableString();
                }
                else
                {
                    return TapToRecordText;
                }

            default:
                return TapToRecordText;
        }
    }

    #endregion

    #region NAIT Location

    public virtual string NaitOnlyLocationLabel => "NAIT location";

    public virtual string NaitOnlyLocationDisplay => GetNaitLocationFromEvent();

    public int NaitOnlyLocationIndex => SummaryList.IndexOf(NaitOnlyLocationLabel);

    /// <summary>
    /// All three event types with a location use the same layout: the number, then the name on a
    /// second line when one is present. For example, number 12345 with name "Home" gives
    /// "12345\nHome". A missing number shows "Finish to record" rather than the tap prompt.
    /// </summary>
    string GetNaitLocationFromEvent()
    {
        switch (NaitOnlyType)
        {
            case NaitOnlyType.Register:
                var registration = Event as NaitOnlyRegisterEvent;
                if (!registration.Data.NaitLocationNumber.HasValue)
                {
                    return FinishToRecordText;
                }

                var registerText = registration.Data.NaitLocationNumber?.ToString() ?? string.Empty;
                if (!String.IsNullOrWhiteSpace(registration.Data.NaitLocationName))
                {
                    registerText = $"{registerText}\n{registration.Data.NaitLocationName}";
                }

                return registerText;

            case NaitOnlyType.Removal:
                var removal = Event as NaitOnlyRemovalEvent;
                if (!removal.Data.NaitLocationNumber.HasValue)
                {
                    return FinishToRecordText;
                }

                var removalText = removal.Data.NaitLocationNumber?.ToString() ?? string.Empty;
                if (!String.IsNullOrWhiteSpace(removal.Data.NaitLocationName))
                {
                    removalText = $"{removalText}\n{removal.Data.NaitLocationName}";
                }

                return removalText;

            case NaitOnlyType.FeederCalf:
                var feederCalf = Event as NaitOnlyFeederCalfEvent;
                if (!feederCalf.Data.NaitLocationNumber.HasValue)
                {
                    return FinishToRecordText;
                }

                var feederText = feederCalf.Data.NaitLocationNumber?.ToString() ?? string.Empty;
                if (!String.IsNullOrWhiteSpace(feederCalf.Data.NaitLocationName))
                {
                    feederText = $"{feederText}\n{feederCalf.Data.NaitLocationName}";
                }

                return feederText;

            default:
                return TapToRecordText;
        }
    }

    #endregion

    #endregion

    #region Methods

    #region Restore Holding Pen Event

    /// <summary>
    /// Always converts the holding-pen event as a register event. When the EID sequence differs
    /// from the original, only the first current EID is passed back with the first original one to
    /// the data context.
    /// </summary>
    public virtual void RestoreHoldingPenEvent()
    {
        var original = EditHoldingPenEventHelper.ToNaitOnlyEvent<NaitOnlyRegisterEvent>(_session.CurrentEditHoldingPenEvent, _session.HoldingPenReferenceData);
        if (!Event.AssociatedEids.Select(a => a.EID).SequenceEqual(original.AssociatedEids.Select(a => a.EID)))
        {
            _dataContext.NaitOnly.RestoreAssociatedEid(Event.AssociatedEids.First(), original.AssociatedEids.First());
        }
    }

    #endregion

    #region Save Changes

    /// <summary>
    /// Does nothing unless IsEventDirty is set, so CheckIfUnsentEventIsDirty must run first.
    /// UpdateData runs before the changes are copied, so the holding-pen event receives the latest
    /// typed data.
    /// </summary>
    public void UpdateHoldingPenEvent()
    {
        if (!IsEventDirty)
        {
            return;
        }

        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitOnly, "Event animal count", Event.AssociatedEids.Count.ToString());
        Event.UpdateData();

        EditHoldingPenEventHelper.UpdateWithChangesFromNaitOnlyEvent(_session.CurrentEditHoldingPenEvent, Event);
        // Marking the edited event ReadyForUpload before it is saved is what queues the edit for
        // upload.
        _session.CurrentEditHoldingPenEvent.UploadStatus = HoldingPenUploadStatus.ReadyForUpload;

        _dataContext.HoldingPen.UpdateEvent(_session.CurrentEditHoldingPenEvent);

        // The detail batch is rebuilt around the edited event alone, and its first event is
        // flagged as edited on the detail page for the screen that shows it next.
        _session.CurrentHoldingPenDetailBatch = new HoldingPenEventBatch(_session.CurrentEditHoldingPenEvent);
        _session.CurrentHoldingPenDetailBatch.FirstEvent.WasEditedOnDetailPage = true;
    }

    /// <summary>
    /// Reports a missing source location only for a recovered batch; in normal entry a missing
    /// location returns false and is not blocked here.
    /// </summary>
    public bool IsFromNaitLocationMissing()
    {
        if (!IsRecoveredBatch)
        {
            return false;
        }

        switch (NaitOnlyType)
        {
            case NaitOnlyType.Register:
                var register = Event as NaitOnlyRegisterEvent;
                return !register.Data.NaitLocationNumber.HasValue;
            case NaitOnlyType.Removal:
                var removal = Event as NaitOnlyRemovalEvent;
                return !removal.Data.NaitLocationNumber.HasValue;
            case NaitOnlyType.FeederCalf:
                var feederCalf = Event as NaitOnlyFeederCalfEvent;
                return !feederCalf.Data.NaitLocationNumber.HasValue;
            default:
                return false;
        }
    }

    /// <summary>
    /// Set by CheckIfUnsentEventIsDirty and also settable by other code in the same assembly.
    /// </summary>
    public bool IsEventDirty { get; internal set; }

    #endregion

    #region Cancel

    public virtual string NaitMessage => "By finishing this event, you acknowledge that DORVIREN will be submitting a movement to NAIT on your behalf";

    /// <summary>
    /// The data context gets the edited event, the session's original and the recovered flag, and
    /// decides how to roll back. The session is cleared only afterwards, because Event and
    /// OriginalNaitOnlyEvent are read from it.
    /// </summary>
    public void CancelUnsentEdit()
    {
        _dataContext.NaitOnly.CancelUnsentEdit(Event, _session.OriginalNaitOnlyEvent, IsRecoveredBatch);

        _session.IsEditingUnsent = false;

        ClearNaitOnlySession();
    }

    /// <summary>
    /// The event is removed first. The separate event linked through UnsentEditId is also deleted,
    /// except when this event's status is PendingEditingUnsent.
    /// </summary>
    public void DeleteUnsentEvent()
    {
        _dataContext.NaitOnly.Delete(Event);
        if (Event.UnsentEditId.HasValue && Event.Status != EventStatus.PendingEditingUnsent)
        {
            _dataContext.NaitOnly.DeleteEvents(new List<Guid> { Event.UnsentEditId.Value });
        }

        _session.IsEditingUnsent = false;

        ClearNaitOnlySession();
    }

    /// <summary>
    /// Resets only the current event, its original copy and the recovering flag; IsEditingUnsent
    /// and the holding-pen edit event are left to the callers.
    /// </summary>
    protected void ClearNaitOnlySession()
    {
        _session.CurrentNaitOnlyEvent = null;
        _session.OriginalNaitOnlyEvent = null;
        _session.IsRecoveringBatch = false;
    }

    #endregion

    #region Delete Event

    /// <summary>
    /// The troubleshooting record is written before the delete and the session clear, because it
    /// reads the event type and EID count from the session.
    /// </summary>
    public void DeleteEvent()
    {
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitOnly, $"Delete {_session.CurrentNaitOnlyEventType.Description()}", $"{_session.CurrentNaitOnlyEvent.AssociatedEids.Count} animals");
        _dataContext.NaitOnly.Delete(_session.CurrentNaitOnlyEvent);
        ClearNaitOnlySession();
    }

    #endregion

    #region Finish Event

    /// <summary>
    /// A linked unsent edit with a different Id is deleted first. The link is then cleared and the
    /// data serialised before the update is saved, so the stored event carries no stale link.
    /// </summary>
    public void UpdateUnsentEvent()
    {
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitOnly, $"{_session.CurrentNaitOnlyEventType.Description()} event animal eid count", Event.AssociatedEids.Count.ToString());
        if (Event.UnsentEditId.HasValue && Event.UnsentEditId.Value != Event.Id)
        {
            _dataContext.NaitOnly.DeleteEvents(new List<Guid> { Event.UnsentEditId.Value });
        }

        Event.UnsentEditId = null;

        Event.UpdateData();
        _dataContext.NaitOnly.UpdateUnsentEvent(Event);

        _session.IsEditingUnsent = false;

        ClearNaitOnlySession();
    }

    /// <summary>
    /// Completes the session's current event through the data context and then clears the session,
    /// so all session reads must happen before that last call.
    /// </summary>
    public virtual void CompleteEvent()
    {
        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitOnly, $"Finish {_session.CurrentNaitOnlyEventType.Description()}", $"{_session.CurrentNaitOnlyEvent.AssociatedEids.Count} animals");
        _dataContext.NaitOnly.CompleteEvent(_session.CurrentNaitOnlyEvent);

        // Clear the "show the introduction again" flag if we got through an introduction
        if (_settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.Register, _session.CurrentHerd.AnimalGroupBPNumber))
        {
            _settings.SetShowNaitOnlyIntroductionForHerdAndDevice(_session.ShouldShowNaitOnlyRegisterIntroduction, NaitOnlyType.Register, _session.CurrentHerd.AnimalGroupBPNumber, true);
        }

        ClearNaitOnlySession();
    }

    #endregion

    #region Track Edits

    /// <summary>
    /// Outside a holding-pen edit the flag is sticky: once true it stays true even if later edits
    /// restore the original values. During a holding-pen edit it is recomputed from scratch on each
    /// call.
    /// </summary>
    public void CheckIfUnsentEventIsDirty()
    {
        IsEventDirty = (!IsEditingHoldingPen && IsEventDirty) || IsUnsentEventDirty();
    }

    /// <summary>
    /// The checks run in a fixed order. Holding-pen edits use their own comparison. An event with
    /// no original copy counts as new and is always dirty. A recovered batch is never dirty here.
    /// Otherwise the date, raw data and EID order are compared.
    /// </summary>
    public virtual bool IsUnsentEventDirty()
    {
        // Make sure the event data is up to date.
        Event.UpdateData();

        if (_session.CurrentEditHoldingPenEvent != null)
        {
            return IsHoldingPenEditDirty();
        }

        if (_session.OriginalNaitOnlyEvent == null)
        {
            return true;
        }

        if (IsRecoveredBatch)
        {
            return false;
        }

        if (_session.OriginalNaitOnlyEvent.AssociatedEids == null)
        {
            // A null EID list on the original is replaced with an empty one, because SequenceEqual
            // throws on a null source.
            _session.OriginalNaitOnlyEvent.AssociatedEids = [];
        }

        // Dates are compared in UTC, so the same instant held in different DateTime kinds still
        // matches. DataRaw holds the serialised data refreshed by UpdateData above.
        if (
            Event.EventDate.ToUniversalTime() != _session.OriginalNaitOnlyEvent.EventDate.ToUniversalTime() ||
            Event.DataRaw != _session.OriginalNaitOnlyEvent.DataRaw ||
            !Event.AssociatedEids.Select(a => a.EID).SequenceEqual(_session.OriginalNaitOnlyEvent.AssociatedEids.Select(a => a.EID))
            )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Assumes a register event on both sides. Birth dates are compared by calendar date only, and
    /// a missing date counts as DateTime.MinValue, so two missing dates are equal. EIDs must match
    /// in the same order; reordering alone makes the edit dirty.
    /// </summary>
    protected virtual bool IsHoldingPenEditDirty()
    {
        var eventData = (Event as NaitOnlyRegisterEvent);
        var originalEventData = EditHoldingPenEventHelper.ToNaitOnlyEvent<NaitOnlyRegisterEvent>(_session.CurrentEditHoldingPenEvent, _session.HoldingPenReferenceData);

        var date = DateTime.MinValue;
        var oldDate = DateTime.MinValue;

        if (eventData.Data.BirthDate.HasValue)
        {
            date = eventData.Data.BirthDate.Value.Date;
        }

        if (originalEventData.Data.BirthDate.HasValue)
        {
            oldDate = originalEventData.Data.BirthDate.Value.Date;
        }

        if (date == oldDate &&
            eventData.Data.ProductionType?.Value == originalEventData.Data.ProductionType?.Value &&
            eventData.Data.NaitLocationNumber == originalEventData.Data.NaitLocationNumber &&
            Event.AssociatedEids.Select(a => a.EID).SequenceEqual(originalEventData.AssociatedEids.Select(a => a.EID)))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Holding-pen edits are logged under the holding-pen category with the event type in the name;
    /// every other edit is logged as a NAIT-only summary edit.
    /// </summary>
    public void TrackSummaryEdit(string fieldEdited)
    {
        if (IsEditingHoldingPen)
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HoldingPen, $"{NaitOnlyType.Description()} edit", fieldEdited);
        }
        else
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitOnly, "Summary edit", fieldEdited);
        }
    }

    #endregion

    #region NAIT Destination Location

    /// <summary>
    /// Covers removal and feeder-calf events only. A missing destination prompts with "Tap to
    /// record" normally and "Finish to record" for a recovered batch. A destination number of 1
    /// shows the name alone; any other number shows the number with the name on a second line when
    /// there is one.
    /// </summary>
    protected string GetNaitDestinationFromEvent()
    {
        switch (NaitOnlyType)
        {
            case NaitOnlyType.Removal:
                var removal = Event as NaitOnlyRemovalEvent;
                if (!removal.Data.NaitDestinationLocationNumber.HasValue)
                {
                    if (!IsRecoveredBatch)
                    {
                        return TapToRecordText;
                    }
                    else
                    {
                        return FinishToRecordText;
                    }
                }

                if (removal.Data.NaitDestinationLocationNumber == 1)
                {
                    return removal.Data.NaitDestinationLocationName;
                }
                else
                {
                    var removalText = removal.Data.NaitDestinationLocationNumber?.ToString() ?? string.Empty;
                    if (!String.IsNullOrWhiteSpace(removal.Data.NaitDestinationLocationName))
                    {
                        removalText = $"{removalText}\n{removal.Data.NaitDestinationLocationName}";
                    }

                    return removalText;
                }

            case NaitOnlyType.FeederCalf:
                var feederCalf = Event as NaitOnlyFeederCalfEvent;
                if (!feederCalf.Data.NaitDestinationLocationNumber.HasValue)
                {
                    if (!IsRecoveredBatch)
                    {
                        return TapToRecordText;
                    }
                    else
                    {
                        return FinishToRecordText;
                    }
                }

                if (feederCalf.Data.NaitDestinationLocationNumber == 1)
                {
                    return feederCalf.Data.NaitDestinationLocationName;
                }
                else
                {
                    var feederCalfText = feederCalf.Data.NaitDestinationLocationNumber?.ToString() ?? string.Empty;
                    if (!String.IsNullOrWhiteSpace(feederCalf.Data.NaitDestinationLocationName))
                    {
                        feederCalfText = $"{feederCalfText}\n{feederCalf.Data.NaitDestinationLocationName}";
                    }

                    return feederCalfText;
                }

            default:
                return TapToRecordText;
        }
    }

    /// <summary>
    /// As with the source location, a destination is required only for a recovered batch. Removals
    /// need one only when culled or sold, while feeder calves always need one.
    /// </summary>
    public bool IsDestinationNaitLocationMissing()
    {
        if (!IsRecoveredBatch)
        {
            return false;
        }

        switch (NaitOnlyType)
        {
            case NaitOnlyType.Removal:
                var removal = Event as NaitOnlyRemovalEvent;
                if (removal.Data.RemovalType == RemovalType.Culled || removal.Data.RemovalType == RemovalType.Sold)
                {
                    return !removal.Data.NaitDestinationLocationNumber.HasValue;
                }
                return false;
            case NaitOnlyType.FeederCalf:
                var feederCalf = Event as NaitOnlyFeederCalfEvent;
                return !feederCalf.Data.NaitDestinationLocationNumber.HasValue;
            default:
                return false;
        }

    }

    #endregion

    #endregion

    #region Dialogs

    /// <summary>
    /// Virtual so event types other than registration can supply their own wording.
    /// </summary>
    public virtual DialogContent DeleteConfirmationDialog => new()
    {
        Title = "Delete registration",
        Message = "Are you sure you want to delete this registration?",
        PositiveButtonText = "Delete",
        NegativeButtonText = "Cancel"
    };

    public DialogContent CancelEditConfirmationDialog => new()
    {
        Title = "Discard changes",
        Message = "Are you sure you want to discard your changes?",
        PositiveButtonText = "Discard",
        NegativeButtonText = "Cancel"
    };

    public DialogContent MissingNaitLocationDialog => new()
    {
        Title = "Location not specified",
        Message = "Please choose a location for the animals before finishing the event",
        PositiveButtonText = "OK"
    };

    public DialogContent MissingDestinationNaitLocationDialog => new()
    {
        Title = "Destination not specified",
        Message = "Please choose a destination for the animals before finishing the event",
        PositiveButtonText = "OK"
    };

    /// <summary>
    /// The recovered-batch dialog texts are exposed as separate properties and then composed into
    /// the dialogs below, so they can also be read one by one.
    /// </summary>
    public string MissingNaitLocationRecoveredBatchTitle => "Location not specified";
    public string MissingNaitLocationRecoveredBatchMsg => "Please choose a location for the animals before finishing the event";
    public string MissingNaitLocationRecoveredBatchButton => "Add location";

    /// <summary>
    /// Differs from MissingNaitLocationDialog only in its button text, which offers to add the
    /// location rather than just acknowledge the message.
    /// </summary>
    public virtual DialogContent MissingNaitLocationRecoveredBatchDialog => new()
    {
        Title = MissingNaitLocationRecoveredBatchTitle,
        Message = MissingNaitLocationRecoveredBatchMsg,
        PositiveButtonText = MissingNaitLocationRecoveredBatchButton,
    };

    public string MissingNaitDestinationRecoveredBatchTitle => "Destination not specified";
    public string MissingNaitDestinationRecoveredBatchMsg => "Please choose a destination for the animals before finishing the event";
    public string MissingNaitDestinationRecoveredBatchButton => "Add destination";

    /// <summary>
    /// Like MissingNaitLocationRecoveredBatchDialog, the title, message and button come from the
    /// string properties above, so changing those changes this dialog too.
    /// </summary>
    public virtual DialogContent MissingNaitDestinationRecoveredBatchDialog => new()
    {
        Title = MissingNaitDestinationRecoveredBatchTitle,
        Message = MissingNaitDestinationRecoveredBatchMsg,
        PositiveButtonText = MissingNaitDestinationRecoveredBatchButton,
    };

    #endregion
}
