/*
 * Lets the user pick a production type for the NAIT-only register or feeder-calf event held in the
 * session. Initialise loads the choices from the data context into OptionsList.
 * SelectProductionType writes the chosen value onto the session's current event and calls
 * UpdateData. It passes the event to the data context only when an unsent event is being edited.
 * ShouldShowReturnHomeDiscard combines the session's event type with a per-herd setting.
 */
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class NaitOnlyProductionTypeViewModel
    {
        DataContext _dataContext;

        ApplicationSession Session => IoC.Get<ApplicationSession>();

        protected ApplicationSettings Settings { get; set; }

        /// <summary>
        /// Starts empty, so anything that reads it before Initialise runs sees no options.
        /// </summary>
        public List<MindaEnum> OptionsList { get; private set; } = new List<MindaEnum>();
        public string Title { get { return "Production"; } }

        /// <summary>
        /// Expression-bodied, so it reads the session again on every access instead of caching the
        /// value.
        /// </summary>
        private bool _isEditingHoldingPen => Session.CurrentEditHoldingPenEvent != null;

        readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyProductionTypeViewModel)}";

        public NaitOnlyProductionTypeViewModel(DataContext dataContext, ApplicationSettings settings)
        {
            _dataContext = dataContext;
            Settings = settings;
        }

        public Herd CurrentHerd { get { return Session.CurrentHerd; } }

        public bool ShouldShowReturnHomeDiscard
        {
            get
            {
                // True for Register or FeederCalf when that type's introduction setting is off for
                // the current herd's AnimalGroupBPNumber. Every other event type gives false.
                if (Session.CurrentNaitOnlyEventType == NaitOnlyType.Register &&
                    !Settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.Register, Session.CurrentHerd.AnimalGroupBPNumber))
                {
                    return true;
                }

                if (Session.CurrentNaitOnlyEventType == NaitOnlyType.FeederCalf &&
                    !Settings.GetShowNaitOnlyIntroductionForHerdAndDevice(NaitOnlyType.FeederCalf, Session.CurrentHerd.AnimalGroupBPNumber))
                {
                    return true;
                }

                return false;
            }
        }

        public void Initialise()
        {
            // Replaces the list instead of filling it, so anything bound to the old list must read
            // the property again.
            OptionsList = _dataContext.MindaEnums.GetOptionsForType(MindaEnumType.ProductionType);
        }

        public void SelectProductionType(MindaEnum productionType)
        {
            var currentEvent = Session.CurrentNaitOnlyEvent;

            // Other event types skip the switch, so the choice is not stored but UpdateData still
            // runs.
            switch (Session.CurrentNaitOnlyEventType)
            {
                case NaitOnlyType.Register:
                    var regEvent = currentEvent as NaitOnlyRegisterEvent;
                    regEvent.Data.ProductionType = productionType;
                    currentEvent = regEvent;
                    break;
                case NaitOnlyType.FeederCalf:
                    var fcEvent = currentEvent as NaitOnlyFeederCalfEvent;
                    fcEvent.Data.ProductionType = productionType;
                    currentEvent = fcEvent;
                    break;
            }

            currentEvent.UpdateData();

            // The update runs only while an unsent event is being edited and no holding-pen event
            // is held in the session.
            if (!_isEditingHoldingPen && Session.IsEditingUnsent)
            {
                _dataContext.NaitOnly.Update(currentEvent); //don't update full event so that we don't take the incomplete status from any holding pen events
            }
        }
    }
}
