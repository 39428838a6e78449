/*
 * Lets the user tick several cows from the view model's CowsToMate list, keeping
 * SelectedCowsToMate and the ListView's checked rows in step, then adds the selection to the event
 * and moves on to MatingChooseAnimalActivity. The adapter reads straight from the view model, so
 * list positions are CowsToMate indices and item IDs are animal keys. OnResume clears the list's
 * check state and re-checks each selected cow, so the checks shown follow the view model's
 * selection.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Select animals to mate", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class SelectCowsToMateActivity : WorkflowStepBaseActivity
    {
        /// <summary>
        /// Intent extra key set to true when this screen starts MatingChooseAnimalActivity.
        /// </summary>
        public const string NavigationFromSelectAnimalsScreenIntentKey = "IsNavigationFromSelectAnimalsScreen";

        public Core.ViewModels.SelectCowsToMateViewModel ViewModel { get; set; }

        protected override bool ShowAnimalHeader => false;

        protected override string ScreenTitle => ViewModel.Title;

        public SelectCowsToMateActivity() : base (Resource.Layout.activity_select_cows_to_mate) { }

        protected override void Initialise()
        {
            ForceShowDiscard = true;
            // Runs before the adapter is built because the adapter reads CowsToMate from this view
            // model.
            ViewModel.Initialise();
            Next.Click += NextButton_Click;
            var adapter = new SelectCowsToMateAdapter(this, ViewModel);
            var listView = FindViewById<ListView>(Resource.Id.CowsToMateList);
            listView.Adapter = adapter;
            listView.ItemClick += ListView_ItemClick;
            // Multiple choice lets several rows show a check at once.
            listView.ChoiceMode = ChoiceMode.Multiple;
        }

        protected override void OnResume()
        {
            base.OnResume();
            var listView = FindViewById<ListView>(Resource.Id.CowsToMateList);
            var adapter = listView.Adapter as SelectCowsToMateAdapter;
            listView.ClearChoices();
            foreach (var cow in ViewModel.SelectedCowsToMate)
            {
                // Positions are found by animal key, so a selected cow matches its row even when
                // it is a different object.
                listView.SetItemChecked(adapter.GetPosition(cow), true);
            }
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var listView = FindViewById<ListView>(Resource.Id.CowsToMateList);
            var adapter = listView.Adapter as SelectCowsToMateAdapter;
            var item = adapter[e.Position];
            // A tap toggles the cow: a selected one is removed and unchecked, an unselected one is
            // added and checked.
            if (ViewModel.SelectedCowsToMate.Contains(item))
            {
                ViewModel.SelectedCowsToMate.Remove(item);
                listView.SetItemChecked(e.Position, false);
            }
            else
            {
                ViewModel.SelectedCowsToMate.Add(item);
                listView.SetItemChecked(e.Position, true);
            }
        }

        private void NextButton_Click(object sender, System.EventArgs e)
        {
            // Guards against a double tap; input stays disabled because the screen moves on.
            if (!Next.Enabled) return;
            DisableInteraction();
            ViewModel.AddCowsToEvent();
            var intent = new Intent(this, typeof(MatingChooseAnimalActivity));
            intent.PutExtra(NavigationFromSelectAnimalsScreenIntentKey, true);
            StartActivity(intent);
        }

        protected override void SetInputState() { }
    }

    /// <summary>
    /// List adapter over the view model's CowsToMate, one CheckedTextView row per cow showing its
    /// display ID.
    /// </summary>
    public class SelectCowsToMateAdapter : BaseAdapter<CowToMate>
    {
        private readonly SelectCowsToMateActivity _context;
        private readonly SelectCowsToMateViewModel _viewModel;

        public SelectCowsToMateAdapter(Activity context, SelectCowsToMateViewModel viewModel)
        {
            _viewModel = viewModel;
            // GetView inflates rows through this activity's LayoutInflater.
            _context = context as SelectCowsToMateActivity;
        }

        public override CowToMate this[int position] => _viewModel.CowsToMate[position];

        public override int Count => _viewModel.CowsToMate.Count;

        /// <summary>
        /// Item IDs are animal keys, not positions.
        /// </summary>
        public override long GetItemId(int position) => _viewModel.CowsToMate[position].AnimalKey;

        /// <summary>
        /// Linear scan comparing AnimalKey; for keys [10, 42, 7] and a cow with key 42 it returns
        /// 1, and -1 when no key matches.
        /// </summary>
        public int GetPosition(CowToMate item)
        {
            for (var i = 0; i < Count; i++)
            {
                if (this[i].AnimalKey == item.AnimalKey)
                    return i;
            }
            return -1;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused and only its text is reset.
            var view = convertView ?? _context.LayoutInflater.Inflate(Resource.Layout.row_cows_to_mate, null);

            view.FindViewById<CheckedTextView>(Resource.Id.CowToMateName).Text = _viewModel.CowsToMate[position].AnimalDisplayID;
            return view;
        }
    }
}
