/*
 * Lets the user pick a died type for the removal held in the session. Initialise loads the
 * DiedType options from the data context into OptionsList, and SelectDiedType writes the choice
 * onto the current RemovalEvent. OptionsList starts empty, so Initialise must run before the
 * options are shown.
 */
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>Whether an animal that died was slaughtered: asked of NAIT-enrolled herds when the removal type is "died".</summary>
    public class RemovalDiedTypeViewModel
    {
        protected DataContext _dataContext;

        /// <summary>
        /// Resolved from the container on every access, so Event follows whatever event the session
        /// holds at the time.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        public RemovalDiedTypeViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
        }

        /// <summary>
        /// Null when the session's current event is not a RemovalEvent, so SelectDiedType expects a
        /// removal to be in progress.
        /// </summary>
        public RemovalEvent Event => _session.CurrentEvent as RemovalEvent;

        public List<MindaEnum> OptionsList { get; private set; } = new List<MindaEnum>();

        public void Initialise()
        {
            OptionsList = _dataContext.MindaEnums.GetOptionsForType(MindaEnumType.DiedType);
        }

        public void SelectDiedType(MindaEnum diedType)
        {
            // Stored straight on the event's data; the removal summary's TypeDisplay and
            // CanEditDiedType read it from there.
            Event.Data.DiedType = diedType;
        }

        public DialogContent SlaughteredDialog => new DialogContent
        {
            Title = "Died",
            Message = "Select whether slaughtered",
        };
    }
}
