/*
 * Shows a read-only summary of a recent dry-off event as label and detail rows taken from the view
 * model. Initialise prepares the view model, hides Next and discard, and binds the nested adapter.
 * The adapter and the click handler share one rule: the Animals row leads on only when the view
 * model holds more than one event. In that case the row shows a navigation arrow and a tap opens
 * the animal list screen. In every other case the row gets a white background and a tap does
 * nothing.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AutoMapper;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;
using static DORVIREN.MINDAMobile.Core.ViewModels.DryOffEventSummaryViewModel;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Recent event details", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation)]            
    public class DryOffViewEventDetailActivity : WorkflowStepBaseActivity
    {
        public RecentDryOffEventDetailViewModel ViewModel { get; set; }

        /// <summary>
        /// Read from the view model, so ViewModel must be set before the title is requested.
        /// </summary>
        protected override string ScreenTitle { get { return ViewModel.Title; } }

        public DryOffViewEventDetailActivity() : base(Resource.Layout.DryOffEventStep6)
        {
        }
        
        protected override void Initialise()
        {
            ViewModel.Initialise();
            ForceHideDiscard = true;
            Next.Visibility = ViewStates.Invisible;

            var listView = FindViewById<ListView>(Resource.Id.DryOffEventSummaryList);
            listView.Adapter = new SummaryRowsListAdapter(this, ViewModel);
            listView.ItemClick += DryOffSummaryActivity_ItemClick;
        }

        /// <summary>
        /// e.Position indexes SummaryRows directly, just as the adapter's indexer does, so list
        /// positions match view model rows one to one.
        /// </summary>
        private void DryOffSummaryActivity_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (ViewModel.SummaryRows[e.Position].Identifier == DryOffEventSummaryIdentifier.Animals 
                && ViewModel.Events.Count > 1)
            {
                // We support / allow multiple dryoff events to be in this screen. Since the UI isn't achievable with
                // the current screen arrangement we shall direct the user to another screen which can show these

                if (!InteractionEnabled)
                    return;

                // Turned off before the new screen starts, so a second tap returns early at the
                // check above instead of opening another copy.
                DisableInteraction();

                StartActivity(new Intent(this, typeof(DryOffViewAnimalListActivity)));
            }
        }

        public class SummaryRowsListAdapter : BaseAdapter<DryOffEventSummaryRowModel>
        {
            DryOffViewEventDetailActivity _context;
            RecentDryOffEventDetailViewModel _viewModel;

            public SummaryRowsListAdapter(Activity context, RecentDryOffEventDetailViewModel viewModel)
            {                
                this._viewModel = viewModel;
                // The context must be a DryOffViewEventDetailActivity, because "as" gives null
                // otherwise and GetView uses _context.
                this._context = context as DryOffViewEventDetailActivity;
            }

            /// <summary>
            /// The indexer and Count read SummaryRows each time they are called, so the adapter
            /// holds no copy of the rows.
            /// </summary>
            public override DryOffEventSummaryRowModel this[int position] { get { return _viewModel.SummaryRows[position]; } }

            public override int Count { get { return _viewModel.SummaryRows.Count; } }

            public override long GetItemId(int position)
            {
                // Every row reports the same id, 0, so rows are told apart by position only.
                return 0;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                // A recycled row view is reused when Android supplies one, and a new row is
                // inflated only when it does not.
                var view = convertView;

                if (view == null)
                {
                    view = _context.LayoutInflater.Inflate(Resource.Layout.ListItemEventSummaryRow, null);
                }

                var item = _viewModel.SummaryRows[position];

                view.FindViewById<TextView>(Resource.Id.SummaryRowLabel).Text = item.Label;

                var detailTextView = view.FindViewById<TextView>(Resource.Id.SummaryRowDetail);

                detailTextView.Text = item.Detail;

                // Only rows with MaxLines above 1 are made multi-line with a fixed height. For
                // example, MaxLines 3 shows exactly three lines.
                if (item.MaxLines > 1)
                {
                    detailTextView.SetRawInputType(global::Android.Text.InputTypes.TextFlagMultiLine);
                    detailTextView.SetMaxLines(item.MaxLines);
                    detailTextView.SetSingleLine(false);
                    detailTextView.SetLines(item.MaxLines);
                }

                // This is the same test as the click handler. An Animals row with two events shows
                // the arrow, while with one event it is painted plain white.
                if (item.Identifier == DryOffEventSummaryIdentifier.Animals && _viewModel.Events.Count > 1)
                    view.FindViewById<ImageView>(Resource.Id.SummaryCellNavigationArrow).Visibility = ViewStates.Visible;
                else
                    view.SetBackgroundColor(global::Android.Graphics.Color.White);
				
                view.FindViewById<TextView>(Resource.Id.SummaryRowDetail).SetTextColor(_context.ApplicationContext.Resources.GetColor(Resource.Color.color_text));
                return view;
            }
        }
    }
}
