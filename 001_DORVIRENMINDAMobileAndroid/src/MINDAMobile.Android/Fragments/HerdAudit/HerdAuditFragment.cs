/*
 * Lists herd audits, with a search filter, a create button, and a resume or delete action on each
 * item. UpdateList builds the RecyclerView adapter on its first call and afterwards only swaps in
 * ViewModel.FilteredHerdAudits. It runs when the view model raises ItemsChanged and directly from
 * OnResume and delete. Bind only starts LoadHerdAudits on a thread pool thread; views change
 * through UpdateList. OnResume resets navigation and search, refreshes, and subscribes to download
 * refreshes. OnPause unsubscribes and hides the keyboard.
 */
namespace DORVIREN.MINDAMobile.Android.Fragments;

using Adapters;
using global::Android.Content;
using global::Android.OS;
using global::Android.Views;
using global::Android.Views.InputMethods;
using global::Android.Widget;
using Activities.HerdAudit;
using Core;
using Core.Domain;
using Core.Services;
using Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System.Linq;
using System.Threading;
using global::Android.Text;
using AndroidX.RecyclerView.Widget;
using AlertDialog = global::Android.App.AlertDialog;

[ScreenDescription("Herd Audit")]
public class HerdAuditFragment : BaseSectionFragment
{
    private View view;
    private HomeActivity _activity;
    private HerdAuditsListAdapter _auditsAdapter;
    protected Button CreateHerdAuditButton => view.FindViewById<Button>(Resource.Id.select_animal_button);
    protected RecyclerView HerdAuditsList => view.FindViewById<RecyclerView>(Resource.Id.RecyclerView);
    protected TextView SearchBox => view.FindViewById<TextView>(Resource.Id.SearchBox);

    private ApplicationSession _session => IoC.Get<ApplicationSession>();

    #region Overriddes

    public HerdAuditHomeViewModel ViewModel { get; set; }

    public override MindaSection SectionType => MindaSection.HerdAudit;

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        base.OnCreateView(inflater, container, savedInstanceState);

        view = inflater.Inflate(Resource.Layout.herd_audit_layout, container, false);
        _activity = Activity as HomeActivity;
        Initialise();

