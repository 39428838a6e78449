/*
 * Lets the user name a common treatment and choose which of its rows to include before saving it.
 * Typing copies the text into ViewModel.Name, and tapping a non-summary row flips its Ignore flag,
 * which shows as an unticked checkbox. After either change, Save's enabled state is recomputed
 * from InteractionEnabled and ViewModel.CanSave. The adapter reads rows from the activity's view
 * model on each call, so NotifyDataSetChanged is enough to redraw a toggled row.
 */
using Android.App;
using Android.Content.PM;
using Android.Text;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels.Health;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Save common treatment", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class SaveCommonTreatmentActivity : WorkflowStepBaseActivity
    {
        private CommonTreatmentListAdapter _listAdapter;

        public SaveCommonTreatmentViewModel ViewModel { get; set; }

        protected override string ScreenTitle => ViewModel.Title;

        protected override bool ShowAnimalHeader => false;

        public SaveCommonTreatmentActivity() : base(Resource.Layout.SaveCommonTreatments)
        {
        }

        protected override void Initialise()
        {
            ViewModel.Initialise();

            // Next is removed from the layout, and the Done button, relabelled Save, is the only
            // forward action.
            Next.Visibility = ViewStates.Gone;
            Done.Visibility = ViewStates.Visible;
            Done.Click += DoneButton_Click;
            Done.Text = "Save";

            // This sets Save's starting state before any name has been typed or any row toggled.
            UpdateDoneButton();

            var listview = FindViewById<ListView>(Resource.Id.main_list);
            listview.Adapter = _listAdapter = new CommonTreatmentListAdapter(this);
            listview.ItemClick += ListView_ItemClick;

            var nameText = FindViewById<EditText>(Resource.Id._common_treatment_name_text);
            ((TextView)nameText).TextChanged += SaveCommonTreatmentActivity_TextChanged;
        }

        private void SaveCommonTreatmentActivity_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke replaces Name with the whole current text, so ViewModel.Name always
            // matches the box.
            ViewModel.Name = ((TextView)(sender as EditText)).Text;

            UpdateDoneButton();
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var row = ViewModel.Rows[e.Position];

            // Null rows and the Summary row cannot be toggled; taps on them are ignored.
            if (row == null
                || row.Identifier == CommonTreatmentRow.Summary)
            {
                return;
            }

            // For example, a row with Ignore false becomes true, and on the next bind its checkbox
            // shows unticked.
            row.Ignore = !row.Ignore;

            SafeRunOnUiThread(() => _listAdapter.NotifyDataSetChanged());

            UpdateDoneButton();
        }

        private void DoneButton_Click(object sender, System.EventArgs e)
        {
            // Interaction is disabled before saving so a second tap cannot save twice. The screen
            // then closes.
            DisableInteraction();

            ViewModel.Save();

            Finish();
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();

            // Done is recomputed after the base enable runs, so it ends enabled only when CanSave
            // also holds.
            UpdateDoneButton();
        }

        private void UpdateDoneButton()
        {
            Done.Enabled = InteractionEnabled && ViewModel.CanSave;
        }

        /// <summary>
        /// Reads rows through the owning activity's ViewModel, so it always shows the current Rows
        /// list.
        /// </summary>
        protected class CommonTreatmentListAdapter : BaseAdapter<CommonTreatmentRowModel>
        {
            private SaveCommonTreatmentActivity _context;

            public CommonTreatmentListAdapter(SaveCommonTreatmentActivity context)
            {
                _context = context;
            }

            public override CommonTreatmentRowModel this[int position] => _context.ViewModel.Rows[position];

            public override int Count => _context.ViewModel.Rows.Count;

            public override long GetItemId(int position)
            {
                return 0;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var view = convertView;

                if (view == null)
                {
                    view = _context.LayoutInflater.Inflate(Resource.Layout.AnimalSummaryRow, null);
                }

                var row = _context.ViewModel.Rows[position];

                view.FindViewById<TextView>(Resource.Id._list_row_treatment_summary_label_text_view).Text = row.Label;
                view.FindViewById<TextView>(Resource.Id._list_row_treatment_summary_detail_text_view).Text = row.Detail;

                var checkBox = view.FindViewById<CheckBox>(Resource.Id._list_row_select_animale_check_box);
                checkBox.Visibility = ViewStates.Visible;
                // A ticked checkbox means the row is included, which is the inverse of Ignore.
                checkBox.Checked = !row.Ignore;

                return view;
            }
        }
    }
}
