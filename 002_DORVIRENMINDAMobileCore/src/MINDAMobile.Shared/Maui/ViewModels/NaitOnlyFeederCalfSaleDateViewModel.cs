/*
 * Handles the sale-date step of a NAIT-only feeder-calf event. The event is always read from the
 * session, never stored here. Initialise picks the date to show and the allowed range, and
 * UpdateEvent writes the chosen date back. Outside holding-pen editing, the date is stored in UTC
 * and saved via NaitOnly.Update. While a holding-pen event is being edited, only the session event
 * is changed, and only when the day differs.
 */
using System;

using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class NaitOnlyFeederCalfSaleDateViewModel : EnterEventDateViewModel
    {
        #region Public properties

        public override string Title
        {
            get
            {
                return "Sale date";
            }
        }

        public bool HasLoadedEvents { get; set; }

        /// <summary>
        /// True while a holding-pen event is being edited; UpdateEvent uses it to choose between
        /// persisting the event and only updating it in the session.
        /// </summary>
        bool _isEditingHoldingPen => _session.CurrentEditHoldingPenEvent != null;

        /// <summary>
        /// The date of the event.  This is stored in local time
        /// </summary>
        public DateTime NaitOnlyDate { get; set; }

        NaitOnlyFeederCalfEvent _event => _session.CurrentNaitOnlyEvent as NaitOnlyFeederCalfEvent;

        #endregion

        #region Private variables

        readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyFeederCalfSaleDateViewModel)}";

        #endregion

        #region Constructor

        public NaitOnlyFeederCalfSaleDateViewModel(DataContext dataContext)
            : base(dataContext)
        {
        }

        #endregion

        #region Public methods

        public Herd CurrentHerd => _session.CurrentHerd;

        public bool CanNext => true;

        /// <summary>
        /// Only sets the HasLoadedEvents flag once a herd is selected; with no herd it returns and
        /// leaves the flag as it was.
        /// </summary>
        public void LoadRecentEvents()
        {
            if (CurrentHerd == null)
            {
                return;
            }

            HasLoadedEvents = true;
        }

        #endregion

        #region EnterEventDateViewModel overrides

        public override void Initialise()
        {
            if (_event == null) return;

            // With no birth date, the lower bound falls back to DateTime.MinValue, so any stored
            // sale date passes the check below.
            var minimumDate = _event.Data.BirthDate?.ToUniversalTime() ?? DateTime.MinValue.ToUniversalTime();
            // A stored sale date is kept only if its day is on or after the birth day. If the calf
            // was born on the 10th, a sale on the 10th is kept, but a sale on the 9th is replaced
            // by today.
            if (_event.Data.SaleDate != null && _event.Data.SaleDate.Value.Date >= minimumDate.Date)
            {
                NaitOnlyDate = _event.Data.SaleDate?.ToLocalTime() ?? DateTime.MinValue.ToLocalTime();
            }
            else
            {
                NaitOnlyDate = DateTime.Today;

                // The replacement is written back only when a sale date existed; a missing date
                // just shows today without touching the event.
                if (_event.Data.SaleDate != null)
                {
                    // update the event to the current date
                    UpdateEvent();
                }
            }

            MinDate = _event.Data.BirthDate?.ToLocalTime() ?? DateTime.MinValue.ToLocalTime();
            // Midnight tomorrow minus one tick is the last instant of today, so any time today can
            // be chosen but no future day can.
            MaxDate = DateTime.Now.Date.AddDays(1).AddTicks(-1);
        }

        public override void UpdateEvent()
        {
            // In normal entry, both the sale date and the event date are set from the same local
            // date converted to UTC, and UpdateData is called before the event is handed to
            // NaitOnly.Update.
            if (!_isEditingHoldingPen)
            {
                _event.Data.SaleDate = NaitOnlyDate.ToUniversalTime();
                _event.EventDate = NaitOnlyDate.ToUniversalTime();
                _event.UpdateData();

                _dataContext.NaitOnly.Update(_event);
            }
            else
            {
                // Comparing whole days skips the update when only the time of day differs, so
                // reopening the step does not alter an unchanged holding-pen event.
                var currentSaleDate = _event.Data.SaleDate?.Date;
                if (currentSaleDate != NaitOnlyDate.Date)
                {
                    _event.Data.SaleDate = NaitOnlyDate.ToLocalTime();
                    _event.EventDate = NaitOnlyDate.ToLocalTime();
                    _event.UpdateData();
                }
            }
        }

        #endregion
    }
}
