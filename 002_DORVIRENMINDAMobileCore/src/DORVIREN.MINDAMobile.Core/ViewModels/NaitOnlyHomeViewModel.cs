/*
 * Offers the selectable event kinds on the home screen and reads and writes the shared session.
 * SelectType stores the chosen kind there for later screens. ResetSessionValues clears the
 * in-progress event, its original copy, the chosen kind and the batch-recovery flag so a new event
 * can start.
 */
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class NaitOnlyHomeViewModel
    {
        private DataContext _dataContext;
        /// <summary>
        /// The session is resolved from the container on every read rather than cached, so each use
        /// sees whatever instance the container returns at that moment.
        /// </summary>
        private ApplicationSession _session
        {
            get
            {
                return IoC.Get<ApplicationSession>();
            }
        }

        private List<NaitOnlyType> _optionsList;

        public string Title
        {
            get
            {
                return "Nait only events";
            }
        }

        public bool HasLoadedEvents { get; set; }

        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyHomeViewModel)}";
                


        public NaitOnlyHomeViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;            
            _optionsList = EnumUtil.ToList<NaitOnlyType>();
            // None is removed so it is never offered as a choice; it remains the "nothing
            // selected" value that ResetSessionValues writes back.
            _optionsList.Remove(NaitOnlyType.None);

        }

        public Herd CurrentHerd {
            get
            {
                return _session.CurrentHerd;
            }
        }

        public List<NaitOnlyType> OptionsList {
            get
            {
                return _optionsList;
            }
        }

        public void LoadRecentEvents()
        {
            if (CurrentHerd == null)
            {
                return;
            }
            // Only sets the flag when the session has a herd; no events are loaded here.
            HasLoadedEvents = true;

        }


        public void SelectType(NaitOnlyType option)
        {
            _session.CurrentNaitOnlyEventType = option;
        }

        public void ResetSessionValues()
        {
            _session.CurrentNaitOnlyEvent = null;
            _session.OriginalNaitOnlyEvent = null;
            _session.CurrentNaitOnlyEventType = NaitOnlyType.None;
            _session.IsRecoveringBatch = false;
        }



    }
}
