/*
 * Drives the pasture screen, which has two tabs over one view model: a farm walk list of paddocks
 * and a summary list with sortable columns and farm averages. Initialise wires the tab buttons,
 * sort headings, list adapters and event subscriptions once the layout is inflated. Resume, farm
 * changes, sort clicks and download refreshes all go through BindData, which reloads today's farm
 * walk and then BindPaddocks, which pushes changes to the adapters on the UI thread. Tapping a
 * paddock in either list opens the pasture cover entry screen, and a shared Transitioning flag
 * stops a second launch while one is in progress. ViewModel and Settings must be assigned before
 * OnCreateView runs, because Initialise and the bind methods use them straight away.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Android.Fragments
{
    public class PastureFragment : BaseSectionFragment
    {
        /// <summary>
        /// Root of the inflated layout; every widget lookup in this class goes through it, so it
        /// must be set before Initialise runs.
        /// </summary>
        View view;
        /// <summary>
        /// The host activity is cast directly, so this fragment only works inside a HomeActivity.
        /// </summary>
        HomeActivity _activity;
        /// <summary>
        /// Replaced with a new instance when BindPaddocks is asked to recreate the list.
        /// </summary>
        FarmWalkListAdapter farmWalkAdapter;
        FarmSummaryListAdapter summaryListAdapter;

        public PastureHomeViewModel ViewModel { get; set; }
        public override MindaSection SectionType => MindaSection.Pasture;
        public ApplicationSettings Settings { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // attachToRoot is false because the fragment framework attaches the returned view
            // itself.
            view = inflater.Inflate(Resource.Layout.fragment_past, container, false);
            _activity = (HomeActivity)Activity;

            // Initialise runs only after view and _activity are assigned, since it reads both.
            Initialise();

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            // The resume dialog is offered only when the loaded farm is still the selected one;
            // Bind runs either way.
            if (ViewModel.CurrentFarm != null && ViewModel.CurrentFarm.ID == Settings.SelectedFarmID)
            {
                CheckForResumeFarmWalk();
            }
            Bind();
        }

        public override void RecordScreenView()
        {
            // The second argument reports which tab is showing, so analytics tell the summary and
            // farm walk views apart.
            TroubleshootingSupportService.Instance.RecordScreenView(
                Settings.CurrentSection.GetNameForAnalytics(),
                ViewModel.SummaryVisible ? "Summary" : "Farm walk", this);
        }

        public override void OnDestroy()
        {
            ViewModel.FarmChanged -= FarmChangedHandler;
            base.OnDestroy();
        }

        public override void OnDestroyView()
        {
            ((MindaMobileApplication)_activity.Application).DownloadService
                .RefreshSuccess -= RefreshSuccessHandler;
            base.OnDestroyView();
        }

        private void RefreshSuccessHandler()
        {
            // Marshals the rebind to the UI thread and passes true, so a completed download
            // replaces the farm walk adapter instead of only notifying it.
            _activity.SafeRunOnUiThread(() => BindData(true));
        }

        void Initialise()
        {
            // Paired with the unsubscriptions in OnDestroy and OnDestroyView.
            ViewModel.FarmChanged += FarmChangedHandler;
            ((MindaMobileApplication)Activity.Application).DownloadService
                .RefreshSuccess += RefreshSuccessHandler;

            var statusMask = view.FindViewById(Resource.Id.status_mask);
            // Raises the status mask above the sibling views that share its parent.
            statusMask.BringToFront();

            view.FindViewById<LinearLayout>(Resource.Id.past_heading_cover_layout).Click += (object sender, EventArgs e) =>
            {
                // Each sort heading sorts the summary and then rebinds, so the arrow icons in
                // BindPaddocks reflect the new order.
                ViewModel.SortSummaryBy(ApplicationSettings.SortOrder.PastureCover);
                Bind();
            };

            view.FindViewById<LinearLayout>(Resource.Id.past_heading_total_layout).Click += (object sender, EventArgs e) =>
            {
                ViewModel.SortSummaryBy(ApplicationSettings.SortOrder.Growth);
                Bind();
            };

            view.FindViewById<LinearLayout>(Resource.Id.past_heading_paddock_layout).Click += (object sender, EventArgs e) =>
            {
                ViewModel.SortSummaryBy(ApplicationSettings.SortOrder.PaddockName);
                Bind();
            };

            var summaryButton = view.FindViewById<Button>(Resource.Id.past_summary_summary_tab);
            // Initial state: the farm walk tab is selected and the summary tab is not, matching
            // SummaryVisible starting out false.
            summaryButton.Selected = false;

            ((Button)summaryButton).Click += (object s, EventArgs e) =>
            {
                ViewModel.SummaryVisible = true;
                // Invisible rather than Gone keeps the hidden list's space in the layout.
                view.FindViewById<LinearLayout>(Resource.Id.past_list).Visibility = ViewStates.Invisible;
                view.FindViewById<LinearLayout>(Resource.Id.past_summary_list_layout).Visibility = ViewStates.Visible;
                ((TextView)view.FindViewById<Button>(Resource.Id.past_summary_summary_tab)).SetText(Html.FromHtml("Summary<small><small><br/>(" + ViewModel.SummaryTabDateMessage + ")</small></small>"), TextView.BufferType.Normal);

                view.FindViewById<Button>(Resource.Id.past_summary_pastures_tab).Selected = false;
                summaryButton.Selected = true;
                // BindPaddocks is called instead of Bind, so switching tabs does not reload the
                // farm walk; with SummaryVisible now true it also refreshes the summary data and
                // sort arrows.
                BindPaddocks();

                RecordScreenView();
            };

            var pasturesButton = view.FindViewById<Button>(Resource.Id.past_summary_pastures_tab);
            pasturesButton.Selected = true;

            pasturesButton.Click += (object s, EventArgs e) =>
            {
                ViewModel.SummaryVisible = false;
                view.FindViewById<LinearLayout>(Resource.Id.past_list).Visibility = ViewStates.Visible;
                view.FindViewById<LinearLayout>(Resource.Id.past_summary_list_layout).Visibility = ViewStates.Invisible;
                view.FindViewById<TextView>(Resource.Id.past_summary_heading).SetText(ViewModel.FarmWalkHeading, TextView.BufferType.Normal);
                pasturesButton.Selected = true;
                summaryButton.Selected = false;

                BindPaddocks();

                RecordScreenView();
            };

            var listView = view.FindViewById<ListView>(Resource.Id.past_paddocks);
            // Both lists share one click handler; the sender tells it which adapter to read the
            // item id from.
            listView.ChoiceMode = ChoiceMode.Single;
            listView.ItemClick += paddockListItem_Click;

            farmWalkAdapter = new FarmWalkListAdapter(_activity, ViewModel);
            listView.Adapter = farmWalkAdapter;

            var summaryList = view.FindViewById<ListView>(Resource.Id.past_summary_list);
            summaryList.ChoiceMode = ChoiceMode.Single;
            summaryList.ItemClick += paddockListItem_Click;

            // The summary adapter gets a lambda, so each SetData reads the current
            // Summary.Paddocks rather than the list that existed here; SummaryIsForToday is read
            // only once, at construction.
            summaryListAdapter = new FarmSummaryListAdapter(_activity, () => ViewModel.Summary.Paddocks, ViewModel.SummaryIsForToday);
            summaryList.Adapter = summaryListAdapter;

            var farmWalkTab = view.FindViewById<Button>(Resource.Id.past_summary_pastures_tab);
            ((TextView)farmWalkTab).SetText(Html.FromHtml("Farm walk"), TextView.BufferType.Normal);
        }

        private void FarmChangedHandler(object sender, EventArgs e)
        {
            Bind();
        }

        /// <summary>
        /// Reloads the farm walk on a thread pool thread, then redraws only the row for the given
        /// paddock on the UI thread. For example, with farm walk IDs [7, 12, 3] and a cover for
        /// paddock 12, i is 1 and the second child row is redrawn. It does nothing when the cover
        /// is null or the summary tab is showing.
        /// </summary>
        private void BindRow(PastureCover pastureCover)
        {
            ThreadPool.QueueUserWorkItem(c =>
            {
                if (pastureCover == null || ViewModel.SummaryVisible)
                {
                    return;
                }
                
                // Uses DateTime.Now with the time of day, unlike BindData, which passes only the
                // date.
                ViewModel.LoadFarmWalk(DateTime.Now);

                farmWalkAdapter.Paddocks = ViewModel.FarmWalk;
                for (int i = 0; i < ViewModel.FarmWalk.Count; ++i){
                    if(ViewModel.FarmWalk[i].ID == pastureCover.PaddockId){
                        ListView farmWalkList = view.FindViewById<ListView>(Resource.Id.past_paddocks);
                        var childview = farmWalkList.GetChildAt(i);
                        _activity.SafeRunOnUiThread(() => { farmWalkAdapter.GetView(i, childview, farmWalkList); });
                        return;
                    }
                }
            });
        }

        public override void Bind()
        {
            BindData();
        }

        private void BindData(bool recreateList = false)
        {
            // With no farm selected nothing is loaded, and both lists keep whatever they last
            // showed.
            if (!Settings.SelectedFarmID.HasValue)
            {
                return;
            }

            // .Date strips the time, so the farm walk loads for midnight today.
            ViewModel.LoadFarmWalk(DateTime.Now.Date);

            view.FindViewById<TextView>(Resource.Id.past_summary_heading).SetText(ViewModel.FarmWalkHeading, TextView.BufferType.Normal);

            BindPaddocks(recreateList);
        }

        /// <summary>
        /// Adapter updates are posted to the UI thread, while the summary widgets and the summary
        /// tab label are set directly on the calling thread.
        /// </summary>
        private void BindPaddocks(bool recreateList = false)
        {
            _activity.SafeRunOnUiThread(() => 
                {
                    // A fresh adapter is attached before notifying, so the list is rebuilt from
                    // the view model rather than reusing cached rows.
                    if (recreateList)
                    {
                        farmWalkAdapter = new FarmWalkListAdapter(_activity, ViewModel);
                        view.FindViewById<ListView>(Resource.Id.past_paddocks).Adapter = farmWalkAdapter;
                    }
                    farmWalkAdapter.NotifyDataSetChanged();
                });

            // Summary-only widgets update only while the summary tab is visible; otherwise they
            // keep old values until a later bind with the tab shown.
            if (ViewModel.SummaryVisible)
            {
                _activity.SafeRunOnUiThread(() => summaryListAdapter.SetData());
                // Each sort arrow is shown only when its matching view model flag is true and is
                // Gone otherwise.
                view.FindViewById<ImageView>(Resource.Id.sorting_image_paddock_name_asc).Visibility = ViewModel.SummarySortedByAreaAsc ? ViewStates.Visible : ViewStates.Gone;
                view.FindViewById<ImageView>(Resource.Id.sorting_image_paddock_name_desc).Visibility = ViewModel.SummarySortedByAreaDesc ? ViewStates.Visible : ViewStates.Gone;
                view.FindViewById<ImageView>(Resource.Id.sorting_image_latest_cover_asc).Visibility = ViewModel.SummarySortedByLastestCoverAsc ? ViewStates.Visible : ViewStates.Gone;
                view.FindViewById<ImageView>(Resource.Id.sorting_image_latest_cover_desc).Visibility = ViewModel.SummarySortedByLastestCoverDesc ? ViewStates.Visible : ViewStates.Gone;
                view.FindViewById<ImageView>(Resource.Id.sorting_image_total_growth_asc).Visibility = ViewModel.SummarySortedByAvailableDryMatterAsc ? ViewStates.Visible : ViewStates.Gone;
                view.FindViewById<ImageView>(Resource.Id.sorting_image_total_growth_desc).Visibility = ViewModel.SummarySortedByAvailableDryMatterDesc ? ViewStates.Visible : ViewStates.Gone;

                view.FindViewById<TextView>(Resource.Id.past_summary_growth_per_day).Text = ViewModel.Summary.AveragePastureGrowthDisplay;
                view.FindViewById<TextView>(Resource.Id.past_summary_cover_average).Text = ViewModel.Summary.AveragePastureCoverDisplay;
                view.FindViewById<TextView>(Resource.Id.past_pre_post_grazing_text).Text = ViewModel.Summary.PrePostGrazingDiplay;
            }

            ((TextView)view.FindViewById<Button>(Resource.Id.past_summary_summary_tab)).SetText(Html.FromHtml("Summary<br/><small><small>(" + ViewModel.SummaryTabDateMessage + ")</small></small>"), TextView.BufferType.Normal);
        }

        private void paddockListItem_Click(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Ignores taps while a transition or the resume dialog is in progress, so a double tap
            // cannot start two entry activities.
            if (Transitioning)
            {
                return;
            }
            Transitioning = true;
            ViewModel.LogPaddockClick();

            // Takes the id from whichever adapter raised the click and passes it to the entry
            // activity as a string extra.
            var id = ((sender as ListView).Adapter).GetItemId(e.Position);
            var intent = new Intent(_activity, typeof(EnterPastureCoverActivity));
            intent.PutExtra(MobileAppConstants.PADDOCK_ID, id.ToString());
            StartActivity(intent);
        }

        void CheckForResumeFarmWalk()
        {
            // Transitioning is set before the dialog appears, so paddock taps are blocked until
            // the dialog's dismiss callback clears it.
            if (ViewModel.CanContinueYesterdaysFarmWalk())
            {
                _activity.SafeRunOnUiThread(() => {
                    Transitioning = true;
                    ContinueFarmWalkDialog.Show();
                });
            }
        }

        /// <summary>
        /// Builds a new dialog each time it is read. The first handler continues yesterday's walk
        /// and the second starts a new one; both rebind so the list reflects the choice. The last
        /// callback clears Transitioning.
        /// </summary>
        public AlertDialog ContinueFarmWalkDialog => ViewModel.ContinueYesterdaysFarmWalkDialog.Build(_activity, (a, b) =>
                                                        {
                                                            ViewModel.ContinueYesterdaysFarmWalk();
                                                            Bind();
                                                        }, (a, b) =>
                                                        {
                                                            ViewModel.StartNewFarmWalk();
                                                            Bind();
                                                        }, () => Transitioning = false);
    }
}
