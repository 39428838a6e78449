using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>A step of the calving workflow: it records onto the calving under way, with the dam's expected calf shown.</summary>
    public class CalvingStepViewModel : ExpectedCalfViewModelBase
    {
        public CalvingStepViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        /// <summary>Whether the calving is a temporary tag being resolved, rather than a new calving.</summary>
        public bool IsResolvingTempTag => _session.IsResolvingTempTag;

        /// <summary>Clears what only a reared calf has: its birth ID, production type and NAIT location.</summary>
        protected void ClearRearedCalfDetails()
        {
            Event.Data.BirthIdPrefix = null;
            Event.Data.BirthIdYear = null;
            Event.Data.BirthIdSequence = null;
            Event.Data.ProductionType = null;
            Event.Data.NaitCurrentLocationNumber = null;
            Event.Data.NaitCurrentLocationName = null;
        }
    }
}
