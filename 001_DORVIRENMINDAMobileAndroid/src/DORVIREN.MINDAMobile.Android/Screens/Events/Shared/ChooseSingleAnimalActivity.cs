/*
 * Looks up one animal for an event. Every ID field's editor action and every EID scan goes through
 * NextButton_Click, and a saved animal is written to the event once instead of resetting the page
 * for another. The animal is loaded before base initialisation, and again on resume unless the
 * user has edited the fields. Every error dialog can be dismissed.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using Android.Runtime;
using Android.Views;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Animal", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustPan, ConfigurationChanges = ConfigChanges.Orientation)]
    public abstract class ChooseSingleAnimalActivity : ChooseAnimalActivity<FindAnAnimalViewModel>
    {
        protected override string TAG
        {
            get
            {
                return $"{MobileAppConstants.TAG} {nameof(ChooseSingleAnimalActivity)}";
            }
        }

        /// <summary>
        /// Uses the single-animal layout; the other constructor lets subclasses supply a different
        /// layout.
        /// </summary>
        public ChooseSingleAnimalActivity() : this(Resource.Layout.SingleAnimalPage)
        {
        }

        public ChooseSingleAnimalActivity(int layout = Resource.Layout.SingleAnimalPage) : base(layout)
        {
        }

        protected override void Initialise()
        {
            // Loads the animal before base.Initialise runs.
            LoadAnimal();
            base.Initialise();

            // Submitting any ID field acts as pressing Next.
            Tag.EditorAction += NextButton_Click;
            BirthIdSequence.EditorAction += NextButton_Click;
            Eid.EditorAction += NextButton_Click;
            AhbIdSequence.EditorAction += NextButton_Click;
        }

        protected override void OnResume()
        {
            SetDefaults();

            if (!userEdited)
            {
                LoadAnimal();
            }

            base.OnResume();
        }

        /// <summary>
        /// Virtual so subclasses can change how defaults are applied on resume.
        /// </summary>
        protected virtual void SetDefaults()
        {
            ViewModel.SetDefaults(true, userEdited);
        }

        protected override void NextButton_Click(object sender, EventArgs e)
        {
            // Ignores clicks while Next is disabled and disables interaction before the lookup, so
            // repeated taps do not start a second lookup.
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
            if (DidPerformScan(e.Eid))
            {
                SafeRunOnUiThread(() =>
                {
                    ViewModel.EidWasScanned = true;
                    // Calls the Next handler with null event args.
                    NextButton_Click(sender, null);
                });
            }
        }

        protected override bool IsDialogDismissable(FindCowResult result)
        {
            return true;
        }
    }
}
