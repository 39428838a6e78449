/*
 * Builds the summary screen for a NAIT-only feeder-calf event, which is read from the session
 * through the base summary view model. It adds a sale date and a destination NAIT location to the
 * summary rows. It picks the NAIT message from the from/destination locations and warns when the
 * from location is not the herd's default. For holding-pen editing, it checks whether the event
 * differs from the stored original and restores the first changed EID. CompleteEvent logs,
 * completes the event, may update the per-herd introduction setting, and clears the NAIT-only
 * session last, because the earlier steps all read that session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class NaitOnlyFeederCalfSummaryViewModel : NaitOnlySummaryViewModel
    {
        #region Private variables

        readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyFeederCalfSummaryViewModel)}";

        #endregion

        #region Public properties

        NaitOnlyFeederCalfEvent _naitFeederCalfEvent => Event as NaitOnlyFeederCalfEvent;

        /// <summary>
        /// Null when no holding-pen reference data is loaded; every non-null from location then
        /// differs from it, so the PICA message shows.
        /// </summary>
        private int? _defaultNAITLocation =>  _session.HoldingPenReferenceData?.NaitDetails.DefaultNaitLocation;

        public override string NaitMessage
        {
            get
            {
                // Checked first, so destination location 1 gets the accredited-entity message even
                // when from and destination are the same.
                if (_naitFeederCalfEvent.Data.NaitDestinationLocationNumber == 1)
                {
                    return "An animal registration will be submitted to NAIT on your behalf. The NAIT send movement will not be sent to NAIT as you have selected the Accredited entity";
                }

                if (_naitFeederCalfEvent.Data.NaitLocationNumber == _naitFeederCalfEvent.Data.NaitDestinationLocationNumber)
                {
                    return "An animal registration will be submitted to NAIT on your behalf. The NAIT send movement will not be sent to NAIT as you have selected the same from & to NAIT location"; 
                }

                return base.NaitMessage;
            }
        }

        public bool ShouldShowPICAMessage
        {
            get
            {
                // A from location that is not set never triggers the message, even if the herd
                // default is also unset.
                if (_naitFeederCalfEvent.Data.NaitLocationNumber == null)
                { 
                        return false;
                }

                return (_naitFeederCalfEvent.Data.NaitLocationNumber != _defaultNAITLocation);
            }
        }

        public string PICAMessage
        {
            get
            {
                return "The NAIT number you have advised the animals are moving from is not the opted in NAIT number for your MINDA herd. Please ensure the PICA of this NAIT number has given permission for DORVIREN to notify NAIT of this movement";
            }
        }

        /// <summary>
        /// A new list is built on each read; the index properties below find their rows by label
        /// with IndexOf.
        /// </summary>
        public override List<string> SummaryList
        {
            get
            {
                return new List<string>
                {
                    DateLabel,
                    AnimalLabel,
                    ProductionTypeLabel,
                    SaleDateLabel,
                    NaitOnlyLocationLabel,
                    NaitOnlyDestinationLocationLabel
                };
            }
        }

        public string SaleDateLabel => "Sale date";

        public string SaleDateDisplay => GetSaleDateFromEvent();

        /// <summary>
        /// With distinct labels this is 3, the fourth entry; if an earlier label also read "Sale
        /// date", IndexOf would return that earlier position.
        /// </summary>
        public int SaleDateIndex => SummaryList.IndexOf(SaleDateLabel);

        string GetSaleDateFromEvent()
        {
            if (_naitFeederCalfEvent.Data.SaleDate.HasValue)
            {
                return _naitFeederCalfEvent.Data.SaleDate.Value.ToLocalTime().GetDateTheWayEliLikesIt();
            }
            
            // When no sale date is set, the prompt wording depends on whether the batch was
            // recovered.
            return IsRecoveredBatch ? FinishToRecordText : TapToRecordText;
        }

        public override string NaitOnlyLocationLabel
        {
            get
            {
                return "From NAIT location";
            }
        }

        public string NaitOnlyDestinationLocationLabel
        {
            get
            {
                return "Destination NAIT location";
            }
        }

        public string NaitOnlyDestinationLocationDisplay
        {
            get
            {
                return GetNaitDestinationFromEvent();
            }
        }

        /// <summary>
        /// With distinct labels this is 5, the last of the six summary rows.
        /// </summary>
        public int NaitOnlyDestinationLocationIndex => SummaryList.IndexOf(NaitOnlyDestinationLocationLabel);

        #endregion

        #region Constructor

        public NaitOnlyFeederCalfSummaryViewModel(ApplicationSettings settings, DataContext dataContext)
            : base (settings, dataContext)
        {
            // Reference data is loaded for the current herd's BP number when the view model is
            // created, so a herd must already be in the session.
            ReferenceDataHelper.Load(_session.CurrentHerd.AnimalGroupBPNumber, false);
        }

        #endregion

        #region Public methods

        public override void CompleteEvent()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.NaitOnly, "Finish " + _session.CurrentNaitOnlyEventType.Description(),
                                                            $"{_session.CurrentNaitOnlyEvent.AssociatedEids.Count} animals");

            this._dataContext.NaitOnly.CompleteEvent(_session.CurrentNaitOnlyEvent);

            // The introduction setting is rewritten only while it is still on for this herd and
            // device. It then takes the session's ShouldShowNaitOnlyFeederCalfIntroduction value
            // and is saved at once.
            if (_settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.FeederCalf, _session.CurrentHerd.AnimalGroupBPNumber))
            {
                _settings.SetShowNaitOnlyIntroductionForHerdAndDevice(_session.ShouldShowNaitOnlyFeederCalfIntroduction,
                    NaitOnlyType.FeederCalf, _session.CurrentHerd.AnimalGroupBPNumber, saveImmediately: true);
            }

            ClearNaitOnlySession();
        }

        /// <summary>
        /// Rebuilds the original event from the holding-pen data and compares it with the event
        /// being edited.
        /// </summary>
        protected override bool IsHoldingPenEditDirty()
        {
            var feedercalfToEdit = EditHoldingPenEventHelper.ToNaitOnlyEvent<NaitOnlyFeederCalfEvent>(_session.CurrentEditHoldingPenEvent, _session.HoldingPenReferenceData);

            // Missing dates become DateTime.MinValue on both sides, so two missing dates compare
            // equal. Set dates are compared by day only.
            var currentBirthDate = DateTime.MinValue;
            var compareBirthDate = DateTime.MinValue;

            if (_naitFeederCalfEvent.Data.BirthDate.HasValue)
            {
                currentBirthDate = _naitFeederCalfEvent.Data.BirthDate.Value.Date;
            }

            if (feedercalfToEdit.Data.BirthDate.HasValue)
            {
                compareBirthDate = feedercalfToEdit.Data.BirthDate.Value.Date;
            }
        
            var currentSaleDate = DateTime.MinValue;
            var compareSaleDate = DateTime.MinValue;

            if (_naitFeederCalfEvent.Data.SaleDate.HasValue)
            {
                currentSaleDate = _naitFeederCalfEvent.Data.SaleDate.Value.Date;
            }

            if (feedercalfToEdit.Data.SaleDate.HasValue)
            {
                compareSaleDate = feedercalfToEdit.Data.SaleDate.Value.Date;
            }

            if (currentSaleDate == compareSaleDate &&
                currentBirthDate == compareBirthDate &&
                _naitFeederCalfEvent.Data.ProductionType?.Value == feedercalfToEdit.Data.ProductionType?.Value &&
                _naitFeederCalfEvent.Data.NaitLocationNumber == feedercalfToEdit.Data.NaitLocationNumber &&
                _naitFeederCalfEvent.Data.NaitDestinationLocationNumber == feedercalfToEdit.Data.NaitDestinationLocationNumber &&
                this.Event.AssociatedEids.Select(a => a.EID).SequenceEqual(feedercalfToEdit.AssociatedEids.Select(a => a.EID)))
            {
                return false;
            }

            return true;
        }

        public override void RestoreHoldingPenEvent()
        {
            var holdingPen = EditHoldingPenEventHelper.ToNaitOnlyEvent<NaitOnlyFeederCalfEvent>(_session.CurrentEditHoldingPenEvent, _session.HoldingPenReferenceData);

            // Only the first EID of each list is passed on when the sequences differ, so both
            // lists must be non-empty, or First throws.
            if (!this.Event.AssociatedEids.Select(a => a.EID).SequenceEqual(holdingPen.AssociatedEids.Select(a => a.EID)))
            {
                this._dataContext.NaitOnly.RestoreAssociatedEid(Event.AssociatedEids.First(), holdingPen.AssociatedEids.First());
            }
        }

        #endregion

        #region Missing sale date dialog

        public bool IsSaleDateMissing => !_naitFeederCalfEvent.Data.SaleDate.HasValue;

        /// <summary>
        /// A new DialogContent is created on each read, so callers can change the one they get
        /// without affecting later reads.
        /// </summary>
        public override DialogContent DeleteConfirmationDialog => new DialogContent
        {
            Title = "Delete feeder calf event",
            Message = "Are you sure you want to delete this feeder calf event?",
            PositiveButtonText = "Delete",
            NegativeButtonText = "Cancel"
        };

        public string MissingSaleDateRecoveredBatchTitle => "Sale date not specified";

        public string MissingSaleDateRecoveredBatchMsg => "Please choose a sale date for the animals before finishing the event";

        public string MissingSaleRecoveredBatchButton => "Add sale date";

        /// <summary>
        /// Used when the sale date is missing (see IsSaleDateMissing); it has no negative button,
        /// so the only choice offered is to add a sale date.
        /// </summary>
        public DialogContent MissingSaleDateDialog => new DialogContent
        {
            Title = MissingSaleDateRecoveredBatchTitle,
            Message = MissingSaleDateRecoveredBatchMsg,
            PositiveButtonText = MissingSaleRecoveredBatchButton
        };

        #endregion
    }
}
