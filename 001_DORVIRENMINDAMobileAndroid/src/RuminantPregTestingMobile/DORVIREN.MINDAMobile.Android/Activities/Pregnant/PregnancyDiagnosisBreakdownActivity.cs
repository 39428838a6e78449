/*
 * Lists the session's pregnancy diagnoses, either all of them or only those matching a diagnosis
 * passed as the "BreakdownFilter" integer extra. An entry can be removed after confirmation. When
 * the EditUnsentEvents feature is on and the entry's status is editable, tapping it reopens the
 * diagnosis choice in edit mode. The list is filtered again on each resume and after each removal,
 * and the screen closes itself once nothing matches.
 */
using Android.App;
using Android.Content.PM;
using Android.Widget;
using Android.Views;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Utilities;
using Res = DORVIREN.MINDAMobile.Android.Resource;
using System.Linq;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Breakdown", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class PregnancyDiagnosisBreakdownActivity : WorkflowStepBaseActivity
    {
        private PregnancyDiagnosisBatchAdapter _eventBatchAdapter;

        public PregnancyDiagnosisBreakdownActivity() : base(Res.Layout.PregnancyDiagnosisBreakdownActivity) { }

        public PregnancyDiagnosisBreakdownViewModel ViewModel { get; set; }

        protected string TAG => string.Format("{0} {1}", MobileAppConstants.TAG, nameof(PregnancyDiagnosisBreakdownActivity));

        ListView RecentEventsListView => FindViewById<ListView>(Resource.Id.event_recent_list_view);
        
        protected override string ScreenTitle => ViewModel.Title;

        protected override bool ShowAnimalHeader => false;


        protected override void Initialise()
        {
            // An absent extra gives -1, which means no filter; any other integer is cast to
            // PregnancyDiagnosis. With no filter the title reads "All".
            var breakownFilter = Intent.GetIntExtra("BreakdownFilter", -1);

            ViewModel.FilteredDiagnosis = breakownFilter != -1 ? (PregnancyDiagnosis?)breakownFilter : null;

            Next.Visibility = ViewStates.Gone;

            FindViewById<TextView>(Res.Id.pregnancy_diagnosis_breakdown_title).Text = ViewModel.FilteredDiagnosis?.Description() ?? "All";
            // The tap-to-edit hint's visibility is set later in UpdateBatchList from
            // AnyItemsEditable.
            FindViewById<TextView>(Res.Id.header_eartag_layout_additional_field).Text = ViewModel.TapToEditText;

            // The adapter reads FilteredRecentEvents through a delegate, so each SetData reflects
            // the latest filtering. The chained assignment stores the adapter and attaches it to
            // the list in one step.
            RecentEventsListView.Adapter = _eventBatchAdapter = new PregnancyDiagnosisBatchAdapter(this, () => ViewModel.FilteredRecentEvents);

            _eventBatchAdapter.CommandInvoked += (sender, e) =>
            {
                // Only the remove command is handled, and only while interaction is enabled, so a
                // second tap cannot open another confirmation dialog.
                if (e.Command != _eventBatchAdapter.RemoveCommand) { return; }
                if (!InteractionEnabled) { return; }

                DisableInteraction();
                DialogContentHelper.Build(ViewModel.DeleteBatchItemDialog, this, (s, be) =>
                {
                    ViewModel.RemovePregnancyDiagnosis(e.Item.EventId);
                    UpdateBatchList();
                }, null, EnableInteraction).Show();

            };

            RecentEventsListView.ItemClick += RecentEventsListView_ItemClick;
        }

        protected override void OnResume()
        {
            base.OnResume();
            UpdateBatchList();
        }

        private void RecentEventsListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The feature and status checks come before interaction is disabled, so tapping a
            // non-editable entry leaves the screen fully usable.
            var item = _eventBatchAdapter[e.Position];
            if (!FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents) || !item.Status.IsEditable())
            {
                return;
            }

            
            if (!InteractionEnabled) { return; }
            DisableInteraction();
            // The tapped animal is recorded in the view model before the diagnosis screen opens
            // with "IsEdit" set, so that screen edits this animal's event.
            ViewModel.RecordEventForAnimal(item.Animal);
            
            var intent = new global::Android.Content.Intent(this, typeof(PregnancyDiagnosisChooseDiagnosisActivity));
            intent.PutExtra("IsEdit", true);

            StartActivity(intent);

        }

        /// <summary>
        /// Filtering runs before SetData so the adapter sees the current subset. When the subset
        /// becomes empty, for example after the last matching entry is removed, the activity
        /// finishes.
        /// </summary>
        public void UpdateBatchList()
        {
            SafeRunOnUiThread(() =>
            {
                ViewModel.FilterEvents();
                _eventBatchAdapter.SetData();
                FindViewById<TextView>(Resource.Id.header_eartag_layout_additional_field).Visibility = ViewModel.AnyItemsEditable ? ViewStates.Visible : ViewStates.Gone;
                if (!ViewModel.FilteredRecentEvents.Any()) Finish();
            });
        }
    }
}
