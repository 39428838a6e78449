/*
 * Opening mating screen: it lists the MatingTask options, and a tap records the choice in the view
 * model and starts the first step of that task. Natural mating goes to bull birth ID entry when
 * the settings ask for bulls on natural matings, otherwise straight to choosing animals; DIY
 * mating goes to product selection. Any other task starts nothing and only re-enables input. The
 * session's current event is cleared whenever the screen resumes.
 */
#region using

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Services;

#endregion

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Mating tasks", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class SelectMatingTaskActivity : WorkflowStepBaseActivity
    {
        public SelectMatingTaskViewModel ViewModel { get; set; }
        public ApplicationSettings MatingSettings { get; set; }

        protected override string ScreenTitle => ViewModel.Title;
        protected override bool ShowAnimalHeader => IsEdit;

        public SelectMatingTaskActivity() : base(Resource.Layout.activity_select_mating_task) { }

        protected override void OnResume()
        {
            // Cleared ahead of base.OnResume, so each return to this screen starts with no current
            // event.
            Session.CurrentEvent = null;
            base.OnResume();
        }

        protected override void Initialise()
        {
            // Discard is hidden unless the user came from the Mating section.
            if (Settings.PreviousSection != MindaSection.Mating)
            {
                ForceHideDiscard = true;
            }

            // Invisible rather than Gone, so Next keeps its space in the layout.
            Next.Visibility = ViewStates.Invisible;
            InitialiseList();
        }

        private void InitialiseList()
        {
            var list = ViewModel.OptionsList;
            var listView = FindViewById<ListView>(Resource.Id.MatingTaskListView);
            var adapter = new EnumListAdapter<MatingTask>(this, list, Resource.Layout.row_mating_task);
            listView.Adapter = adapter;
            listView.ItemClick += ListView_ItemClick;
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Guards against a second tap starting another flow.
            if(!InteractionEnabled) return;
            DisableInteraction();
            var listView = sender as ListView;
            var adapter = listView.Adapter as EnumListAdapter<MatingTask>;
            // Marks the tapped row as selected before navigating.
            adapter.UpdateSelectedItem(e.Position, listView);
            var task = adapter[e.Position];
            ViewModel.SelectTask(task);
            if (task == MatingTask.RecordNaturalMating)
            {
                Intent intent;
                if (MatingSettings.RecordBullsForNaturalMatings)
                {
                    intent = new Intent(this, typeof(EnterBullBirthIDActivity));                    
                }
                else
                {
                    intent = new Intent(this, typeof(MatingChooseAnimalActivity));
                }
                StartActivity(intent);
            }
            else if (task == MatingTask.RecordDIYMating)
            {
                var intent = new Intent(this, typeof(SelectProductActivity));
                StartActivity(intent);
            }
            else
            {
                // Nothing was started, so input is re-enabled to allow another choice.
                EnableInteraction();
            }
        }

        protected override void SetInputState() {}

    }
}
