/*
 * Read-only completed-checklist view built on UseChecklistAnimalsViewModel. It shows the title
 * "Completed" and a "Reopen" done button, and it always refuses to discard changes. The
 * show-checked switch starts on and keeps its value in a local field. A refresh after download
 * reloads the animals through LoadAnimals.
 */
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class ViewCompletedChecklistViewModel : UseChecklistAnimalsViewModel
    {
        /// <summary>
        /// Starts true, unlike a plain bool default. The override below only reads and writes this
        /// field.
        /// </summary>
        private bool _isShowCheckedSwitchOn = true;
        public ViewCompletedChecklistViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {

        }

        public override bool IsShowCheckedSwitchOn
        {
            get
            {
                return _isShowCheckedSwitchOn;
            }

            set
            {
                _isShowCheckedSwitchOn = value;
            }
        }

        public override string Title => "Completed";

        public override string DoneText => "Reopen";

        public override bool CanDiscardChanges()
        {
            return false;
        }

        public override void UpdateUseChecklistFromDownload()
        {
            LoadAnimals(false, true);
        }
    }
}
