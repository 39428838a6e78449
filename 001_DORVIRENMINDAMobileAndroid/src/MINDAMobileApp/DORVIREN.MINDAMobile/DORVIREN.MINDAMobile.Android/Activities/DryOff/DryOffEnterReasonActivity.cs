/*
 * Lists every DryOffReason value as a single-choice list and records the tapped reason through the
 * view model. A tap goes to SelectItem, which closes the screen when editing and otherwise opens
 * the dry-off treatment step.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Reason",
        ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.AdjustResize)]
    public class DryOffEnterReasonActivity : WorkflowStepBaseActivity
    {
        public DryOffReasonViewModel ViewModel { get; set; }
        protected override string ScreenTitle => ViewModel.Title;

        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(DryOffEnterReasonActivity)}";
        private EnumListAdapter<DryOffReason> _reasonsAdapter;

        public DryOffEnterReasonActivity() : base(Resource.Layout.DryOffReasonActivity)
        {
        }

        protected override void Initialise()
        {
            // Next is hidden because tapping a reason is what moves the workflow on.
            Next.Visibility = ViewStates.Invisible;
            ViewModel.Initialise();

            var listView = FindViewById<ListView>(Resource.Id.dryoff_reason_listview);
            listView.Adapter = _reasonsAdapter = new EnumListAdapter<DryOffReason>(this, EnumUtil.ToList<DryOffReason>(), Resource.Layout.SingleChoiceItem);
            listView.ItemClick += ListView_ItemClick;
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Taps that arrive after interaction has been disabled are ignored, so a fast second
            // tap cannot select twice or open the next screen twice.
            if (!InteractionEnabled)
            {
                return;
            }
            DisableInteraction();
            SelectItem(_reasonsAdapter[e.Position]);
        }

        public void SelectItem(object item)
        {
            ViewModel.Select(item);
            // When editing, the new choice is already stored in the view model, so Finish returns
            // to the calling screen instead of opening the treatment step.
            if (IsEdit)
            {
                Finish();
            }
            else
            {
                StartActivity(new Intent(this, typeof(DryOffEnterTreatmentActivity)));
            }
        }
    }
}
