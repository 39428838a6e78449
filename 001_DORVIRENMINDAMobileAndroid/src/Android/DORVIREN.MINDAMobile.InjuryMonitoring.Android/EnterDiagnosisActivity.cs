using System.Diagnostics;
using System.Linq;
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
    [Activity(Label = "Diagnosis",
              WindowSoftInputMode = SoftInput.AdjustResize,
              ConfigurationChanges = ConfigChanges.Orientation,
              ScreenOrientation = ScreenOrientation.Portrait)]           
    public class EnterDiagnosisActivity : WorkflowStepBaseActivity
    {
        public HealthDiagnosisViewModel ViewModel { get; set; }
        private HealthDiagnosesAdapter _diagnosesAdapter;
        protected override string ScreenTitle { get { return ViewModel.Title; } }
        public EditText DiagnosisFilter { get; private set; }
        public ListView DiagnosisList { get; private set; }

        public EnterDiagnosisActivity()
            : base(Resource.Layout.EnterDiagnosisScreen)
        {
        }

        protected override void OnPause()
        {
            HideKeyboard(DiagnosisFilter, HideSoftInputFlags.None);
            base.OnPause();
        }

        protected override void Initialise()
        {
            Next.Visibility = ViewStates.Invisible;
            Next.Text = this.IsEdit ? "Done" : "Next";
            DiagnosisFilter = FindViewById<EditText>(Resource.Id.diagnosisFilter);
            DiagnosisList = FindViewById<ListView>(Resource.Id.diagnosisList);
            DiagnosisFilter.TextChanged += Diagnosis_TextChanged;
            DiagnosisFilter.HintFormatted = Html.FromHtml("<small><small> Search diagnosis </small></small>");
            DiagnosisFilter.SetHintTextColor(ApplicationContext.Resources.GetColor(Resource.Color.text_details));

            DiagnosisList.ScrollStateChanged += (o, e) =>
            {
                HideKeyboard(DiagnosisFilter, HideSoftInputFlags.None);
            };

            ViewModel.Initialise(IsEdit);
            BindDiagnoses();
        }

        private void BindDiagnoses()
        {
            if (_diagnosesAdapter == null)
            {
                SafeRunOnUiThread(() =>
                {
                    DiagnosisList.Adapter = (_diagnosesAdapter = new HealthDiagnosesAdapter(this, () => ViewModel.Sections));
                    _diagnosesAdapter.CommandInvoked += (sender, e) =>
                    {
                        if (e.Command == _diagnosesAdapter.RemoveCommand)
                        {
                            if (!InteractionEnabled)
                            {
                                return;
                            }
                            DisableInteraction();
                            ViewModel.DeleteCommonTreatment(e.Item as CommonTreatment);
                            _diagnosesAdapter.SetData();
                            EnableInteraction();
                        }
                    };
                    DiagnosisList.ItemClick += listView_ItemClick;
                });
            }
            else
            {
                SafeRunOnUiThread(() => _diagnosesAdapter.SetData());
            }
        }

        void listView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }
            DisableInteraction();
            SelectItem(_diagnosesAdapter[e.Position]);
        }

        public void SelectItem(object item)
        {
            if (item is DiagnosisType || item is CommonTreatment)
            {
                ViewModel.Select(item);
                
                if (IsEdit)
                {
                    Finish();
                    return;
                }

                if (item is DiagnosisType)
                {
                    StartActivity(new Intent(this, typeof(EnterTreatmentActivity)));
                }
                else if (item is CommonTreatment && ViewModel.Event.UsedCommonTreatment)
                {
                    StartActivity(new Intent(this, typeof(HealthTreatmentDetailsActivity)));
                }
                else
                {
                    EnableInteraction();
                }
            }
            else
            {
                EnableInteraction();
            }
        }

        void Diagnosis_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            ViewModel.Filter(this.DiagnosisFilter.Text);
            this.BindDiagnoses();
        }

        private readonly string TAG = string.Format("{0} {1}", DORVIREN.MINDAMobile.Core.Domain.MobileAppConstants.TAG, "EnterDiagnosisActivity");
    }
}
