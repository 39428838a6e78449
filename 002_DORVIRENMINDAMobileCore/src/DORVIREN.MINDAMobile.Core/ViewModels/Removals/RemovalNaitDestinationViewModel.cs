/*
 * Binds the NAIT destination step to a removal event: the destination's number and name are kept
 * on the removal's data, and an accredited entity is accepted.
 */
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The NAIT location a sold animal goes to; an accredited entity may take it.</summary>
    public class RemovalNaitDestinationViewModel : NaitDestinationViewModel<RemovalEvent>
    {
        public RemovalNaitDestinationViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        /// <summary>
        /// Both values go straight through Event.Data, so the event must be set before the step
        /// reads or writes them.
        /// </summary>
        protected override int? _eventNaitDestinationNumber
        {
            get => Event.Data.NaitDestinationNumber;
            set => Event.Data.NaitDestinationNumber = value;
        }

        protected override string _eventNaitDestinationName
        {
            get => Event.Data.NaitDestinationName;
            set => Event.Data.NaitDestinationName = value;
        }

        protected override bool _accreditedEntityIsAcceptable => true;
    }
}
