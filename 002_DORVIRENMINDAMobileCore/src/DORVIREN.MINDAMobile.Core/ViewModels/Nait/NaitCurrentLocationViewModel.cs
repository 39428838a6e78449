/*
 * Points the shared NAIT location picker base at the "from" side of a NAIT movement. The
 * overridden number and name properties read and write Event.Data.NaitCurrentLocationNumber and
 * NaitCurrentLocationName, so the chosen location is stored in the movement event's data.
 */
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The NAIT location a NAIT movement's animals move from; an accredited entity may be the origin.</summary>
    public class NaitCurrentLocationViewModel : NaitDestinationViewModel<NaitMovementEvent>
    {
        public NaitCurrentLocationViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        /// <summary>
        /// Overrides the base title, so this screen is headed "From".
        /// </summary>
        public override string Title => "From";

        protected override int? _eventNaitDestinationNumber
        {
            get => Event.Data.NaitCurrentLocationNumber;
            set => Event.Data.NaitCurrentLocationNumber = value;
        }

        protected override string _eventNaitDestinationName
        {
            get => Event.Data.NaitCurrentLocationName;
            set => Event.Data.NaitCurrentLocationName = value;
        }

        /// <summary>
        /// True, so the accredited entity can be chosen as the origin, unlike a removal's current
        /// location.
        /// </summary>
        protected override bool _accreditedEntityIsAcceptable => true;
    }
}
