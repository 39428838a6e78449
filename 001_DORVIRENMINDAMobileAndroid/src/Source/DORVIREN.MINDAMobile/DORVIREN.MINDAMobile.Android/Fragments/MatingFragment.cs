/*
 * Runs the mating section of the home screen. It inflates the layout and wires two buttons that
 * open the screens for managing animals to mate and for recording a mating. It also fills a list
 * of recent mating events. Each resume calls Bind, which loads events from the view model on a
 * thread-pool thread and then updates the list and labels on the UI thread. The shared
 * Transitioning flag is set before any screen is launched, so repeated taps start at most one
 * activity. ViewModel must be assigned before the fragment resumes, because Bind reads it.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Icu.Util;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Interop;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;


namespace DORVIREN.MINDAMobile.Android.Fragments
{
    [ScreenDescription("Mating")] 
    public class MatingFragment : BaseSectionFragment
    {
        private View view;
        public MatingHomeViewModel ViewModel { get; set; }
        
        public override MindaSection SectionType
        {
            get { return MindaSection.Mating; }
        }
        private HomeActivity _activity;

        /// <summary>
        /// Initialise looks up controls through view and uses _activity in its handlers, so both
        /// are assigned before it runs. The layout is inflated without attaching it, leaving the
        /// container to attach the returned view.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Used to set up base fields
            base.OnCreateView(inflater, container, savedInstanceState);

            view = inflater.Inflate(Resource.Layout.fragment_mating, container, false);
            _activity = Activity;

            Initialise();

            return view;

        }
        private void Initialise()
        {
            // Bringing the loading view to the front keeps it drawn above the main content while
            // Bind switches the two views' visibility.
            view.FindViewById<View>(Resource.Id.LoadingView).BringToFront();

            // Set up recent events
            ListView recentEvents = view.FindViewById<ListView>(Resource.Id.MatingListView);     
            
            recentEvents.ItemClick += RecentEvent_ItemClick;
            
            // add click event to Manage cows to mate
            view.FindViewById<Button>(Resource.Id.ManageCowsToMateButton).Click += (sender, e) =>
            {
                // A tap while another launch is pending is ignored. This handler leaves the flag
                // set after starting the activity, so it is cleared somewhere other than this
                // handler.
                if (Transitioning)
                { 
                    return;
                 }
                 Transitioning = true;
             
                Intent intent = new Intent((HomeActivity)_activity,
                    typeof(ManageCowsToMateActivity)); 
                ((HomeActivity)_activity).StartActivity(intent);
               
            };

            // add click event to Mating Button
            view.FindViewById<Button>(Resource.Id.MatingButton).Click += (sender, e) =>
            {
                if (Transitioning)
                { 
                    return;
                }
                 
                Transitioning = true; 
                
                Intent intent = new Intent(Activity, typeof(SelectMatingTaskActivity));
                ((HomeActivity) _activity).StartActivity(intent);
            };
            
            // Html.FromHtml lets each button show part of its label in smaller text above or
            // around the main word, using a line break inside the markup.
            view.FindViewById<Button>(Resource.Id.MatingButton).SetText(
                Html.FromHtml("<small><small>Record<br/></small></small>Mating"),
                TextView.BufferType.Normal);

            view.FindViewById<Button>(Resource.Id.ManageCowsToMateButton).SetText(
                Html.FromHtml("<small>Manage animals<br/>to mate</small>"),
                TextView.BufferType.Normal);
        }

        public override void OnResume()
        {
            base.OnResume();
            Bind();
        }

        public override void Bind()
        {
            // Refresh recent events
            if (!ViewModel.HasLoadedEvents)
            {
                // The spinner replaces the content only before the first load has finished. Later
                // resumes reload behind the list that is already showing.
                _activity.SafeRunOnUiThread(() =>
                {
                    view.FindViewById(Resource.Id.LoadingView).Visibility = ViewStates.Visible;
                    view.FindViewById(Resource.Id.MainContent).Visibility = ViewStates.Gone;
                });
            }
            // Loading runs on a pool thread so it does not block the interface. Every view change
            // afterwards goes back through SafeRunOnUiThread, because Android views may only be
            // touched on the UI thread.
            ThreadPool.QueueUserWorkItem(w =>
            {
                ViewModel.LoadRecentEvents();

                _activity.SafeRunOnUiThread(() =>
                {
                    ListView recentEvents = view.FindViewById<ListView>(Resource.Id.MatingListView);

                    // A new adapter is built on every bind, so the list shows exactly the events
                    // just loaded instead of patching the previous adapter.
                    recentEvents.Adapter = new RecentMatingsListAdapter(_activity, ViewModel.RecentEvents);

                    view.FindViewById<TextView>(Resource.Id.unsubmittedMessageLabel).Text = ViewModel.UnsentEventsMessage;

                    view.FindViewById(Resource.Id.LoadingView).Visibility = ViewStates.Gone;
                    view.FindViewById(Resource.Id.MainContent).Visibility = ViewStates.Visible;

                });
            });
        }

        private void BindRow(AnimalEvent animalEvent)
        {
            ViewModel.LoadRecentEvents();
            
            RecentMatingsListAdapter recentEventsAdapter =
                ((ListView)view.FindViewById<ListView>(Resource.Id.MatingListView)).Adapter as RecentMatingsListAdapter;
            RecentMatingEventBatchViewModel viewModel =
                recentEventsAdapter.Events.FirstOrDefault(x => ((AnimalEvent)x.Event).Id == animalEvent.Id);

            if (viewModel != null)
            {

                // Update adapter with latest status
                int index = recentEventsAdapter.Events.IndexOf(viewModel);
                ((AnimalEvent)viewModel.Event).Status = animalEvent.Status;
                ((AnimalEvent)viewModel.Event).AssociatedAnimals = animalEvent.AssociatedAnimals;

                // Re-bind a single row
                ListView listView = view.FindViewById<ListView>(Resource.Id.MatingListView);
                View convertView = listView.GetChildAt(index - listView.FirstVisiblePosition);
                if (convertView != null)
                {
                    recentEventsAdapter.GetView(index, convertView, listView);
                }
            }

            // Update unsubmitted status label
            view.FindViewById<TextView>(Resource.Id.unsubmittedMessageLabel).Text = ViewModel.UnsentEventsMessage;
        }

        /// <summary>
        /// Picks a destination by checking the clicked event in order. An editable event opens the
        /// summary when the edit feature is on. An event covering more than one cow opens the
        /// expanded group. Any other event stays on this screen.
        /// </summary>
        private void RecentEvent_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (Transitioning)
            {
                return;
            }
            Transitioning = true;
            
            ListView recentEvents = view.FindViewById<ListView>(Resource.Id.MatingListView); 
            // The click position indexes straight into the adapter's event list to get the row's
            // batch view model.
            RecentMatingEventBatchViewModel viewModel = (recentEvents.Adapter as RecentMatingsListAdapter)[e.Position];

            // Editing is checked first, so an editable single-cow event still opens the summary.
            // The view model is told which event is being edited before the activity starts, and
            // the IsEditingUnsent extra is passed with the intent.
            if (((AnimalEvent)viewModel.Event).Status.IsEditable() && FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents))
            {
				TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Mating, "Edit unsent event");
                ViewModel.BeginEditEvent(viewModel);
                Intent intent = new Intent(_activity, typeof(MatingEventSummaryActivity));
                intent.PutExtra("IsEditingUnsent", true);
                StartActivity(intent);
                return;
            }

            // A single-cow event that is not being edited launches nothing, so the flag is cleared
            // at the end. Without that, every later tap would be ignored.
            if (viewModel.Cows.Count > 1)
            {
				TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Mating, "View event group");
                // If mating has more than one cow - Take us through to the expanded page
                string eventGuid = ((AnimalEvent)viewModel.Event).Id.ToString("N");
                // The id is formatted with "N", which gives 32 hex digits with no hyphens, and is
                // sent under the animaleventguid key.
                Intent intent = new Intent(_activity, typeof(ExpandRecentMatingEventActivity));
                intent.PutExtra("animaleventguid", eventGuid);
                StartActivity(intent);
                return;
            }

            // Otherwise - Do nothing (There is not much more information other than what is listed)
            Transitioning = false;
        }

    }
}
