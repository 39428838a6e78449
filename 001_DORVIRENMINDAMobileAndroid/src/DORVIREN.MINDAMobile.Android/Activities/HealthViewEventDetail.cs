/*
 * Shows a recent health event as label and detail rows. When the event covers more than one
 * animal, the Animals row opens the animal list screen. The adapter reads rows straight from the
 * view model's SummaryRows on every call, and the click handler indexes the same list by position,
 * so both rely on that list keeping one order.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Recent event details", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HealthViewEventDetailActivity : WorkflowStepBaseActivity
    {
        public RecentHealthEventDetailViewModel ViewModel { get; set; }

        protected override string ScreenTitle => ViewModel.Title;

        protected override bool ShowAnimalHeader => false;

        public HealthViewEventDetailActivity() : base(Resource.Layout.ListOnly)
        {
        }

        protected override void Initialise()
        {
            // The view model is initialised before the adapter is built, because the adapter reads
            // SummaryRows and Events from it.
            ViewModel.Initialise();
            ForceHideDiscard = true;

            // Next is hidden but keeps its space, since this screen only displays data.
            Next.Visibility = ViewStates.Invisible;


            var listview = FindViewById<ListView>(Resource.Id.main_list);
            listview.Adapter = new SummaryRowsListAdapter(this, ViewModel);

            listview.ItemClick += HealthSummaryActivity_ItemClick;
        }

        private void HealthSummaryActivity_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Only the Animals row reacts, and only with more than one event. With a single event
            // the tap does nothing, which matches GetView showing the chevron only in that case.
            if (ViewModel.SummaryRows[e.Position].Identifier == HealthEventSummaryIdentifier.Animals)
            {
                if (ViewModel.Events.Count > 1)
                {
                    // Repeated taps while interaction is disabled return here. Otherwise
                    // interaction is disabled before the new screen starts, so a second tap cannot
                    // open it twice.
                    if (!InteractionEnabled)
                    {
                        return;
                    }

                    DisableInteraction();

                    Intent intent = new Intent(this, typeof(HealthViewAnimalListActivity));
                    StartActivity(intent);
                }
            }
        }

        /// <summary>
        /// Turns each summary row into a label/detail view. The context must be a
        /// HealthViewEventDetailActivity, because the as cast yields null for any other Activity
        /// and GetView uses it to inflate rows.
        /// </summary>
        public class SummaryRowsListAdapter : BaseAdapter<HealthEventSummaryRowModel>
        {
            private HealthViewEventDetailActivity _context;
            private RecentHealthEventDetailViewModel _viewModel;

            public SummaryRowsListAdapter(Activity context, RecentHealthEventDetailViewModel viewModel)
            {
                _viewModel = viewModel;
                _context = context as HealthViewEventDetailActivity;
            }

            public override HealthEventSummaryRowModel this[int position] => _viewModel.SummaryRows[position];

            public override int Count => _viewModel.SummaryRows.Count;

            public override long GetItemId(int position)
            {
                return 0;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var view = convertView;

                // A recycled convertView is reused; a new row is inflated only when none is given.
                if (view == null)
                {
                    view = _context.LayoutInflater.Inflate(Resource.Layout.AnimalSummaryRow, null);
                }

                var row = _viewModel.SummaryRows[position];

                view.FindViewById<TextView>(Resource.Id._list_row_treatment_summary_label_text_view).Text = row.Label;
                var detail = view.FindViewById<TextView>(Resource.Id._list_row_treatment_summary_detail_text_view);
                detail.Text = row.Detail;

                // Rows with MaxLines above 1 get a multi-line detail with a fixed height. For
                // example, MaxLines 3 sets both the maximum and the line count to three, so the
                // row is three lines tall even for short text.
                if (row.MaxLines > 1)
                {
                    detail.SetRawInputType(InputTypes.TextFlagMultiLine);

                    detail.SetMaxLines(row.MaxLines);

                    detail.SetSingleLine(false);
                    detail.SetLines(row.MaxLines);
                }

                // The chevron marks the only row that navigates, under the same two conditions the
                // click handler checks.
                if (row.Identifier == HealthEventSummaryIdentifier.Animals && _viewModel.Events.Count > 1)
                {
                    view.FindViewById<ImageView>(Resource.Id._list_row_chevron_icon).Visibility = ViewStates.Visible;
                }
                else
                {
                    view.SetBackgroundColor(Color.White);
                }

                // The detail text colour is set on every bind, whichever branch ran above.
                view.FindViewById<TextView>(Resource.Id._list_row_treatment_summary_detail_text_view).SetTextColor(_context.ApplicationContext.Resources.GetColor(Resource.Color._gray_dark));

                return view;
            }
        }
    }
}
