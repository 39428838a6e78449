/*
 * Feeder-calf version of the NAIT-only register-animals step, which changes only how the original
 * event is snapshotted: the session's current NAIT-only event is cast to NaitOnlyFeederCalfEvent
 * and copied with that type's CopyFrom into _originalEvent.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class NaitOnlyFeederCalfAnimalsViewModel : NaitOnlyRegisterAnimalsViewModel
    {
        #region Private variables

        readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyFeederCalfAnimalsViewModel)}";

        #endregion

        #region Constructor

        public NaitOnlyFeederCalfAnimalsViewModel(DataContext dataContext, ApplicationSettings settings)
            : base (dataContext, settings)
        {
        }

        #endregion

        #region Protected methods

        protected override void CopyOriginalEventFromSession()
        {
            _originalEvent = NaitOnlyFeederCalfEvent.CopyFrom(_session.CurrentNaitOnlyEvent as NaitOnlyFeederCalfEvent);
        }

        #endregion
    }
}
