/*
 * Runs the pregnancy diagnosis section: a button that starts a new event, and a list of recent
 * events. Each resume calls Bind, which loads recent events on a thread-pool thread and then, on
 * the UI thread, refreshes the list adapter and the unsent-count text and swaps the two recents
 * views. A tap on a list item opens one of three screens, chosen by the item's kind and status. A
 * Transitioning flag guards the button and item taps so that one gesture starts at most one
 * activity. ViewModel must be set before OnCreateView, because Initialise reads
 * ViewModel.RecentEvents.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;
using Android.Text;
using System.Linq;
using System.Threading;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
	[ScreenDescription ("Pregnancy diagnosis")]
	public class PregnancyDiagnosisFragment : BaseSectionFragment
	{
		View view;
		HomeActivity _activity;

		public PregnancyDiagnosisHomeViewModel ViewModel { get; set; }

		/// <summary>
		/// Resolved from the IoC container on every access; nothing is cached in the fragment.
		/// </summary>
		public ApplicationSession Session => IoC.Get<ApplicationSession> ();

        public override MindaSection SectionType => MindaSection.PregnancyDiagnosis;

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);

			view = inflater.Inflate (Resource.Layout.fragment_pregnancydiagnosis, container, false);
			// The cast throws if the host is not a HomeActivity; the typed reference is needed for
			// SafeRunOnUiThread and as the adapter's context.
			_activity = (HomeActivity)Activity;
            
			Initialise ();
			return view;
		}
        
		void Initialise ()
		{
			var newPregnacyDiagnosisButton = view.FindViewById<Button> (Resource.Id.pregnancy_diagnosis_new_button);

			newPregnacyDiagnosisButton.Click += (object sender, EventArgs e) => {
                // While Transitioning is true the tap is ignored, so a quick double tap cannot
                // push the date assessor screen twice.
                if (Transitioning)
                {
                    return;
                }
                Transitioning = true;
				// The view model starts the event before the next activity is launched, keeping
				// that order.
				ViewModel.StartPregnancyDiagnosisEvent ();
				Intent droughtBreedingIntent = new Intent (Activity, typeof(PregnancyDiagnosisDateAssessorActivity));
				Activity.StartActivity (droughtBreedingIntent);
			};

			var recentevents = view.FindViewById<ListView> (Resource.Id.pregnancy_diagnosis_recent_list);
			// The adapter is built from whatever RecentEvents holds now, which may be empty; Bind
			// later replaces its data through SetData.
			recentevents.Adapter = new RecentPregnancyDiagnosisListAdapter (_activity, ViewModel.RecentEvents);
			recentevents.ItemClick += RecentEvent_ItemClick;
            (newPregnacyDiagnosisButton).SetText(Html.FromHtml("Record pregnancy diagnosis"), TextView.BufferType.Normal);
        }

		public override void OnResume ()
		{
			base.OnResume ();
			Bind ();
		}

		public override void Bind ()
		{
			// Until events have loaded once, the recents_desc view is shown and recents_normal
			// hidden; the background work below reverses this when it finishes.
			if (!ViewModel.HasLoadedEvents) {
				_activity.SafeRunOnUiThread(() => {
					view.FindViewById (Resource.Id.pregnantdiagnosis_recents_desc).Visibility = ViewStates.Visible;
					view.FindViewById (Resource.Id.pregnantdiagnosis_recents_normal).Visibility = ViewStates.Gone;
				});
			}

			// LoadRecentEvents runs off the UI thread, and every view change is marshalled back
			// through SafeRunOnUiThread, since Android views may only be touched on the UI thread.
			// Because Bind runs on each OnResume, the list refreshes after returning from a child
			// screen.
			ThreadPool.QueueUserWorkItem(w =>
                {
				    ViewModel.LoadRecentEvents ();
				    _activity.SafeRunOnUiThread(() => {
					    (view.FindViewById<ListView> (Resource.Id.pregnancy_diagnosis_recent_list).Adapter as RecentPregnancyDiagnosisListAdapter).SetData (ViewModel.RecentEvents);
					    view.FindViewById<TextView> (Resource.Id.pregnancy_diagnosis_unsent_count).Text = ViewModel.UnsentEventsMessage;
					    view.FindViewById (Resource.Id.pregnantdiagnosis_recents_desc).Visibility = ViewStates.Gone;
					    view.FindViewById (Resource.Id.pregnantdiagnosis_recents_normal).Visibility = ViewStates.Visible;
				    });
			    });
		}
        
		void RecentEvent_ItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
            if (Transitioning)
            {
                return;
            }
            Transitioning = true;

            // e.Position indexes the adapter's current data, which is the last list passed to
            // SetData.
            var item = (view.FindViewById<ListView>(Resource.Id.pregnancy_diagnosis_recent_list).Adapter as RecentPregnancyDiagnosisListAdapter)[e.Position];
            // The recovered check comes first, so a recovered group always opens for editing,
            // whatever the feature flag or its status.
            if (item is RecoveredPregnancyDiagnosisGroupModel recovered)
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.PregnancyDiagnosis, "Edit recovered event");
                ViewModel.BeginEditRecoveredEvent(recovered);

                var pregnancyintent = new Intent(_activity, typeof(PregnancyDiagnosisEventSummaryActivity));
                pregnancyintent.PutExtra("IsEditingUnsent", true);
                StartActivity(pregnancyintent);
            }
            else if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents) && item.Status.IsEditable())
            {
                // Reached only when the EditUnsentEvents feature is on and the item's status is
                // editable; like the recovered case, it opens the summary screen with
                // IsEditingUnsent set to true.
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.PregnancyDiagnosis, "Edit unsent event");
				
                ViewModel.BeginEditEvent(item);

                var pregnancyintent = new Intent(_activity, typeof(PregnancyDiagnosisEventSummaryActivity));
                pregnancyintent.PutExtra("IsEditingUnsent", true);
                StartActivity(pregnancyintent);
            }
            else
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.PregnancyDiagnosis, "View event group");
                Intent PregnancyDiagnosisintent = new Intent(_activity, typeof(ExpandRecentPregnancyDiagnosisEventActivity));
				
                // The read-only screen gets its events through the shared session instead of
                // intent extras, so the batch must be set before StartActivity.
                Session.CurrentEventBatch = new EventBatch
                {
                    Events = item.Events.Cast<AnimalEvent>().ToList()
                };
            
                StartActivity(PregnancyDiagnosisintent);
            }
		}

	}
}
