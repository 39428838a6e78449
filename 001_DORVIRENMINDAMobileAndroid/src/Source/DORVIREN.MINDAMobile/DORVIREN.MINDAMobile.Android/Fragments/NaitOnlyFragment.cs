/*
 * Shows the NAIT-only home screen: a list of NaitOnlyType options where a tap opens the matching
 * register, removal or feeder-calf activity. OnCreateView inflates the layout and builds the list
 * adapter from the view model's OptionsList. OnResume resets the view model's session values and
 * clears the list's highlighted row. A tap checks and sets the inherited Transitioning flag,
 * highlights the row, stores the choice in the view model and starts the next activity.
 */
using System.ComponentModel.Design;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
    [ScreenDescription("NAIT only")]
    public class NaitOnlyFragment : BaseSectionFragment
    {

        private View view;
        public NaitOnlyHomeViewModel ViewModel { get; set; }

        public override MindaSection SectionType
        {
            get { return MindaSection.NaitOnly; }
        }

        private HomeActivity _activity;
        private EnumListAdapter<NaitOnlyType> _naitOnlyTypeAdapter;
        private ListView _naitOnlyTypeListView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Used to set up base fields
            base.OnCreateView(inflater, container, savedInstanceState);

            view = inflater.Inflate(Resource.Layout.fragment_naitonly, container, false);
            _activity = Activity;

            Initialise();

            return view;
        }

        private void Initialise()
        {
            InitialiseList();
        }

        private void InitialiseList()
        {
            // The adapter is built only while the field is still null. Once it exists, only its
            // selection is cleared.
            if (_naitOnlyTypeAdapter == null)
            {
                _activity.SafeRunOnUiThread(() =>
                {
                    _naitOnlyTypeListView = view.FindViewById<ListView>(Resource.Id.naitOnlyTypeListView);
                    // The field and the list's Adapter hold the same instance, so RefreshList and
                    // item clicks act on the rows the list shows.
                    _naitOnlyTypeListView.Adapter = _naitOnlyTypeAdapter =
                        new EnumListAdapter<NaitOnlyType>(_activity, ViewModel.OptionsList,
                            Resource.Layout.simple_list_row);
                    _naitOnlyTypeListView.ItemClick += ListView_ItemClick;
                });
            }
            else
            {
                RefreshList();
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // Session values are reset on every resume, so returning from a next screen starts a
            // fresh choice.
            ViewModel.ResetSessionValues();

            // The adapter can still be null here because InitialiseList creates it inside a posted
            // UI-thread action that may not have run yet.
            if (_naitOnlyTypeAdapter != null)
            {
                // Update the selected item in the list
                RefreshList();
            }

            Bind();
        }

        /// <summary>
        /// The options are set once when the adapter is built, so there is nothing to reload here.
        /// </summary>
        public override void Bind()
        {
        }

        private void RefreshList()
        {
            _activity.SafeRunOnUiThread(() =>
            {
                // Clearing SelectedIndex and notifying the adapter redraws every row without a
                // highlight.
                _naitOnlyTypeAdapter.SelectedIndex = null;
                _naitOnlyTypeAdapter.NotifyDataSetChanged();
            });
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (Transitioning)
            {
                return;
            }
            Transitioning = true;

            // The row is highlighted first, then the option at the same position is read for the
            // view model and navigation.
            _naitOnlyTypeAdapter.UpdateSelectedItem(e.Position, _naitOnlyTypeListView);
            NaitOnlyType option = _naitOnlyTypeAdapter[e.Position];

            ViewModel.SelectType(option);
            GoToNextScreen(option);
        }

        protected void GoToNextScreen(NaitOnlyType option)
        {
            // Register is the default, so any option not matched below still opens
            // NaitOnlyRegisterActivity.
            Intent intent = new Intent(_activity, typeof(NaitOnlyRegisterActivity));

            switch (option)
            {
                case NaitOnlyType.Register:
                    intent = new Intent(_activity, typeof(NaitOnlyRegisterActivity));
                    break;
                case NaitOnlyType.Removal:
                    intent = new Intent(_activity, typeof(NaitOnlyRemovalActivity));
                    break;
                case NaitOnlyType.FeederCalf:
                    intent = new Intent(_activity, typeof(NaitOnlyFeederCalfActivity));
                    break;
            }

            StartActivity(intent);
        }
    }
}
