/*
 * Shows the introduction for the event kind already chosen in the shared session, then starts a
 * new pending event of that kind. The toggle, SetCheck and StartNaitOnlyEvent all switch on the
 * session's CurrentNaitOnlyEventType, so that value must be set before they are used. With None or
 * any unlisted kind, ToggleSelected returns false and the other two do nothing. Each kind has its
 * own show-introduction flag in the session. The new event becomes the session's
 * CurrentNaitOnlyEvent for the screens that follow.
 */
using System;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class NaitOnlyIntroductionViewModel
    {        
        private DataContext _dataContext;
        private ApplicationSession _session
        {
            get
            {
                return IoC.Get<ApplicationSession>();
            }
        }

        public string Title
        {
            get
            {
                return "Introduction";
            }
        }

        public bool HasLoadedEvents { get; set; }

        /// <summary>
        /// The checkbox state is the inverse of the current kind's show flag. For example, with
        /// Removal selected and ShouldShowNaitOnlyRemovalIntroduction false, this returns true.
        /// </summary>
        public bool ToggleSelected
        {
            get
            {
                switch (_session.CurrentNaitOnlyEventType)
                {
                    case NaitOnlyType.Register:
                        return !_session.ShouldShowNaitOnlyRegisterIntroduction;
                    case NaitOnlyType.Removal:
                        return !_session.ShouldShowNaitOnlyRemovalIntroduction;
                    case NaitOnlyType.FeederCalf:
                        return !_session.ShouldShowNaitOnlyFeederCalfIntroduction;
                }
                return false;
            }
        }

        public string NaitMessage
        {
            get {

                return "This feature can only be used to record NAIT events for animals not in your MINDA herd. e.g. feeder calves, leased bulls and beef stock.";
            }
        }
        public string DoNotShowMessage
        {
            get
            {
                return "Do not show again";
            }
        }

        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyIntroductionViewModel)}";

        public NaitOnlyIntroductionViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
        }

        public Herd CurrentHerd {
            get
            {
                return _session.CurrentHerd;
            }
        }

        public void LoadRecentEvents()
        {
            if (CurrentHerd == null)
            {
                return;
            }
            HasLoadedEvents = true;

        }


        /// <summary>
        /// Stores the inverse of checkState, so checking the box (true) sets the current kind's
        /// show flag to false. This mirrors ToggleSelected, so reading it after SetCheck(x) gives
        /// back x.
        /// </summary>
        public void SetCheck(bool checkState)
        {
            switch (_session.CurrentNaitOnlyEventType)
            {
                case NaitOnlyType.Register:
                    _session.ShouldShowNaitOnlyRegisterIntroduction = !checkState;
                    break;
                case NaitOnlyType.Removal:
                    _session.ShouldShowNaitOnlyRemovalIntroduction = !checkState;
                    break;
                case NaitOnlyType.FeederCalf:
                    _session.ShouldShowNaitOnlyFeederCalfIntroduction = !checkState;
                    break;
            }
        }




        /// <summary>
        /// Requires a herd in the session, because each starter reads
        /// CurrentHerd.AnimalGroupBPNumber with no null check. Calling it again replaces any event
        /// already held in CurrentNaitOnlyEvent.
        /// </summary>
        public void StartNaitOnlyEvent()
        {
            
            switch (_session.CurrentNaitOnlyEventType)
            {
                case NaitOnlyType.Register:
                    this.StartRegisterEvent();
                    break;
                case NaitOnlyType.Removal:
                    this.StartRemovalEvent();
                    break;
                case NaitOnlyType.FeederCalf:
                    this.StartFeederCalfEvent();
                    break;
            }
        }

        private void StartRegisterEvent()
        {
            // The new event gets a fresh Guid, the local creation time, today's date as its event
            // date, Pending status and an empty EID list that later steps fill.
            _session.CurrentNaitOnlyEvent = new NaitOnlyRegisterEvent()
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = DateTime.Today,
                EventType = NaitOnlyType.Register,
                Status = EventStatus.Pending,
                AnimalGroupBPNumber = this.CurrentHerd.AnimalGroupBPNumber,
                AssociatedEids = new System.Collections.Generic.List<NaitOnlyAssociatedEid>()
            };

        }

        private void StartRemovalEvent()
        {
            // Unlike the other two starters, this one leaves EventDate unset.
            _session.CurrentNaitOnlyEvent = new NaitOnlyRemovalEvent()
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventType = NaitOnlyType.Removal,
                Status = EventStatus.Pending,
                AnimalGroupBPNumber = this.CurrentHerd.AnimalGroupBPNumber,
                AssociatedEids = new System.Collections.Generic.List<NaitOnlyAssociatedEid>()
            };
        }

        private void StartFeederCalfEvent()
        {
            // Set up the same way as the register event, differing only in the event class and
            // type.
            _session.CurrentNaitOnlyEvent = new NaitOnlyFeederCalfEvent()
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = DateTime.Today,
                EventType = NaitOnlyType.FeederCalf,
                Status = EventStatus.Pending,
                AnimalGroupBPNumber = this.CurrentHerd.AnimalGroupBPNumber,
                AssociatedEids = new System.Collections.Generic.List<NaitOnlyAssociatedEid>()
            };
        }







    }
}
