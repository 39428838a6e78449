/*
 * Checks a temp tag ID against the herd's other temp-tag calving events and builds the dialog
 * shown when the ID is already used. Call IsDuplicateTempTag before reading the dialog, because
 * the dialog's message reads the ID that the check stored.
 */
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The temp tag ID step of a calving.</summary>
    public class TempTagIdViewModel : CalvingStepViewModel
    {
        /// <summary>
        /// Set only by IsDuplicateTempTag and read by DuplicateTempTagDialog.
        /// </summary>
        private string _duplicateTempTag;

        public TempTagIdViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        /// <summary>Whether another unresolved temp tag of the herd already has the ID.</summary>
        public bool IsDuplicateTempTag(string tempTag)
        {
            // IDs are compared after trimming and without regard to case, so " ab1" matches "AB1".
            // The current event is excluded by Id.
            var isDuplicate = _dataContext.AnimalEvents.GetTempTagCalvingEvents(_session.CurrentHerd.AnimalGroupBPNumber)
                .Any(x => x.Id != Event.Id && string.Equals(x.Data.TemporaryTagIdAlphanumeric?.Trim(), tempTag?.Trim(), StringComparison.OrdinalIgnoreCase));

            // Cleared when there is no clash, so a later dialog never names the ID from an earlier
            // clash.
            _duplicateTempTag = isDuplicate ? tempTag : null;
            return isDuplicate;
        }

        public DialogContent DuplicateTempTagDialog => new DialogContent
        {
            Title = "Duplicate temp tag",
            Message = $"The temp tag {_duplicateTempTag} is already in use. Enter a different temp tag ID.",
            PositiveButtonText = "OK"
        };
    }
}
