/*
 * Points the shared NAIT location picker base at a removal's current location, reading and writing
 * RemovalEvent.Data.NaitCurrentLocationNumber and NaitCurrentLocationName. The removal summary
 * shows these fields as "From NAIT location" and compares them with the herd's default NAIT
 * location.
 */
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The NAIT location the removed animals are leaving from (a farm's own NAIT number, never an accredited entity).</summary>
    public class CurrentLocationViewModel : NaitDestinationViewModel<RemovalEvent>
    {
        public CurrentLocationViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public override string Title => "Location";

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
        /// False: unlike the NAIT movement screens, a removal's origin cannot be the accredited
        /// entity.
        /// </summary>
        protected override bool _accreditedEntityIsAcceptable => false;
    }
}
