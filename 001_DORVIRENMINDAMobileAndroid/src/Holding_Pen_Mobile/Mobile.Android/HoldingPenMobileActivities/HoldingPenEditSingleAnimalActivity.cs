/*
 * Android screen for editing one animal attached to an event, built on the generic choose-animal
 * activity. The event's animal is loaded into the view model on initialise and, unless the user
 * has edited, again on resume. Keyboard actions on the ID fields, tapping Next and a valid EID
 * scan all go through NextButton_Click, which locks the screen before the base handling. Saving
 * updates the event after the base save, and moving on finishes this activity.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Components;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Animal",
        ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class HoldingPenEditSingleAnimalActivity : ChooseAnimalActivity<HoldingPenEditSingleAnimalViewModel>
    {
        protected override string TAG => $"{MobileAppConstants.TAG} {"HoldingPenEditSingleAnimalActivity"}";

        protected override Tab ApsTab => ViewModel.TabFromEventType;

        public HoldingPenEditSingleAnimalActivity() : this(Resource.Layout.HoldingPenEditSingleAnimalActivity) { }
        public HoldingPenEditSingleAnimalActivity(int layout = Resource.Layout.HoldingPenEditSingleAnimalActivity) : base(layout) { }

        /// <summary>
        /// Concat keeps the base error results first and appends the view model's own.
        /// </summary>
        protected override List<FindCowResult> PrioritisedErrorResults => base.PrioritisedErrorResults.Concat(ViewModel.PrioritizedErrorResults()).ToList();

        protected override void Initialise()
        {
            // Loaded before base initialisation, so that step runs with the event animal already
            // in the view model.
            ViewModel.LoadEventAnimal();
            base.Initialise();
            // The keyboard action on each ID field submits the same way as tapping Next.
            Tag.EditorAction += NextButton_Click;
            BirthIdSequence.EditorAction += NextButton_Click;
            Eid.EditorAction += NextButton_Click;
            AhbIdSequence.EditorAction += NextButton_Click;
        }

        protected override void OnResume()
        {
            SetDefaults();

            // Skipping the reload after user edits keeps typed values from being overwritten on
            // resume.
            if (!userEdited)
            {
                ViewModel.LoadEventAnimal();
            }

            base.OnResume();
        }

        protected void SetDefaults()
        {
            ViewModel.SetDefaults(resetBirthIdParticipant: true, userEdited, "");
        }

        protected override void NextButton_Click(object sender, System.EventArgs e)
        {
            // A disabled Next makes keyboard actions and scans do nothing as well.
            if (!Next.Enabled)
            {
                return;
            }
            DisableInteraction();
            base.NextButton_Click(sender, e);
        }

        protected override void SaveAnimalToEvent()
        {
            base.SaveAnimalToEvent();

            ViewModel.UpdateEvent();
        }

        protected override void EidScanned(object sender, EidScannedEventArgs e)
        {
            if (!DidPerformScan(e.Eid))
                return;

            SafeRunOnUiThread(() =>
            {
                // Set before the click so the next handling can tell the value came from a scan.
                ViewModel.EidWasScanned = true;
                NextButton_Click(sender, null);
            });
        }

        protected override bool IsDialogDismissable(FindCowResult result)
        {
            // Every result dialog may be dismissed on this screen.
            return true;
        }

        protected override void GoToNextScreen()
        {
            base.GoToNextScreen();
            Finish();
        }
    }
}
