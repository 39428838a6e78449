/*
 * View model for a birth-date step that edits the session's current NAIT-only event, a Register or
 * FeederCalf event, through the nullable NaitOnlyDate, where null means "Unknown". The expected
 * order is FirstLoad, which creates an event if the session has none and defaults its birth date
 * to today, then Initialise, which copies the stored birth date into NaitOnlyDate in local time
 * and sets the picker bounds. UpdateEvent writes the date back, in UTC normally and in local time
 * when a holding pen event is being edited. CanNext and BirthDateAfterSaleDateDialog guard against
 * a feeder calf birth date falling after its sale date.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Utilities;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class NaitOnlyBirthDateViewModel : EnterEventDateViewModel
    {        
        public override string Title
        {
            get
            {
                return "Birth date";
            }
        }

        public bool HasLoadedEvents { get; set; }

        /// <summary>
        /// True while a holding pen event is edited; this switches every date conversion in the
        /// class from UTC to local time.
        /// </summary>
        private bool _isEditingHoldingPen {
            get {
                return _session.CurrentEditHoldingPenEvent != null;
            }
        }

        public DateTime? NaitOnlyDate {
            get;
            set;
        }

        public string CurrentSelectedDateText
        {
            get
            {
                if (!NaitOnlyDate.HasValue)
                {
                    return "Unknown";
                }
                return NaitOnlyDate.Value.GetDateTheWayEliLikesIt();
            }
            
        }

        public string CurrentSelectedLabelText
        {
            get
            {
                return "Currently selected:";
            }

        }

        public string BirthDateWarningMessage
        {
            get
            {
                return "- If the birth date is not specified, the animal will not be registered with lifetime traceability";
            }
        }

        /// <summary>
        /// Set by the caller; only when true do CanNext and UpdateEvent compare the birth date with
        /// the feeder calf sale date.
        /// </summary>
        public bool IsEditFromFeederSummary { get; set; }
        protected ApplicationSettings Settings { get; set; }

        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyBirthDateViewModel)}";

        public NaitOnlyBirthDateViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext)
        {
            this.Settings = settings;
        }

        public Herd CurrentHerd {
            get
            {
                return _session.CurrentHerd;
            }
        }

        /// <summary>
        /// Blocks only when all of these hold: the edit comes from the feeder summary, a date is
        /// chosen, a sale date exists, and the birth day is later than the sale day. For example, a
        /// birth on the 12th and a sale on the 10th gives false. Apart from the early returns, the
        /// current event must be a NaitOnlyFeederCalfEvent.
        /// </summary>
        public bool CanNext
        {
            get
            {
                if (!IsEditFromFeederSummary)
                {
                    // none edit, fine proceed
                    return true;
                }

                if (!NaitOnlyDate.HasValue)
                {
                    // Unknown is fine, proceed
                    return true;
                }
                var naitOnlyEvent = _session.CurrentNaitOnlyEvent as NaitOnlyFeederCalfEvent;
                if (!naitOnlyEvent.Data.SaleDate.HasValue)
                {
                    // the sale date if unknown
                    return true;
                }

                // Both sides are converted to the same kind before Date is taken, so the two day
                // boundaries match: local time for holding pen data, UTC otherwise.
                if (_isEditingHoldingPen)
                {
                    return this.NaitOnlyDate.Value.ToLocalTime().Date <= naitOnlyEvent.Data.SaleDate.Value.ToLocalTime().Date;
                }
                else
                {
                    return this.NaitOnlyDate.Value.ToUniversalTime().Date <= naitOnlyEvent.Data.SaleDate.Value.ToUniversalTime().Date;
                }
            }
        }


        /// <summary>
        /// Offers discard-and-go-home when the session forces it, or when the introduction setting
        /// is on for the current event type and the herd's BP number.
        /// </summary>
        public bool ShouldShowReturnHomeDiscard
        {
            get
            {
                if (this._session.ForceHomeNavigationDiscard)
                {
                    return true;
                }

                if (this._session.CurrentNaitOnlyEventType == NaitOnlyType.Register
                    && this.Settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.Register, this._session.CurrentHerd.AnimalGroupBPNumber))
                {
                    return true;
                }
                if (this._session.CurrentNaitOnlyEventType == NaitOnlyType.FeederCalf
                    && this.Settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.FeederCalf, this._session.CurrentHerd.AnimalGroupBPNumber))
                {
                    return true;
                }

                return false;
            }
        }


        /// <summary>
        /// Shown only outside holding-pen editing, and only when at least one associated EID is
        /// selected.
        /// </summary>
        public bool ShouldShowDiscardButton
        {
            get
            {
                if (!this._isEditingHoldingPen
                   && this._session.CurrentNaitOnlyEvent.AssociatedEids.Any())
                {
                    return this._session.CurrentNaitOnlyEvent.AssociatedEids.Where(x => x.Selected).Count() > 0;
                }
                return false;
            }
        }

        public void FirstLoad()
        {
            if (this._session.CurrentNaitOnlyEvent == null)
            {
                // Picks the event subclass from the session type; any other type gets a plain
                // NaitOnlyEvent.
                NaitOnlyEvent newEvent = _session.CurrentNaitOnlyEventType == NaitOnlyType.Register ? new NaitOnlyRegisterEvent()
                    : _session.CurrentNaitOnlyEventType == NaitOnlyType.FeederCalf ? (NaitOnlyEvent)new NaitOnlyFeederCalfEvent()
                    : new NaitOnlyEvent();
                newEvent.Id = Guid.NewGuid();
                newEvent.CreatedDate = DateTime.Now;
                newEvent.EventType = _session.CurrentNaitOnlyEventType;
                newEvent.EventDate = DateTime.Today;
                newEvent.Status = EventStatus.Pending;
                newEvent.AnimalGroupBPNumber = this.CurrentHerd.AnimalGroupBPNumber;
                newEvent.AssociatedEids = new List<NaitOnlyAssociatedEid>();
                _session.CurrentNaitOnlyEvent = newEvent;
            }

            // Runs whether the event is new or already existed. Register and FeederCalf events
            // then have their birth date reset to today, while other types keep no birth date.
            this._session.CurrentNaitOnlyEvent.UpdateData();
            switch (_session.CurrentNaitOnlyEventType)
            {
                case NaitOnlyType.Register:
                    (_session.CurrentNaitOnlyEvent as NaitOnlyRegisterEvent).Data.BirthDate = DateTime.Today;
                    return;
                case NaitOnlyType.FeederCalf:
                    (_session.CurrentNaitOnlyEvent as NaitOnlyFeederCalfEvent).Data.BirthDate = DateTime.Today;
                    return;

            }
        }

        public override void Initialise()
        {
            if (_session.CurrentNaitOnlyEvent != null)
            {
                switch (_session.CurrentNaitOnlyEventType)
                {
                    case NaitOnlyType.Register:
                        var registerEvent = _session.CurrentNaitOnlyEvent as NaitOnlyRegisterEvent;
                        // Stored dates are converted to local time for display; a null birth date
                        // stays null and shows as "Unknown".
                        this.NaitOnlyDate = registerEvent.Data.BirthDate?.ToLocalTime();
                        break;
                    case NaitOnlyType.FeederCalf:
                        var feederCalfEvent = _session.CurrentNaitOnlyEvent as NaitOnlyFeederCalfEvent;
                        this.NaitOnlyDate = feederCalfEvent.Data.BirthDate?.ToLocalTime();
                        break;
					default:
						break;
                }
            }
            else
            {
                // With no current event there is nothing to read, so the picker starts at today.
                this.NaitOnlyDate = DateTime.Today;
            }

            this.MinDate = DateTime.MinValue.ToLocalTime().Date;
            // MaxDate is the last tick of today, so any time today can be chosen but tomorrow
            // cannot. For example, today 5 March gives 5 March 23:59:59.9999999.
            this.MaxDate = DateTime.Now.Date.AddDays(1).AddTicks(-1);

        }

        public override void UpdateEvent()
        {
            switch (this._session.CurrentNaitOnlyEventType)
            {
                case NaitOnlyType.Register:
                    var registerEvent = _session.CurrentNaitOnlyEvent as NaitOnlyRegisterEvent;
                    if (!this._isEditingHoldingPen)
                    {
                        // Outside holding-pen editing the date is always stored as UTC, and null
                        // clears it.
                        registerEvent.Data.BirthDate = !NaitOnlyDate.HasValue ? default(DateTime?) : NaitOnlyDate.Value.ToUniversalTime();
                    }
                    else
                    {
                        // Holding pen data is written only when the value changed, and is kept in
                        // local time.
                        if (registerEvent.Data.BirthDate != NaitOnlyDate)
                        {
                            registerEvent.Data.BirthDate = !NaitOnlyDate.HasValue ? default(DateTime?) : NaitOnlyDate.Value.ToLocalTime();
                        }
                    }
                    registerEvent.UpdateData();
                    break;
                case NaitOnlyType.FeederCalf:
                    NaitOnlyFeederCalfEvent feederCalfEvent = _session.CurrentNaitOnlyEvent as NaitOnlyFeederCalfEvent;
                    if (!_isEditingHoldingPen)
                    {
                        feederCalfEvent.Data.BirthDate = !NaitOnlyDate.HasValue ? default(DateTime?) : NaitOnlyDate.Value.ToUniversalTime();
                        // When the edit comes from the feeder summary and the birth day now falls
                        // after the sale day, the sale date and event date are both moved to the
                        // current UTC time instead of rejecting the birth date.
                        if (IsEditFromFeederSummary)
                        {
                            if (feederCalfEvent.Data.BirthDate.HasValue &&
                                feederCalfEvent.Data.SaleDate.HasValue)
                            {
                                if (feederCalfEvent.Data.BirthDate.Value.Date > feederCalfEvent.Data.SaleDate.Value.ToUniversalTime().Date)
                                {
                                    feederCalfEvent.Data.SaleDate = DateTime.Now.ToUniversalTime();
                                    feederCalfEvent.EventDate = DateTime.Now.ToUniversalTime();
                                }
                            }
                        }
                    }
                    else
                    {
                        if (feederCalfEvent.Data.BirthDate != NaitOnlyDate)
                        {
                            feederCalfEvent.Data.BirthDate = !NaitOnlyDate.HasValue ? default(DateTime?) : NaitOnlyDate.Value.ToLocalTime();
                        }
                    }
                    feederCalfEvent.UpdateData();
                    break;
            }
            // Only unsent events edited outside a holding pen are saved here; in every other case
            // just the session object is changed.
            if (this._session.IsEditingUnsent &&
                !this._isEditingHoldingPen)
            {
                this._dataContext.NaitOnly.Update(this._session.CurrentNaitOnlyEvent);
            }
        }

        /// <summary>
        /// Unlike NaitOnlyDateIsUnknown, this does not call UpdateEvent, so the event changes only
        /// on a later UpdateEvent.
        /// </summary>
        public void NaitOnlyDateIsToday()
        {
            this.NaitOnlyDate = DateTime.Today;
        }

        /// <summary>
        /// Clears the date and writes the cleared birth date to the event at once, saving it when
        /// the event is unsent.
        /// </summary>
        public void NaitOnlyDateIsUnknown()
        {
            this.NaitOnlyDate = default(DateTime?);
            this.UpdateEvent();
        }

        /// <summary>
        /// Sets the sale date and event date to the chosen birth date so the two days are equal and
        /// CanNext passes. NaitOnlyDate must have a value here because EventDate uses .Value. The
        /// current event must be a feeder calf event.
        /// </summary>
        public void NaitOnlySaleDateIsEditedToCurrent()
        {
            NaitOnlyFeederCalfEvent feederCalfEvent = _session.CurrentNaitOnlyEvent as NaitOnlyFeederCalfEvent;
            // Holding pen data is kept in local time here as well, matching UpdateEvent.
            if (this._isEditingHoldingPen)
            {
                feederCalfEvent.Data.SaleDate = this.NaitOnlyDate?.ToLocalTime();
                feederCalfEvent.EventDate = this.NaitOnlyDate.Value.ToLocalTime();

            }
            else
            {
                feederCalfEvent.Data.SaleDate = this.NaitOnlyDate?.ToUniversalTime();
                feederCalfEvent.EventDate = this.NaitOnlyDate.Value.ToUniversalTime();
            }
            // Finishes by writing the birth date through UpdateEvent, which also saves an unsent
            // event.
            this.UpdateEvent();
        }



        /// <summary>
        /// Deletes the stored event only when it has associated EIDs; an event with none is left
        /// untouched.
        /// </summary>
        public void RemoveSavedNaitOnlyEvent()
        {
            if (this._session.CurrentNaitOnlyEvent.AssociatedEids.Count > 0)
            {
                this._dataContext.NaitOnly.Delete(this._session.CurrentNaitOnlyEvent);
            }
        }



        /// <summary>
        /// Builds the prompt offering to move the sale date to the birth date. NaitOnlyDate must
        /// have a value, because the message reads .Value.
        /// </summary>
        public DialogContent BirthDateAfterSaleDateDialog
        {
            get
            {
                return new DialogContent()
                {
                    Title = "Invalid dates",
                    Message = "The birth date cannot be after the sale date. Do you want to change the sale date to " + this.NaitOnlyDate.Value.ToLocalTime().GetDateTheWayEliLikesIt() + "?",
                    PositiveButtonText = "Change sale date",
                    NegativeButtonText = "Cancel",
                };
            }
        }
    }
}
