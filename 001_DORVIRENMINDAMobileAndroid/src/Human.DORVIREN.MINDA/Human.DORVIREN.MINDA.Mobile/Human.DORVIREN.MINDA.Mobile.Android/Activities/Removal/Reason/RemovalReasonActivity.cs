/*
 * Lets the user pick a removal reason from a searchable list and routes onward from that choice.
 * Typing in the search bar filters the view model's reasons and refreshes the list adapter, which
 * reads the sections through a delegate. Tapping a reason stores it in the view model. In edit
 * mode the screen then finishes; otherwise the view model's NextScreen chooses buyer details,
 * destination, disposal method or summary.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Reason", ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class RemovalReasonActivity : WorkflowStepBaseActivity
    {
        public RemovalReasonViewModel ViewModel { get; set; }

        protected override string ScreenTitle => ViewModel.Title;

        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(RemovalReasonActivity)}";
        private RemovalReasonsAdapter _removalsAdapter;

        public RemovalReasonActivity()
            : base(Resource.Layout.removalReasonLayout)
        {
        }

        protected override void OnPause()
        {
            // Hidden before pausing so the soft keyboard doesn't stay open over the next screen.
            HideKeyboard(FindViewById<EditText>(Resource.Id.ReasonSearchBar));
            base.OnPause();
        }

        protected override void Initialise()
        {
            if (IsEdit)
            {
                FindViewById<Button>(Resource.Id.NextButton).Text = "Done";
            }

            FindViewById<TextView>(Resource.Id.TitleLabel).Text = ViewModel.Title;

            FindViewById<EditText>(Resource.Id.ReasonSearchBar).TextChanged += Reason_TextChanged;
            FindViewById<EditText>(Resource.Id.ReasonSearchBar).HintFormatted =
                global::Android.Text.Html.FromHtml("<small><small> Search reason </small></small>");
            FindViewById<EditText>(Resource.Id.ReasonSearchBar).SetHintTextColor(
                ApplicationContext.Resources.GetColor(Resource.Color.title_text));

            FindViewById<Button>(Resource.Id.BackButton).Click += BackButton_Click;
            // Tapping a reason drives navigation, so the Next button is kept hidden.
            FindViewById<Button>(Resource.Id.NextButton).Visibility = ViewStates.Invisible;
            FindViewById<ListView>(Resource.Id.ReasonsListView).ScrollStateChanged +=
                (object o, AbsListView.ScrollStateChangedEventArgs e) =>
                {
                    HideKeyboard(FindViewById<EditText>(Resource.Id.ReasonSearchBar));
                };

            // Reasons are loaded before BindReasons so the adapter has sections on its first read.
            ViewModel.Initialise();
            BindReasons();
        }

        private void BindReasons()
        {
            // The first call creates the adapter and attaches ItemClick. Later calls, from search
            // changes, only reload the existing adapter, so the handler is never attached twice.
            if (_removalsAdapter == null)
            {
                SafeRunOnUiThread(() =>
                {
                    var reasonsList = FindViewById<ListView>(Resource.Id.ReasonsListView);
                    // The adapter gets a delegate rather than a list, so it can read the sections
                    // the view model holds after filtering.
                    reasonsList.Adapter = _removalsAdapter = new RemovalReasonsAdapter(this, () => ViewModel.Sections);
                    reasonsList.ItemClick += ListView_ItemClick;
                });
            }
            else
            {
                SafeRunOnUiThread(() => _removalsAdapter.SetData());
            }
        }

        void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Positions that give no reason return null and are ignored.
            var item = _removalsAdapter[e.Position];
            if (item != null)
            {
                SelectItem(item);
            }
        }

        public void SelectItem(RemovalReason reason)
        {
            if (reason != null)
            {
                // Ignores taps while interaction is off, then disables interaction so a second tap
                // can't start another screen.
                if (!InteractionEnabled)
                {
                    return;
                }

                DisableInteraction();
                ViewModel.SelectReason(reason);

                if (IsEdit)
                {
                    Finish();
                    return;
                }

                // NextScreen is read after SelectReason, so the reason just chosen decides which
                // screen follows.
                switch (ViewModel.NextScreen)
                {
                    case RemovalReasonViewModel.RemovalScreen.BuyerDetails:
                        StartActivity(new Intent(this, typeof(RemovalBuyerDetailsActivity)));
                        break;
                    case RemovalReasonViewModel.RemovalScreen.Destination:
                        StartActivity(new Intent(this, typeof(RemovalNaitDestinationActivity)));
                        break;
                    case RemovalReasonViewModel.RemovalScreen.DisposalMethod:
                        StartActivity(new Intent(this, typeof(DiedDisposalMethodActivity)));
                        break;
                    case RemovalReasonViewModel.RemovalScreen.Summary:
                        StartActivity(new Intent(this, typeof(RemovalEventSummaryActivity)));
                        break;
                }
            }
        }

        private void Reason_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            // Each change filters on the whole current text, then refreshes the list.
            ViewModel.FilterReasons(FindViewById<EditText>(Resource.Id.ReasonSearchBar).Text);
            BindReasons();
        }
    }
}
