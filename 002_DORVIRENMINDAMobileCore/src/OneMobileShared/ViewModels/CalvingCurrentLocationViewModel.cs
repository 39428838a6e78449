using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The NAIT location step of a calving: where a reared calf is, for its NAIT registration.</summary>
    public class CalvingCurrentLocationViewModel : NaitDestinationViewModel<CalvingEvent>
    {
        public CalvingCurrentLocationViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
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

        // A calf is born on a farm, never at an accredited entity.
        protected override bool _accreditedEntityIsAcceptable => false;

        public bool IsResolvingTempTag => _session.IsResolvingTempTag;

        /// <summary>Whether the calving workflow goes on to the assistance step after this one.</summary>
        public bool AssistanceIsNext =>
            CustomNavigationHelper.GetNextScreen(EventScreen.CalvingLocation, IsResolvingTempTag, false) == EventScreen.CalvingAssistance;
    }
}
