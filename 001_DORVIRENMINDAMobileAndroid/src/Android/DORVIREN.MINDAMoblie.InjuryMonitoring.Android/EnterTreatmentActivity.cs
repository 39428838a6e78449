using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;
using DialogContentHelper = DORVIREN.MINDASuite.Core.Android.DialogContentHelper;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Treatment",
              WindowSoftInputMode = SoftInput.AdjustResize,
              ConfigurationChanges = ConfigChanges.Orientation,
              ScreenOrientation = ScreenOrientation.Portrait)]  
    public class EnterTreatmentActivity : WorkflowStepBaseActivity
    {
        public virtual HealthTreatmentViewModel ViewModel { get; set; }
        protected virtual Type TreatmentDetailsScreenType { get { return typeof(HealthTreatmentDetailsActivity); }}
        protected virtual Type SummaryScreenType { get { return typeof(HealthSummaryActivity); }}
        private HealthTreatmentAdapter _treatmentsAdapter;
        public EditText TreatmentFilter { get; private set; }
        protected override string ScreenTitle { get { return ViewModel.Title; } }

        private readonly string TAG = string.Format("{0} {1}", DORVIREN.MINDAMobile.Core.Domain.MobileAppConstants.TAG, "EnterTreatmentActivity");

        public EnterTreatmentActivity() : base(Resource.Layout.EnterTreatmentScreen)
        {
        }

        protected override void Initialise()
        {
            ViewModel.Initialise(this.IsEdit);
            Next.Text = this.IsEdit ? "Done" : "Next";
            Next.Visibility = ViewStates.Invisible;
            TreatmentFilter = FindViewById<EditText>(Resource.Id.treatmentFilter);
            TreatmentFilter.TextChanged += Treatment_TextChanged;
            TreatmentFilter.HintFormatted = Html.FromHtml("<small><small> Search treatment </small></small>");
            TreatmentFilter.SetHintTextColor(ApplicationContext.Resources.GetColor(Resource.Color.text_details));
            var treatmentsList = FindViewById<ListView>(Resource.Id.treatmentList);
            treatmentsList.ScrollStateChanged += (o, e) =>
            {
                HideKeyboard(TreatmentFilter, HideSoftInputFlags.NotAlways);
            };
        }

        protected override void OnResume()
        {
            ViewModel.Refresh(this.IsEdit);
            TreatmentFilter.Text = ViewModel.CurrentFilter;
            BindTreatments();
            base.OnResume();
        }

        protected override void OnPause()
        {
            HideKeyboard(TreatmentFilter, HideSoftInputFlags.NotAlways);
            base.OnPause();
        }

        private void BindTreatments()
        {
            if (_treatmentsAdapter == null)
            {
                SafeRunOnUiThread(() =>
                {
                    var treatmentsList = FindViewById<ListView>(Resource.Id.treatmentList);
                    treatmentsList.Adapter = _treatmentsAdapter = new HealthTreatmentAdapter(this, () => ViewModel.Sections);
                    treatmentsList.ItemClick += listView_ItemClick;
                });
            }
            else
            {
                SafeRunOnUiThread(() => _treatmentsAdapter.SetData());
            }
        }

        void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var selectedItem = ((sender as ListView).Adapter as HealthTreatmentAdapter)[e.Position];

            if (selectedItem == null)
            {
                return;
            }

            if (!InteractionEnabled)
            {
                return;
            }
            DisableInteraction();

            var treatment = selectedItem as TreatmentType;
            if (treatment != null)
            {
                SelectItem(treatment);
            }
            else
            {
                var recentTreatment = selectedItem as RecentTreatmentViewModel;
                if (recentTreatment != null)
                {
                    SelectRecent(recentTreatment);
                }
                else
                {
                    LogHelper.Error("EnterTreatmentActivity", "Unknown item type: " + selectedItem.GetType().Name, null, null);
                    EnableInteraction();
                }
            }
        }

        void SelectRecent(RecentTreatmentViewModel recent)
        {
            ViewModel.SelectTreatment(recent.TreatmentCode, recent.TreatmentDescription);

            var intent = new Intent(this, TreatmentDetailsScreenType);
            intent.PutExtra("RecentTreatment", JsonConvert.SerializeObject(recent));

            if (this.IsEdit)
            {
                intent.PutExtra("IsEdit", true);
            }

            StartActivity(intent);
        }

        void SelectItem(TreatmentType treatment)
        {
            var treatmentHasChange = ViewModel.SelectTreatment(treatment);

            if (this.IsEdit)
            {
                if (!treatmentHasChange || treatment.Description.Equals("No treatment"))
                {
                    Finish();
                    return;
                }
                
            }

            if (treatment.Description.Equals("No treatment"))
            {
                var noTreatmentIntent = new Intent(this, SummaryScreenType);
                StartActivity(noTreatmentIntent);
                return;
            }

            var intent = new Intent(this, TreatmentDetailsScreenType);
            if (this.IsEdit)
            {
                intent.PutExtra("IsEdit", true);
            }
            StartActivity(intent);
        }

        void Treatment_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            ViewModel.FilterTypes(TreatmentFilter.Text);
            BindTreatments();
        }

        protected override void BackButton_Click(object sender, EventArgs e)
        {
            if (this.IsEdit)
            {
                ViewModel.RevertToSavedData();
            }

            base.BackButton_Click(sender, e);
        }
    }
}
