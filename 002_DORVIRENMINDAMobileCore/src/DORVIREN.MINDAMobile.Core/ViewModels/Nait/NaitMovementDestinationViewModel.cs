/*
 * Points the shared NAIT location picker base at a NAIT movement's destination, mapping the
 * overridden number and name properties onto Event.Data.NaitDestinationNumber and
 * NaitDestinationName. Title is not overridden here, so the base class's title applies.
 */
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The NAIT location a NAIT movement's animals move to; an accredited entity may take them.</summary>
    public class NaitMovementDestinationViewModel : NaitDestinationViewModel<NaitMovementEvent>
    {
        public NaitMovementDestinationViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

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

        /// <summary>
        /// The accredited entity may be picked as the place the animals go.
        /// </summary>
        protected override bool _accreditedEntityIsAcceptable => true;
    }
}
