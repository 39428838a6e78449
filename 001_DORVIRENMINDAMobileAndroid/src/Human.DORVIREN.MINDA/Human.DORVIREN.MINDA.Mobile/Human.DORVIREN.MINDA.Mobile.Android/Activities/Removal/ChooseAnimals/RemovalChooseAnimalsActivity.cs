/*
 * Adapts the shared multi-animal picker to the removal workflow. It turns the discard option on
 * before the base setup runs, adds ineligible cattle to the error results the base class ranks,
 * and keeps that error's dialog from being dismissed. After the base step finishes, an edit closes
 * the screen while a new event moves on to the reason screen.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Animal",
        ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.AdjustResize)]
    public class RemovalChooseAnimalsActivity : ChooseMultipleAnimalsActivity
    {
        protected override Tab ApsTab => Tab.Summary;

        public override bool ShowAddFromGroupButton => true;

        public override string LookupTrackingLabel => "Removal animal";

        protected override void Initialise()
        {
            // Set before base.Initialise so the shared setup already sees the flag.
            ForceShowDiscard = true;
            base.Initialise();
        }

        protected override void GoToNextScreen()
        {
            base.GoToNextScreen();

            // The summary opens this screen with the IsEdit extra, so finishing here returns to
            // the summary instead of starting the reason step again.
            if (IsEdit)
            {
                Finish();
                return;
            }

            var intent = new Intent(this, typeof(RemovalReasonActivity));
            StartActivity(intent);
        }

        protected override List<FindCowResult> PrioritisedErrorResults
        {
            get
            {
                var errorResult = new List<FindCowResult>
                {
                    FindCowResult.IneligibleCattle
                };

                // Appended after the base list, so ineligible cattle comes last in the combined
                // order.
                return base.PrioritisedErrorResults.Concat(errorResult).ToList();
            }
        }

        protected override bool IsDialogDismissable(FindCowResult result)
        {
            // HasFlag matches any result that includes this flag, even when it is combined with
            // other flags.
            if (result.HasFlag(FindCowResult.IneligibleCattle))
            {
                return false;
            }

            return base.IsDialogDismissable(result);
        }

        protected override bool SkipDefaultLookupInputBoxValueInitialisation() => true;
    }
}
