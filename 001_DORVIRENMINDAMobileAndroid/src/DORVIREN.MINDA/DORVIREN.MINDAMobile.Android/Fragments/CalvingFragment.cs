/*
 * Runs the calving section screen, which has two tabs: upcoming expected calvings in a
 * multi-column RecyclerView, and recent calving events grouped by date in a ListView. Each tab's
 * data is loaded by the view model on a background task, then handed to an adapter on the UI
 * thread; each adapter is created once and refreshed later with SetData. The inherited
 * Transitioning flag guards each navigation start so a double tap launches only one activity, and
 * OnResume clears it again. The view model's load flags decide when loading spinners appear and
 * whether the upcoming list jumps to today or restores its saved scroll. Scanned EIDs resolve to
 * an animal, and the highest-priority lookup error becomes a dialog.
 */
using AutoMapper;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Android.Views;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Core.Events;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
	public class CalvingFragment : BaseSectionWithWandBannerFragment 
	{
		private AutoMapperManager AutoMapper =>
			IoC.Get<AutoMapperManager>();

		public CalvingHomeViewModel ViewModel { get; set; }
		public ApplicationSession Session => IoC.Get<ApplicationSession>();
		public ApplicationSettings Settings { get; set; }

		public override MindaSection SectionType => _section;

		private readonly MindaSection _section;

		public TabHost Host;

		public const int UPCOMING_TAB = 0;
		public const int RECENT_EVENTS_TAB = 1;

		// For the ExpectingAnimalsListView - a RecyclerView not a ListView - should have max joinings and recorded joings content in single view
		private const int MAX_RECYCLED_VIEWS = 200;

		private CalvingScheduleAdapter _expectingAnimalsAdapter;
		private RecentCalvingDateGroupListAdapter _calvedAnimalsAdapter;

		RecyclerView ExpectingAnimalsListView;
		FlowLayoutManager ExpectedCalvingLayoutManager;

		private bool _showSpinnerOverride = false;

		private AlertDialog _calvingEidScanDialog;
		private AlertDialog _colourKeyDialog;

		/// <summary>
		/// The section is read once at construction, so SectionType stays fixed for this instance
		/// even if Settings.CurrentSection changes later.
		/// </summary>
		public CalvingFragment()
		{
			_section = Settings.CurrentSection;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			_fragmentView = inflater.Inflate(Resource.Layout.CalvingLayout, container, false);

			Initialise();

			return _fragmentView;
		}

		public override void OnResume()
		{
			base.OnResume();

			// Cleared here so navigation works again after returning from an activity this
			// fragment launched.
			Transitioning = false;
			// Paired with the unsubscribe in OnPause, so background refreshes only rebind while
			// the fragment is in the foreground.
			MindaApplication.DownloadService.RefreshSuccess += DownloadService_RefreshSuccess;

			StoreExpectedCalvingViewAndManager();
			
			UpdateBluetoothBanner(_bluetoothService.SelectedDeviceName, _bluetoothService.WandConnectionStatus);

			ViewModel.InvalidateLoad();

			if (Host.CurrentTab == UPCOMING_TAB)
			{
				// Forces the upcoming spinner even when data is already loaded, because
				// BindUpcoming otherwise shows it only on the first load.
				_showSpinnerOverride = true;
				BindUpcoming();
			}
			else
			{
				BindRecentEvents();
			}
		}

		public override void OnPause()
		{
			MindaApplication.DownloadService.RefreshSuccess -= DownloadService_RefreshSuccess;

			base.OnPause();
		}

		private void Initialise()
		{
			StoreExpectedCalvingViewAndManager();

			_fragmentView.FindViewById<Button>(Resource.Id.RecordCalvingButton).Click += RecordCalvingButton_Click;
			_fragmentView.FindViewById<Button>(Resource.Id.ResolveTempTagsButton).Click += delegate
			{
				if (Transitioning)
					return;

				Transitioning = true;
				var intent = new Intent(_activity, typeof(ResolveTempTagActivity));
				_activity.StartActivity(intent);
			};

			_fragmentView.FindViewById<Button>(Resource.Id.RecordCalvingButton).SetText(Html.FromHtml("<small><small>Record<br/></small></small>Calving"), TextView.BufferType.Normal);
			_fragmentView.FindViewById<Button>(Resource.Id.ResolveTempTagsButton).SetText(Html.FromHtml("<small><small>Resolve<br/></small></small>Temp tags (0)"), TextView.BufferType.Normal);
			_fragmentView.FindViewById<Button>(Resource.Id.ResolveTempTagsButton).Enabled = false;

			InitialiseTabs();

			//our ExpectingAnimalsListView can handle multiple columns so use the FlowLayoutManager to manage it
			FlowLayoutManager flm = new FlowLayoutManager();
			flm.RemoveItemPerLineLimit();

			//set the pool size for date and joinings
			ExpectingAnimalsListView.GetRecycledViewPool().SetMaxRecycledViews(0, MAX_RECYCLED_VIEWS);
			ExpectingAnimalsListView.GetRecycledViewPool().SetMaxRecycledViews(1, MAX_RECYCLED_VIEWS);

			// StoreExpectedCalvingViewAndManager casts this manager back to FlowLayoutManager on
			// each resume, so it must stay a FlowLayoutManager.
			ExpectingAnimalsListView.SetLayoutManager(flm);
			
			AddViewOnlyLabelIfNoRecordPermmission();

			InitialiseColourKeyDialog();
		}

		void InitialiseColourKeyDialog()
		{
			_colourKeyDialog = DialogContentHelper.BuildWithView(
				ViewModel.ColourKeyDialogContent,
				Resource.Layout.ColourKeyCalvingDialog,
				Activity, null, null);

			// The dialog is built once in Initialise and reused on every tap.
			_fragmentView.FindViewById(Resource.Id.ColourKeyImageView).Click += (sender, e) =>
			{
				Activity.SafeRunOnUiThread(() =>
				{
					_colourKeyDialog.Show();

					_colourKeyDialog.FindViewById(Resource.Id.OKButton).Click += (a, b) =>
					{
						Activity.SafeRunOnUiThread(() =>
						{
							_colourKeyDialog.Dismiss();
						});
					};
				});
			};
		}

		private void AddViewOnlyLabelIfNoRecordPermmission()
		{
			// Herds without record permission get the view-only text appended to the instructions
			// label.
			if (!Session.CurrentHerd.RecordPermission)
			{
				var label = _fragmentView.FindViewById<TextView>(Resource.Id.InstructionsLabel);
				label.Text = label.Text + " " + ViewModel.ViewOnlyText();
			}
		}

		private void StoreExpectedCalvingViewAndManager()
		{
			ExpectingAnimalsListView = _fragmentView.FindViewById<RecyclerView>(Resource.Id.ExpectingAnimalsList);
			ExpectedCalvingLayoutManager = (FlowLayoutManager)ExpectingAnimalsListView.GetLayoutManager();
		}

		private void RecordCalvingButton_Click(object sender, EventArgs e)
		{
			if (Transitioning)
				return;

			Transitioning = true;

			ViewModel.StartCalvingEvent();
			var intent = new Intent(_activity, typeof(CalvingPickDateActivity));
			_activity.StartActivity(intent);
		}

		private void BindUpcoming()
		{
			// Captured before loading, so only the first load scrolls to today; later loads
			// restore the user's previous scroll position.
			var scrollToToday = !ViewModel.HasLoadedExpectingAnimals;
			if (_showSpinnerOverride || !ViewModel.HasLoadedExpectingAnimals)
			{
				_activity.SafeRunOnUiThread(() =>
				{
					_fragmentView.FindViewById(Resource.Id.ExpectingAnimalsLoadingSpinner).Visibility = ViewStates.Visible;
					_fragmentView.FindViewById(Resource.Id.ExpectingAnimalsContainer).Visibility = ViewStates.Gone;
				});

				// The override lasts for a single bind.
				_showSpinnerOverride = false;
			}

			Task.Run(() =>
			{
				// Loading runs on the thread pool; every view change below is marshalled back to
				// the UI thread.
				ViewModel.LoadCalvingScheduleAnimals();

				_activity.SafeRunOnUiThread(() =>
				{
					// Runs on the UI thread, before the adapter reads CalvingScheduleAnimals.
					ViewModel.SwitchCalvingScheduleModels();

					//save the current scrolled amount to re-apply it after the data change
					ExpectedCalvingLayoutManager.SaveCurrentScrollPosition();

					// The adapter is created once with BeginEventForAnimal as its tap callback,
					// and reused with SetData afterwards.
					if (_expectingAnimalsAdapter == null)
					{
						_expectingAnimalsAdapter = new CalvingScheduleAdapter(_activity, ViewModel.CalvingScheduleAnimals, BeginEventForAnimal, Session);
					}
					else
					{
						_expectingAnimalsAdapter.SetData(ViewModel.CalvingScheduleAnimals, Session);
					}

					ExpectingAnimalsListView.SetAdapter(_expectingAnimalsAdapter);

					// An empty schedule hides the list and shows the no-expecting-calves container
					// instead.
					if (ViewModel.CalvingScheduleAnimals.Any())
					{
						if (scrollToToday)
						{
							ExpectingAnimalsListView.ScrollToPosition(_expectingAnimalsAdapter.TodayPosition);
						}
						else
						{
							ExpectedCalvingLayoutManager.ScrollToLastPosition();
						}

						ExpectingAnimalsListView.Visibility = ViewStates.Visible;
						_fragmentView.FindViewById(Resource.Id.NoExpectingCalvesContainer).Visibility = ViewStates.Gone;
					}
					else
					{
						ExpectingAnimalsListView.Visibility = ViewStates.Gone;
						_fragmentView.FindViewById(Resource.Id.NoExpectingCalvesContainer).Visibility = ViewStates.Visible;
					}

					var overdueMessage = ViewModel.GetOverdueMessage();
					// A null message hides the overdue label; any other message is shown as its
					// text.
					if (overdueMessage != null)
					{
						_fragmentView.FindViewById(Resource.Id.HasOverduesLabel).Visibility = ViewStates.Visible;
						_fragmentView.FindViewById<TextView>(Resource.Id.HasOverduesLabel).Text = overdueMessage;
					}
					else
					{
						_fragmentView.FindViewById(Resource.Id.HasOverduesLabel).Visibility = ViewStates.Gone;
					}

					_fragmentView.FindViewById(Resource.Id.ExpectingAnimalsLoadingSpinner).Visibility = ViewStates.Gone;
					_fragmentView.FindViewById(Resource.Id.ExpectingAnimalsContainer).Visibility = ViewStates.Visible;
				});
			});
		}

		private void BindRecentEvents()
		{
			// The spinner shows only on the first load; later reloads update the visible list in
			// place.
			if (!ViewModel.HasLoadedRecentEvents)
			{
				_activity.SafeRunOnUiThread(() =>
				{
					_fragmentView.FindViewById(Resource.Id.RecentEventsLoadingSpinner).Visibility = ViewStates.Visible;
					_fragmentView.FindViewById(Resource.Id.RecentEventsContainer).Visibility = ViewStates.Gone;
				});
			}

			Task.Run(() =>
			{
				ViewModel.LoadRecentCalvingEvents();

				var unsentEventsMessage = ViewModel.UnsentCalvingMessage();

				// Grouping and mapping run off the UI thread. For example, three events with two
				// sharing an EventDate make two groups, one holding two calvings. Groups keep the
				// order in which each date first appears in RecentCalvingEvents, and each event is
				// mapped to a CalvingEvent before it is wrapped.
				var recentCalvings = ViewModel.RecentCalvingEvents.GroupBy(x => x.EventDate).Select(x => new RecentCalvingDateGroupModel
				{
					CalvingDate = x.Key,
					Calvings = x.Select(e => new RecentCalvingModel(AutoMapper.Mapper.Map<CalvingEvent>(e))).ToList()
				}).ToList();

				_activity.SafeRunOnUiThread(() =>
				{
					_fragmentView.FindViewById<Button>(Resource.Id.ResolveTempTagsButton).Enabled = ViewModel.HasTempTags;
					// The button label is rebuilt on each load, so its count follows the view
					// model's TempTagsButtonLabel.
					_fragmentView.FindViewById<Button>(Resource.Id.ResolveTempTagsButton).SetText(Html.FromHtml("<small><small>Resolve<br/></small></small>" + ViewModel.TempTagsButtonLabel), TextView.BufferType.Normal);

					if (_calvedAnimalsAdapter == null)
					{
						_calvedAnimalsAdapter = new RecentCalvingDateGroupListAdapter(_activity, recentCalvings, RecentEvent_ItemClick);
					}
					else
					{
						_calvedAnimalsAdapter.SetData(recentCalvings);
					}

					_fragmentView.FindViewById<ListView>(Resource.Id.CalvedAnimalsList).Adapter = _calvedAnimalsAdapter;

					_fragmentView.FindViewById<TextView>(Resource.Id.UnsentCalvingEventsLabel).Text = unsentEventsMessage;

					_fragmentView.FindViewById(Resource.Id.RecentEventsLoadingSpinner).Visibility = ViewStates.Gone;
					_fragmentView.FindViewById(Resource.Id.RecentEventsContainer).Visibility = ViewStates.Visible;
				});
			});
		}

		/// <summary>
		/// Opens an unsent event for editing only when its status is editable and the
		/// EditUnsentEvents feature is on. In every other case the flag is reset at the end, so a
		/// tap on a sent event leaves navigation usable.
		/// </summary>
		void RecentEvent_ItemClick(RecentCalvingModel recentEvent)
		{
			if (Transitioning)
				return;

			Transitioning = true;

			if (recentEvent.Status.IsEditable())
			{
				if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.EditUnsentEvents))
				{
					TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Calving, "Edit unsent event");

					ViewModel.BeginEditEvent(recentEvent);
					var intent = new Intent(_activity, typeof(CalvingEventSummaryActivity));
					// Tells the summary activity it is editing an existing unsent event rather
					// than recording a new one.
					intent.PutExtra("IsEditingUnsent", true);
					StartActivity(intent);
					return;
				}
			}

			Transitioning = false;
		}

		/// <summary>
		/// Bind refreshes only the recent-events tab.
		/// </summary>
		public override void Bind()
		{
			BindRecentEvents();
		}

		private void InitialiseTabs()
		{
			Host = _fragmentView.FindViewById<TabHost>(Resource.Id.tabHost);
			Host.Setup();

			var upcomingSpec = Host.NewTabSpec("Upcoming");
			upcomingSpec.SetContent(Resource.Id.UpcomingTab);
			upcomingSpec.SetIndicator(BuildTabView("Upcoming", Host.Context, Resource.Drawable.icon_calves_upcoming));
			Host.AddTab(upcomingSpec);

			var recentEventsSpec = Host.NewTabSpec("RecentEvents");
			recentEventsSpec.SetContent(Resource.Id.RecentEventsTab);
			// Without record permission, the recent tab uses the disabled icon and its indicator
			// view is disabled.
			recentEventsSpec.SetIndicator(BuildTabView("Recent events", Host.Context, Session.HasCurrentHerdRecordPermission ? Resource.Drawable.icon_calves_recent : Resource.Drawable.icon_calves_recent_disabled, Session.HasCurrentHerdRecordPermission));
			
			Host.AddTab(recentEventsSpec);

			// Restores the last tab from the session, with null falling back to 0 (the upcoming
			// tab). The handler is attached afterwards, so this restore does not run TabChanged.
			Host.CurrentTab = Session.SelectedFragmentTab.GetValueOrDefault();
			Host.TabChanged += TabChanged;
		}

		/// <summary>
		/// When the user leaves the upcoming tab, its scroll position is saved, and it is
		/// re-applied on return. Each tab loads only if it has not loaded yet. The chosen tab is
		/// stored in the session so OnResume and InitialiseTabs reopen it.
		/// </summary>
		private void TabChanged(object sender, TabHost.TabChangeEventArgs e)
		{
			if (Host.CurrentTab == CalvingFragment.RECENT_EVENTS_TAB)
			{
				ExpectedCalvingLayoutManager.SaveCurrentScrollPosition();

				if (!ViewModel.HasLoadedRecentEvents)
				{
					BindRecentEvents();
				}
			}
			else
			{
				if (!ViewModel.HasLoadedExpectingAnimals)
				{
					BindUpcoming();
				}

				ExpectedCalvingLayoutManager.ScrollToLastPosition();
			}

			Session.SelectedFragmentTab = Host.CurrentTab;
			RecordScreenView();
		}

		private View BuildTabView(string text, Context context, int resourceID, bool enabled = true)
		{
			var view = LayoutInflater.From(context).Inflate(Resource.Layout.IconTabView, null);
			view.FindViewById<TextView>(Resource.Id.TabLabel).Text = text;
			view.FindViewById<TextView>(Resource.Id.TabLabel).SetTextColor(Resources.GetColorStateList(Resource.Color.tab_host_text));

			var icon = view.FindViewById<ImageView>(Resource.Id.TabIcon);
			// The tab icon is wrapped in TabHostStateDrawable together with the icon view.
			icon.SetImageDrawable(new TabHostStateDrawable(new Drawable[] { Resources.GetDrawable(resourceID) }, _activity, icon));

			view.Enabled = enabled;

			return view;
		}

		/// <summary>
		/// Logs only when the app's current section matches this fragment's section, so a screen
		/// view is not recorded while another section is active.
		/// </summary>
		public override void RecordScreenView()
		{
			if (Settings.CurrentSection.GetNameForAnalytics() == SectionType.GetNameForAnalytics())
				TroubleshootingSupportService.Instance.RecordScreenView(Settings.CurrentSection.GetNameForAnalytics(), Host.CurrentTab == CalvingFragment.UPCOMING_TAB ? "Upcoming" : "Recent events", this);
		}

		#region Eid Selected Event handling

		/// <summary>
		/// With no animal key the flow starts at cow-number entry; with a key the cow is known, so
		/// it skips straight to calf sex entry.
		/// </summary>
		void BeginEventForAnimal(int? animalKey = null)
		{
			if (Transitioning)
				return;

			Transitioning = true;

			ViewModel.StartCalvingEvent(animalKey);
			var targetActivity = animalKey == null ? typeof(EnterCowNumberActivity) : typeof(EnterCalfSexActivity);
			var intent = new Intent(_activity, targetActivity);
			_activity.StartActivity(intent);
		}

		/// <summary>
		/// The upcoming list is always rebound, but recent events only when that tab is showing;
		/// otherwise TabChanged loads it later if it has not loaded yet.
		/// </summary>
		void DownloadService_RefreshSuccess()
		{
			BindUpcoming();
			if (Host.CurrentTab == CalvingFragment.RECENT_EVENTS_TAB)
				BindRecentEvents();
		}

		protected override void EidScanned(object sender, EidScannedEventArgs e)
		{
			// Any earlier scan dialog is dismissed first, so consecutive scans do not stack
			// dialogs.
			CloseDialog();

			var (result, animal) = ViewModel.AnimalKeyFromEid(e.Eid);

			var primaryError = GetPrimaryErrorResult(result);

			// Only the single highest-priority error is shown; a result with none of the listed
			// flags starts the event, with a null key if no animal came back.
			if (primaryError != null)
			{
				Activity.SafeRunOnUiThread(() =>
				{
					CreateDialog(ViewModel.DialogFor(primaryError.Value));
				});
			}
			else
			{
				BeginEventForAnimal(animal?.AnimalKey);
			}

		}

		void CreateDialog(DialogContent dialog)
		{
			CloseDialog();
			// The dialog's callback starts an event without a key, which opens cow-number entry so
			// the user can type the number, and then clears the field.
			_calvingEidScanDialog = DialogContentHelper.Build(dialog, _activity, (s, e) => { BeginEventForAnimal(); _calvingEidScanDialog = null; });
			_calvingEidScanDialog.Show();
		}

		void CloseDialog()
		{
			if (_calvingEidScanDialog != null)
			{
				_calvingEidScanDialog.Dismiss();
			}
		}

		/// <summary>
		/// List order sets priority, earliest first; a new list is built on every access.
		/// </summary>
		List<FindCowResult> PrioritisedErrorResults => new List<FindCowResult>
		{
			FindCowResult.NoHerd,
			FindCowResult.NotFound,
			FindCowResult.MultipleMatches,
			FindCowResult.CowIsDead	
		};

		/// <summary>
		/// Returns the first listed flag set in the combined result. For example, NotFound together
		/// with CowIsDead returns NotFound, because it comes earlier in the list. A result with
		/// none of the four flags returns null.
		/// </summary>
		FindCowResult? GetPrimaryErrorResult(FindCowResult combined)
		{
			for (var i = 0; i < PrioritisedErrorResults.Count; i++)
			{
				if (combined.HasFlag(PrioritisedErrorResults[i]))
				{
					return PrioritisedErrorResults[i];
				}
			}

			return null;
		}
		#endregion
	}
}