        return view;
    }

    void Initialise()
    {
        ViewModel.ReloadDataCacheFromSession();

        CreateHerdAuditButton.Click += (sender, e) =>
        {
            if (Transitioning) return;

            Transitioning = true;
            // The view model decides whether a new audit starts at the introduction screen or goes
            // straight to naming.
            var nextIntent = new Intent(_activity, ViewModel.ShouldShowHerdAuditIntrodutionScreen
                ? typeof(HerdAuditIntroductionActivity)
                : typeof(HerdAuditNameActivity));

            _activity.StartActivity(nextIntent);
        };

        SearchBox.TextChanged += Search_TextChanged;
        // The nested small tags shrink the rendered hint text.
        SearchBox.HintFormatted =
            Html.FromHtml($"<small><small> Search herd audits </small></small>");

        // UpdateList moves its work onto the UI thread itself, so this event may be raised from
        // any thread.
        ViewModel.ItemsChanged += ViewModel_ItemsChanged;

        HerdAuditsList.SetLayoutManager(new LinearLayoutManager(Activity));
        HerdAuditsList.SetOnScrollListener(new RecyclerViewHideKeyboardScrollListener(Activity));
    }

    void ViewModel_ItemsChanged() => UpdateList();

    #endregion

    void Search_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
    {
        // Each text change re-filters at once; the filtered list reaches the screen through
        // UpdateList.
        ViewModel.Search = e.Text.ToString();
        ViewModel.Filter();
    }


    protected virtual void DownloadService_RefreshSuccess()
    {
        // The refresh event may arrive off the UI thread, so Bind is marshalled back.
        Activity.SafeRunOnUiThread(() => Bind());
    }

    public override void OnResume()
    {
        base.OnResume();
        // Cleared so taps work again after returning from a screen this fragment launched.
        Transitioning = false;

        // Setting a different text raises TextChanged, which re-filters with an empty search.
        SearchBox.Text = string.Empty;

        // Showing the cached list first means the screen is filled before the background load in
        // Bind finishes.
        UpdateList();
        Bind();
        MindaApplication.DownloadService.RefreshSuccess += DownloadService_RefreshSuccess;
    }

    public override void OnPause()
    {
        MindaApplication.DownloadService.RefreshSuccess -= DownloadService_RefreshSuccess;
        // CurrentFocus is null when no view has focus, and then there is no window token to hide
        // the keyboard from.
        if (_activity.CurrentFocus != null)
        {
            HideKeyboard(_activity.CurrentFocus);
        }
        base.OnPause();
    }

    public override void Bind()
    {
        // The loading panel appears only before the first successful load.
        if (!ViewModel.HasLoadedHerdAudits)
        {
            _activity.SafeRunOnUiThread(() =>
            {
                view.FindViewById(Resource.Id.DownloadingContent).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.HerdAuditsContainer).Visibility = ViewStates.Gone;
            });
        }

        ThreadPool.QueueUserWorkItem(w =>
        {
            // This lambda changes no views; UpdateList hides the loading panel and shows the list.
            ViewModel.LoadHerdAudits();
        });
    }

    #region Methods

    private void HerdAudits_ItemClicked(HerdAuditModel selectedHerdAudit)
    {
        if (Transitioning) return;

        Transitioning = true;

        // When the view model reports the audit's group as deleted, the audit is not resumed. A
        // dialog that can't be cancelled is shown, and its button is the only path that clears
        // Transitioning.
        if (ViewModel.ShowGroupDeletedDialog(selectedHerdAudit))
        {
            ViewModel.RecordAnalyticsOnGroupDeletedTapped(selectedHerdAudit);

            var dialog = DialogContentHelper.Build(ViewModel.GroupDeletedDialog, (global::Android.App.Activity)Activity,
                (s, e) => Transitioning = false,
                null);

            dialog.SetCancelable(false);
            dialog.SetCanceledOnTouchOutside(false);
            dialog.Show();
            return;
        }

        // The audit is made current in the view model before the summary screen opens.
        ViewModel.ResumeHerdAudit(selectedHerdAudit);
        _activity.StartActivity(new Intent(_activity, typeof(HerdAuditSummaryActivity)));
    }

    private void HerdAudits_DeleteItemClicked(HerdAuditModel model)
    {
        // Removal runs only from the dialog's confirming callback; dismissing the dialog leaves
        // the audit in place.
        var deleteAlert = DialogContentHelper.Build(ViewModel.GetRemoveHerdAuditDialog(model.Name), Activity, (s, e) =>
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.HerdAudit, "Deleted herd audit", model.Name);
            ViewModel.RemoveHerdAudit(model.Id);
            UpdateList();
            _auditsAdapter.SetData(ViewModel.FilteredHerdAudits);
        });
        deleteAlert.Show();
    }

    void UpdateList()
    {
        _activity.SafeRunOnUiThread(() =>
        {
            // The adapter is created lazily on the first UI pass and reused afterwards.
            if (_auditsAdapter == null)
            {
                _auditsAdapter = new HerdAuditsListAdapter(_activity, ViewModel.FilteredHerdAudits, HerdAudits_ItemClicked,
                                HerdAudits_DeleteItemClicked);
                HerdAuditsList.SetAdapter(_auditsAdapter);
            }
            else
            {
                _auditsAdapter.SetData(ViewModel.FilteredHerdAudits);
            }
            view.FindViewById(Resource.Id.DownloadingContent).Visibility = ViewStates.Gone;
            view.FindViewById(Resource.Id.HerdAuditsContainer).Visibility = ViewStates.Visible;
            view.FindViewById<TextView>(Resource.Id.no_results_textview).Text = ViewModel.NoHerdAuditsMessage;
            // The no-results message is visible only when the filtered list is empty.
            view.FindViewById<TextView>(Resource.Id.no_results_textview).Visibility =
                ViewModel.FilteredHerdAudits.Any() ? ViewStates.Gone : ViewStates.Visible;
        });
    }

    public void HideKeyboard(View view, HideSoftInputFlags flags = HideSoftInputFlags.None)
    {
        // The parameter named view shadows the field, so this hides the keyboard for whichever
        // view is passed in.
        var inputMethodManager = Activity.GetSystemService(Context.InputMethodService) as InputMethodManager;
        inputMethodManager.HideSoftInputFromWindow(view.WindowToken, flags);
    }
    #endregion
}
