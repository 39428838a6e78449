/*
 * Shows one animal's details on an Android screen with six tabs (Summary, Production,
 * Reproduction, Health, Weight, Notes), using data from a ViewAnimalViewModel loaded by the animal
 * key in the starting intent. OnCreate parses the key and loads the animal. Initialise then builds
 * the tab host and fills each tab from its sub-view-model, where a DataSectionAdapter renders rows
 * straight into a LinearLayout. OnResume subscribes to download and upload service events, which
 * raise checklist dialogs or reload the notes, and OnPause removes the same handlers. The
 * Transitioning flag lets only one StartActivity or Finish through until OnResume clears it.
 * Scanning a different animal's EID opens another instance of this screen for a result, and
 * PopAllResultCode carries a close request back down that chain of screens.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Activities.AddEvent;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using TabCore = DORVIREN.MINDAMobile.Core.ViewModels.Tab;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// The screen is fixed to portrait, and with ConfigChanges.Orientation an orientation change
    /// does not recreate the activity, so fields such as _animalKey and Transitioning survive.
    /// </summary>
    [Activity(Label = "Animal details", Theme = "@style/Theme.Splash", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class ViewAnimalActivity : MindaMobileBaseActivity
    {
        /// <summary>
        /// Boolean intent extra that ViewAnimal(int) sets when it opens this screen from a scan;
        /// OnCreate turns it into _shouldPopAllOnFinish.
        /// </summary>
        public const string ScannedLookupExtraKey = "ScannedLookupExtraKey";
        /// <summary>
        /// Custom result code, cast to Result in Finish and checked in OnActivityResult. A parent
        /// that receives it finishes itself with the same code, so a chain of scanned animal
        /// screens closes one after another; Android reserves -1 for Ok and 0 for Canceled, so 2
        /// does not collide with them.
        /// </summary>
        public const int PopAllResultCode = 2;

        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(ViewAnimalActivity)}";

        /// <summary>
        /// When true, Finish reports PopAllResultCode instead of Result.Ok. It is set by the scan
        /// extra or by a child returning PopAllResultCode.
        /// </summary>
        private bool _shouldPopAllOnFinish;
        /// <summary>
        /// Parsed from the string ANIMAL_KEY extra. It is later compared with scanned animals so
        /// the current animal is not reopened, and copied to Session.AddEventAnimalKey before
        /// opening the add event screen.
        /// </summary>
        private int _animalKey;

        /// <summary>
        /// Created in BuildTabHost. The code casts its CurrentTab index straight to TabCore, so tab
        /// order and enum values are treated as one numbering.
        /// </summary>
        private TabHost Host;
        /// <summary>
        /// Set by the first StartActivity or Finish call, which then blocks later ones; cleared in
        /// OnResume when the screen becomes active again.
        /// </summary>
        protected bool Transitioning = false;

        /// <summary>
        /// Last tab the user was allowed onto. TabChanged moves back to it when the Notes tab needs
        /// a sync first; until a tab change succeeds it holds the enum's default value.
        /// </summary>
        private TabCore _previousTab;
        /// <summary>
        /// Indicator view of the Notes tab, kept so InitialiseNotes can show or hide its unread dot
        /// after each reload.
        /// </summary>
        private View _noteTab;

        /// <summary>
        /// True while a dialog that must not be dismissed is open. DidPerformScan rejects EID scans
        /// while it is set, and each dialog's final callback clears it.
        /// </summary>
        public bool DialogShownIsNotAutoDismissable { get; set; }
        /// <summary>
        /// While a holding pen event is being edited, Initialise hides the home navigation banner.
        /// </summary>
        public bool IsEditingHoldingPenEvent => Session.CurrentEditHoldingPenEvent != null;
        public ViewAnimalViewModel ViewModel { get; set; }
        public FindAnAnimalViewModel FindAnimalViewModel { get; set; }
        protected LinearLayout HomeNavigationBanner => FindViewById<LinearLayout>(Resource.Id.navigatebacktohomebanner);
        protected Button HomeNavigationButton => FindViewById<Button>(Resource.Id.navigatebacktomenu);
        protected TextView HomeNavigationText => FindViewById<TextView>(Resource.Id.navigationtextview);

        protected DiscardEventViewModel HomeDiscardViewModel = new DiscardEventViewModel();
        /// <summary>
        /// Leaving for home asks for confirmation when animal events have been recorded, when the
        /// previous section was calved-with-calf-tag, or when the session forces it; otherwise it
        /// goes straight home.
        /// </summary>
        protected bool ShowHomeDiscardDialog => HomeDiscardViewModel.AnimalEventCount > 0 ||
            Settings.PreviousSection == MindaSection.CalvedWithCalfTag ||
            Session.ForceHomeNavigationDiscard;

        public ChecklistSyncResponseViewModel SyncResponseViewModel { get; set; }

        /// <summary>
        /// Reads the intent, loads the animal, then builds the UI; Initialise is only reached when
        /// GetAnimal did not throw.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            LogHelper.Info(TAG, "On create");

            base.OnCreate(bundle);

            if (Intent.GetBooleanExtra(ScannedLookupExtraKey, false))
            {
                _shouldPopAllOnFinish = true;
            }

            // Finish is called when the ANIMAL_KEY extra is missing or is not an integer.
            if (!int.TryParse(Intent.GetStringExtra(MobileAppConstants.ANIMAL_KEY), out _animalKey))
            {
                Finish();
            }

            try
            {
                // Any exception while loading is logged and the screen closes before a view is
                // set, so the initialisers never run against an animal that did not load.
                ViewModel.GetAnimal(_animalKey);
            }
            catch (Exception ex)
            {
                LogHelper.Error(TAG, ex);
                Finish();
                return;
            }

            Initialise();
        }

        /// <summary>
        /// Initialise
        /// </summary>
        private void Initialise()
        {
            // The layout has to be set first, because every following step looks up views by id in
            // it.
            SetContentView(Resource.Layout.ViewAnimalActivity);

            // BuildTabHost must come before InitialiseNotes, since it creates _noteTab, whose
            // unread dot InitialiseNotes updates.
            BuildTabHost();
            FindViewById<TextView>(Resource.Id.txtAnimalId).Text = ViewModel.Title;

            // Set UI events.
            FindViewById<Button>(Resource.Id.btnBack).Click += BackButton_Click;

            // Event data deprecated in the tab.
            FindViewById<LinearLayout>(Resource.Id.add_event).Visibility = ViewStates.Gone;
            // Binds the add event button for the first tab shown; afterwards TabChanged switches
            // between this and ActivateNotes.
            BindAddEvent();
            InitialiseEssentials();
            InitialiseProduction();
            InitialiseReproduction();
            InitialiseHealth();

            InitialiseCondition();

            InitialiseNotes();

            // Requested start tab, defaulting to index 0. It is applied only when that tab is
            // enabled: for a male animal, asking for index 1 or 2 leaves the screen on the first
            // tab.
            var selected = Intent.GetIntExtra(MobileAppConstants.TAB_INDEX, 0);
            var absTabIndex = ((ViewGroup)Host.TabWidget).GetChildAt(selected);

            if (absTabIndex.Enabled)
            {
                Host.CurrentTab = selected;
            }

            // The banner and its handlers are only set up outside holding pen editing; both the
            // button and the text start home navigation.
            if (!IsEditingHoldingPenEvent)
            {
                HomeNavigationBanner.Visibility = ViewStates.Visible;
                HomeNavigationButton.Click += HomeNavigation_Click;
                HomeNavigationText.Enabled = true;
                HomeNavigationText.Click += HomeNavigation_Click;
            }
            else
            {
                HomeNavigationBanner.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// HomeNavigation_Click
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">EventArgs</param>
        private void HomeNavigation_Click(object sender, EventArgs e)
        {
            // The InteractionEnabled check drops taps while a dialog or navigation is already
            // running.
            if (InteractionEnabled)
            {
                if (ShowHomeDiscardDialog)
                {
                    // The two dialogs differ only in their content (saved or delete wording).
                    // Confirming either one logs the choice and clears to home, and
                    // EnableInteraction is passed as the final callback so the screen responds
                    // again once the dialog closes.
                    SafeRunOnUiThread(() =>
                    {
                        if (Session.ForceHomeNavigationSaved)
                        {
                            DialogContentHelper.Build(HomeDiscardViewModel.NavigateHomeSavedConfirmationDialog, this, delegate {
                                HomeDiscardViewModel.LogUserConfirmedNavigateHomeDeleteFromDialog("Home Navigation");
                                ClearToTileScreen();
                            }, null, EnableInteraction).Show();
                        }
                        else
                        {
                            DialogContentHelper.Build(HomeDiscardViewModel.NavigateHomeDeleteConfirmationDialog, this, delegate {
                                HomeDiscardViewModel.LogUserConfirmedNavigateHomeDeleteFromDialog("Home Navigation");
                                ClearToTileScreen();
                            }, null, EnableInteraction).Show();
                        }
                    });
                }
                else
                {
                    ClearToTileScreen();
                }
            }
        }

        /// <summary>
        /// Resets navigation state in the session and settings, throws away unsaved work, then
        /// opens the home screen. Interaction is disabled first so no further taps arrive while
        /// this runs.
        /// </summary>
        private void ClearToTileScreen()
        {
            Session.IsNavagatingHome = true;
            DisableInteraction();
            Settings.CurrentSection = MindaSection.Lookup;
            Session.ForceHomeNavigationDiscard = false;
            Session.ForceHomeNavigationSaved = false;

            // With a group in progress, create mode deletes the newly created group from the data
            // context and clears it from the session, while edit mode keeps the group as it is.
            if (Session.CurrentGroupId != null)
            {
                if (Session.CurrentGroupMode == GroupAnimalScreenMode.Create)
                {
                    // The group is removed using its id and the current herd's
                    // AnimalGroupBPNumber.
                    IoC.Get<DataContext>().Groups.Delete((Guid)Session.CurrentGroupId, Session.CurrentHerd.AnimalGroupBPNumber);
                    Session.CurrentGroupId = null;
                    Session.CurrentGroupOriginalAnimals = null;
                }
                else if (Session.CurrentGroupMode == GroupAnimalScreenMode.Edit)
                {
                    //Do Nothing
                }
            }
            else
            {
                if (Session.CurrentEventBatchExists)
                {
                    // The batch's events are cleared and the empty batch is saved before the
                    // session reference is dropped, so the discarded events are not left stored.
                    Session.CurrentEventBatch.Events.Clear();
                    Session.CurrentEventBatch.SaveBatch(false);
                    Session.CurrentEventBatch = null;
                }

                Session.ForceHomeNavigationDiscard = false;
                Settings.PreviousSectionElement = MindaSectionElement.None;
                Settings.PreviousSection = MindaSection.Lookup;
                Session.AddEventStatus = AddEventStatus.None;
            }
            // Runs through the overridden StartActivity, so the Transitioning guard applies here
            // too.
            ClearToHome();
        }

        /// <summary>
        /// Adds six tabs in a fixed order and disables Production and Reproduction for male
        /// animals. It also installs the TabChanged handler that gates the Notes tab and rebinds
        /// the bottom button for each tab.
        /// </summary>
        private void BuildTabHost()
        {
            Host = FindViewById<TabHost>(Resource.Id.viewAnimalTabHost);
            // A TabHost found by id must have Setup called before any tab is added.
            Host.Setup();

            // Summary
            var sumspec = Host.NewTabSpec("Summary");
            sumspec.SetContent(Resource.Id.tabSummaryPage);
            sumspec.SetIndicator(BuildTabView("Summary",
                Host.Context,
                Resource.Drawable.FilterSummaryIcon, false));
            Host.AddTab(sumspec);

            var prodspec = Host.NewTabSpec("Production");
            prodspec.SetContent(Resource.Id.tabProductionPage);
            // Production and Reproduction are built with the animal's male flag so they look
            // disabled for males; the later loop makes them unselectable.
            prodspec.SetIndicator(BuildTabView("Production",
                Host.Context, Resource.Drawable.production, ViewModel.AnimalIsMale));
            Host.AddTab(prodspec);

            var reproSpec = Host.NewTabSpec("Reproduction");
            reproSpec.SetContent(Resource.Id.tabReproductionPage);
            reproSpec.SetIndicator(BuildTabView("Reproduction",
               Host.Context, Resource.Drawable.Uterus, ViewModel.AnimalIsMale));
            Host.AddTab(reproSpec);

            var healthSpec = Host.NewTabSpec("Health");
            healthSpec.SetContent(Resource.Id.tabHealthPage);
            healthSpec.SetIndicator(BuildTabView("Health", Host.Context, Resource.Drawable.FilterHealthIcon, false));
            Host.AddTab(healthSpec);

            var conditionSpec = Host.NewTabSpec("Weight");
            conditionSpec.SetContent(Resource.Id.tabConditionPage);
            conditionSpec.SetIndicator(BuildTabView("Weight", Host.Context, Resource.Drawable.FilterAnimalIcon, false));
            Host.AddTab(conditionSpec);

            var notesSpec = Host.NewTabSpec("Notes");
            notesSpec.SetContent(Resource.Id.tabNotesPage);
            // Built with the current unread state, and kept so the unread dot can be updated
            // later.
            _noteTab = BuildTabView("Notes", Host.Context, Resource.Drawable.FilterQueriesIcon, false, ViewModel.AnimalNotesViewModel.HasUnreadNote);
            notesSpec.SetIndicator(_noteTab);
            Host.AddTab(notesSpec);

            // Every tab child gets a transparent background, so only the custom indicator view is
            // drawn.
            for (var i = 0; i < Host.TabWidget.TabCount; i++)
            {
                ((ViewGroup)Host.TabWidget).GetChildAt(i).SetBackgroundColor(Color.Transparent);
            }

            // Children 1 and 2 are Production and Reproduction, added in that order above;
            // disabling them stops a male animal's screen from selecting them.
            if (ViewModel.AnimalIsMale)
            {
                var child = ((ViewGroup)Host.TabWidget).GetChildAt(1);
                ((ViewGroup)Host.TabWidget).GetChildAt(2).Enabled = child.Enabled = false;
            }
            // A switch to Notes is reverted when the notes need a sync: the sync dialog opens and
            // CurrentTab goes back to _previousTab, which fires this handler again for that tab
            // and passes through the accepted branch.
            Host.TabChanged += (sender, args) =>
            {
                if (Host.CurrentTab == (int)TabCore.Notes
                    && ViewModel.AnimalNotesViewModel.DoesTabRequireSync())
                {
                    RequiredToSyncFeatureDialog.Show();
                    Host.CurrentTab = (int)_previousTab;
                }
                else
                {
                    // Accepted changes are logged with the tab's enum name, and a screen view is
                    // recorded.
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, "View tab", ((TabCore)Host.CurrentTab).ToString());

                    RecordScreenView();

                    //MINDA-488 - Clicking add button doesn't work after opening Notes tab
                    if (Host.CurrentTab == (int)TabCore.Notes)
                    {
                        // The Notes tab shows an add note button, and every other tab shows the
                        // add event button.
                        ActivateNotes();
                    }
                    else
                    {
                        BindAddEvent();
                    }

                    // Only updated on accepted changes, so a reverted Notes switch still returns
                    // to the last real tab.
                    _previousTab = (TabCore)Host.CurrentTab;
                }
            };
        }

        /// <summary>
        /// Removes every handler that OnResume adds, so a paused screen does not open dialogs or
        /// rebuild views. Removing a handler that was never added, such as the checklist ones when
        /// no checklist is open, has no effect.
        /// </summary>
        protected override void OnPause()
        {
            MindaApplication.DownloadService.EditedChecklistDownloaded -= UpdateChecklistFromDownload;
            MindaApplication.DownloadService.EditedChecklistDeletedFromDownload -= EditedChecklistDeletedFromDownload;
            MindaApplication.DownloadService.EditedChecklistCompletedFromDownload -= EditedChecklistCompletedFromDownload;
            MindaApplication.DownloadService.EditedChecklistReopenedFromDownload -= EditedChecklistReopenedFromDownload;

            MindaApplication.UploadService.UploadSuccess -= RefreshNotes;
            MindaApplication.UploadService.UploadFail -= RefreshNotes;
            MindaApplication.AnimalNotesDownloadService.RefreshFinish -= RefreshNotes;

            base.OnPause();
        }

        protected override void OnResume()
        {
            // The screen is active again, so navigation that Transitioning blocked is allowed once
            // more.
            Transitioning = false;

            // Interaction left disabled by a click that opened another screen is turned back on
            // here.
            if (!InteractionEnabled)
            {
                EnableInteraction();
            }

            // Checklist sync events only matter while a checklist is open; the notes refresh
            // handlers are added every time.
            if (Session.CurrentChecklist != null)
            {
                MindaApplication.DownloadService.EditedChecklistDownloaded += UpdateChecklistFromDownload;
                MindaApplication.DownloadService.EditedChecklistDeletedFromDownload += EditedChecklistDeletedFromDownload;
                MindaApplication.DownloadService.EditedChecklistCompletedFromDownload += EditedChecklistCompletedFromDownload;
                MindaApplication.DownloadService.EditedChecklistReopenedFromDownload += EditedChecklistReopenedFromDownload;
            }

            MindaApplication.AnimalNotesDownloadService.RefreshFinish += RefreshNotes;
            MindaApplication.UploadService.UploadSuccess += RefreshNotes;
            MindaApplication.UploadService.UploadFail += RefreshNotes;

            // Reloads notes when returning on the Notes tab, so edits made in AddNoteActivity
            // appear.
            if (Host.CurrentTab == (int)TabCore.Notes)
            {
                RefreshNotes();
            }

            base.OnResume();
        }

        #region checklist
        /// <summary>
        /// Shows the non-cancelable "checklist updated" dialog. Like the other handlers in this
        /// region it runs on the UI thread through SafeRunOnUiThread, disables interaction and sets
        /// DialogShownIsNotAutoDismissable until the dialog's final callback undoes both.
        /// </summary>
        private void UpdateChecklistFromDownload()
        {
            SafeRunOnUiThread(() =>
            {
                DisableInteraction();

                DialogShownIsNotAutoDismissable = true;

                var content = DialogContentHelper.Build(SyncResponseViewModel.ChecklistUpdatedDialog, this,
                    null, null, () =>
                    {
                        DialogShownIsNotAutoDismissable = false;
                        EnableInteraction();
                    });

                content.SetCancelable(false);
                content.SetCanceledOnTouchOutside(false);
                content.Show();
            });
        }

        /// <summary>
        /// Confirming deletes the current checklist and goes home; the other choice undeletes it
        /// and keeps this screen.
        /// </summary>
        private void EditedChecklistDeletedFromDownload()
        {
            SafeRunOnUiThread(() =>
            {
                DisableInteraction();
                HideKeyboard(null);

                DialogShownIsNotAutoDismissable = true;

                var content = DialogContentHelper.Build(SyncResponseViewModel.ChecklistDeletedDialog, this,
                    delegate
                    {
                        SyncResponseViewModel.DeleteChecklist(Session.CurrentChecklist.Id);
                        ClearToHome();
                    }, delegate
                    {
                        SyncResponseViewModel.UndeleteChecklist();
                    }, () =>
                    {
                        DialogShownIsNotAutoDismissable = false;
                        EnableInteraction();
                    });

                content.SetCancelable(false);
                content.SetCanceledOnTouchOutside(false);
                content.Show();
            });
        }

        /// <summary>
        /// Either choice records the answer; only the yes branch also leaves for home.
        /// </summary>
        private void EditedChecklistCompletedFromDownload()
        {
            SafeRunOnUiThread(() =>
            {
                DisableInteraction();
                HideKeyboard(null);

                DialogShownIsNotAutoDismissable = true;

                var content = DialogContentHelper.Build(SyncResponseViewModel.ChecklistCompletedDialog, this,
                    delegate
                    {
                        //Confirm complete = Yes
                        SyncResponseViewModel.MarkCompletedChecklistFromSync(true);
                        ClearToHome();
                    }, delegate
                    {
                        //Confirm complete = No
                        SyncResponseViewModel.MarkCompletedChecklistFromSync(false);
                    }, () =>
                    {
                        DialogShownIsNotAutoDismissable = false;
                        EnableInteraction();
                    });

                content.SetCancelable(false);
                content.SetCanceledOnTouchOutside(false);
                content.Show();
            });
        }

        /// <summary>
        /// Only informs the user, so no confirm or cancel actions are passed.
        /// </summary>
        private void EditedChecklistReopenedFromDownload()
        {
            SafeRunOnUiThread(() =>
            {
                DisableInteraction();

                DialogShownIsNotAutoDismissable = true;

                var content = DialogContentHelper.Build(SyncResponseViewModel.ChecklistReopenedDialog, this,
                    null, null, () =>
                    {
                        DialogShownIsNotAutoDismissable = false;
                        EnableInteraction();
                    });

                content.SetCancelable(false);
                content.SetCanceledOnTouchOutside(false);
                content.Show();
            });
        }
        #endregion

        /// <summary>
        /// ClearTop with SingleTop brings an existing HomeActivity in the task forward and closes
        /// the activities above it instead of stacking a new one.
        /// </summary>
        private void ClearToHome()
        {
            var intent = new Intent(ApplicationContext, typeof(HomeActivity));
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            StartActivity(intent);
        }

        /// <summary>
        /// The name argument is ignored; the screen name is always "Animal details" followed by the
        /// current tab's enum name in brackets.
        /// </summary>
        protected override void RecordScreenView(string section = default, string name = default)
        {
            TroubleshootingSupportService.Instance.RecordScreenView(section, $"Animal details ({((TabCore)Host.CurrentTab).ToString()})", this as Activity);
        }

        /// <summary>
        /// Inflates one tab header with its text, a color state list for the text and an icon
        /// wrapped in TabHostStateDrawable. showIndicator controls the unread dot, and Invisible
        /// rather than Gone keeps the header the same size with or without it.
        /// </summary>
        private View BuildTabView(string text, Context context, int resourceID, bool disabled, bool showIndicator = false)
        {
            var result = LayoutInflater.From(context).Inflate(Resource.Layout.DetailsFilterTab, null);

            result.FindViewById<TextView>(Resource.Id.tabText).Text = text;
            result.FindViewById<TextView>(Resource.Id.tabText).SetTextColor(this.Resources.GetColorStateList(Resource.Color.TabTextColor));

            var image = result.FindViewById<ImageView>(Resource.Id.tabImage);

            image.SetImageDrawable(new TabHostStateDrawable(new Drawable[] { this.Resources.GetDrawable(resourceID) }, this, image));

            result.FindViewById<LinearLayout>(Resource.Id.notesIndicator).Visibility = showIndicator ? ViewStates.Visible : ViewStates.Invisible;

            return result;
        }

        /// <summary>
        /// Only the first call starts an activity; later calls are dropped until OnResume resets
        /// Transitioning, which stops double taps from opening the same screen twice.
        /// </summary>
        public override void StartActivity(Intent intent)
        {
            if (Transitioning)
            {
                return;
            }

            Transitioning = true;
            base.StartActivity(intent);
        }

        /// <summary>
        /// Guarded like StartActivity, so a second back press during the closing animation does
        /// nothing. The result code tells the parent whether to close as well.
        /// </summary>
        public override void Finish()
        {
            if (Transitioning)
            {
                return;
            }

            Transitioning = true;

            // The result intent carries no extras; the parent only looks at the result code.
            var intent = new Intent(this, typeof(ViewAnimalActivity));

            if (_shouldPopAllOnFinish)
            {
                SetResult((Result)PopAllResultCode, intent);
            }
            else
            {
                SetResult(Result.Ok, intent);
            }
            base.Finish();
        }

        /// <summary>
        /// Loads the Summary tab's data, fills its header fields and renders the rows. Its command
        /// handler only acts on the remove command for pick-your-own group rows, and asks for
        /// confirmation before taking the animal out of the group.
        /// </summary>
        private void InitialiseEssentials()
        {
            ViewModel.EssentialsViewModel.LoadData();

            InitialiseEssentialsAnimalCharacteristics();

            var scroll = FindViewById<LinearLayout>(Resource.Id.essentialsWrapper);

            // The adapter takes a delegate rather than a list, so SetData can read the updated
            // Data after a removal.
            var essentialsAdapter = new DataSectionAdapter(this, () => ViewModel.EssentialsViewModel.Data);

            ReloadUI(scroll, essentialsAdapter);

            essentialsAdapter.CommandInvoked += (sender, e) =>
            {
                // The event args must be the row form, the extra data a GroupDataRowModel of type
                // PickYourOwn, and interaction enabled; anything else is ignored without a dialog.
                if (e.Command != essentialsAdapter.RemoveCommand)
                {
                    return;
                }

                if ((e as CommandEventArgs<DataSectionModel, DataRowModel>)?.ExtraData is not GroupDataRowModel groupRow)
                {
                    return;
                }

                if (groupRow.Type != SetType.PickYourOwn)
                {
                    return;
                }

                if (!InteractionEnabled)
                {
                    return;
                }

                // Interaction stays disabled and the scan guard stays set until the dialog's final
                // callback clears both, whichever button was used.
                DisableInteraction();

                // for some reason we get a mysterious dialog coming up after the confirmation
                // screen is shown the second time. This seems to de-risk this edge case.
                DialogShownIsNotAutoDismissable = true;

                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, "Remove animal from group");

                var confirm = ViewModel.EssentialsViewModel.RemoveAnimalDialog(groupRow.Group.Name);

                var dialog = DialogContentHelper.Build(confirm, this, delegate
                {
                    // After the removal the adapter reloads its data and the whole wrapper is
                    // rebuilt, so the removed group row disappears.
                    ViewModel.EssentialsViewModel.DeleteAnimalFromGroup(groupRow, e.Item);

                    essentialsAdapter.SetData();

                    ReloadUI(scroll, essentialsAdapter);
                }, delegate
                {
                    TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, "Remove animal from group: cancelled");
                }, () => { EnableInteraction(); DialogShownIsNotAutoDismissable = false; });

                dialog.Show();
            };
        }

        /// <summary>
        /// Clears the layout, then adds one view per adapter item with no recycled views, so each
        /// call fully rebuilds the list.
        /// </summary>
        private static void ReloadUI(LinearLayout essentialsLayout, DataSectionAdapter adapter)
        {
            essentialsLayout.RemoveAllViews();

            for (var i = 0; i < adapter.Count; i++)
            {
                essentialsLayout.AddView(adapter.GetView(i, null, null));
            }
        }

        /// <summary>
        /// Copies the identity and merit values into the header views and sets the optional parts:
        /// A2 status, calf contract, gene marker and withholding icons.
        /// </summary>
        private void InitialiseEssentialsAnimalCharacteristics()
        {
            var animalname = FindViewById<TextView>(Resource.Id.tvAnimalName);
            var animalstars = FindViewById<TextView>(Resource.Id.star);
            var productionstars = FindViewById<TextView>(Resource.Id.cow);
            var lactationMeasure = FindViewById<TextView>(Resource.Id.milk);
            var a2Status = FindViewById<TextView>(Resource.Id.a2Status);

            FindViewById<TextView>(Resource.Id.tvAnimalID).Text = ViewModel.EssentialsViewModel.AnimalID;
            FindViewById<TextView>(Resource.Id.tvAnimalOfficialID).Text = ViewModel.EssentialsViewModel.OfficialID;
            FindViewById<TextView>(Resource.Id.eid).Text = ViewModel.EssentialsViewModel.EID;
            animalname.Text = ViewModel.EssentialsViewModel.Name;
            animalstars.Text = ViewModel.EssentialsViewModel.BreedingWorth;
            productionstars.Text = ViewModel.EssentialsViewModel.ProductionWorth;

            // Before A2 status has been synced the field shows a red sync prompt in its place.
            if (ViewModel.HasSyncedA2Status)
            {
                a2Status.Text = ViewModel.EssentialsViewModel.A2Status;
            }
            else
            {
                a2Status.Text = "Please sync app";
                a2Status.SetTextColor(Resources.GetColor(Resource.Color.red));
            }

            lactationMeasure.Text = ViewModel.EssentialsViewModel.LactationWorth;
            FindViewById<TextView>(Resource.Id.animalMakeUp).Text = ViewModel.EssentialsViewModel.BreedMakeUp;
            FindViewById<TextView>(Resource.Id.age).Text = ViewModel.EssentialsViewModel.Age;
            FindViewById<TextView>(Resource.Id.birthDate).Text = ViewModel.EssentialsViewModel.DateOfBirthFormatted;

            // Without calf contract details the wrapper is emptied rather than hidden.
            if (!ViewModel.EssentialsViewModel.ShowContractCalfDetails)
            {
                var calfContractWrapper = FindViewById<LinearLayout>(Resource.Id.calfContractWrapper);
                calfContractWrapper.RemoveAllViews();
            }
            else
            {
                FindViewById<TextView>(Resource.Id.contractDetails).Text = ViewModel.EssentialsViewModel.CalfContractDetails;
            }

            if (ViewModel.EssentialsViewModel.ShowGeneMarker)
            {
                SetGeneMarkerIcon();
            }
            else
            {
                FindViewById<ImageView>(Resource.Id.genemarker).Visibility = ViewStates.Gone;
            }

            // Each withholding icon is tinted, given its drawable and shown only when its flag is
            // set; otherwise it is removed from the layout.
            if (ViewModel.EssentialsViewModel.ShowMilkWithHoldingIcon)
            {
                var milkWithHoldingIcon = FindViewById<ImageView>(Resource.Id.milkWithHolding);

                milkWithHoldingIcon.SetColorFilter(Resources.GetColor(Resource.Color.DetailsIcon));
                milkWithHoldingIcon.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.Milk));

                FindViewById<ImageView>(Resource.Id.milkWithHolding).Visibility = ViewStates.Visible;
            }
            else
            {
                FindViewById<ImageView>(Resource.Id.milkWithHolding).Visibility = ViewStates.Gone;
            }

            if (ViewModel.EssentialsViewModel.ShowMeatWithHoldingIcon)
            {
                var meatWithHoldingIcon = FindViewById<ImageView>(Resource.Id.meatWithHolding);

                meatWithHoldingIcon.SetColorFilter(Resources.GetColor(Resource.Color.DetailsIcon));
                meatWithHoldingIcon.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.Chicken));

                FindViewById<ImageView>(Resource.Id.meatWithHolding).Visibility = ViewStates.Visible;
            }
            else
            {
                FindViewById<ImageView>(Resource.Id.meatWithHolding).Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// None hides the marker and returns early. Positive, Free and Carrier each choose their
        /// own drawable and then make the view visible; any other value shows the view with
        /// whatever image it already holds.
        /// </summary>
        private void SetGeneMarkerIcon()
        {
            var geneImageView = FindViewById<ImageView>(Resource.Id.genemarker);
            var geneType = ViewModel.EssentialsViewModel.GeneTestType;

            switch (geneType)
            {
                case GeneTestProfileCode.None:
                    geneImageView.Visibility = ViewStates.Gone;
                    return;
                case GeneTestProfileCode.Positive:
                    geneImageView.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.GeneMarkerP));
                    break;
                case GeneTestProfileCode.Free:
                    geneImageView.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.GeneMarkerF));
                    break;
                case GeneTestProfileCode.Carrier:
                    geneImageView.SetImageDrawable(Resources.GetDrawable(Resource.Drawable.GeneMarkerC));
                    break;
            }

            geneImageView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Rebuilds the Production rows each time it is called; this tab has no empty-state
        /// message.
        /// </summary>
        private void InitialiseProduction()
        {
            ViewModel.ProductionViewModel.LoadData();

            var productionLayout = FindViewById<LinearLayout>(Resource.Id.productionWrapper);
            productionLayout.RemoveAllViews();

            var productionAdapter = new DataSectionAdapter(this, () => ViewModel.ProductionViewModel.Data);
            for (var i = 0; i < productionAdapter.Count; i++)
            {
                productionLayout.AddView(productionAdapter.GetView(i, null, null));
            }
        }

        /// <summary>
        /// Same pattern as Production, for the Reproduction rows.
        /// </summary>
        private void InitialiseReproduction()
        {
            ViewModel.ReproductionViewModel.LoadData();
            var reproductionLayout = FindViewById<LinearLayout>(Resource.Id.reproductionWrapper);
            reproductionLayout.RemoveAllViews();

            var reproductionAdapter = new DataSectionAdapter(this, () => ViewModel.ReproductionViewModel.Data);
            for (var i = 0; i < reproductionAdapter.Count; i++)
            {
                reproductionLayout.AddView(reproductionAdapter.GetView(i, null, null));
            }
        }

        /// <summary>
        /// The message and the row list are shown in turn: no rows shows only NoDataMessage, one or
        /// more rows shows only the list.
        /// </summary>
        private void InitialiseHealth()
        {
            ViewModel.HealthViewModel.LoadData();
            var healthWrapper = FindViewById<LinearLayout>(Resource.Id.healthWrapper);
            healthWrapper.RemoveAllViews();

            var healthAdapter = new DataSectionAdapter(this, () => ViewModel.HealthViewModel.Data);
            for (var i = 0; i < healthAdapter.Count; i++)
            {
                healthWrapper.AddView(healthAdapter.GetView(i, null, null));
            }

            var noDataContainer = FindViewById<TextView>(Resource.Id.noHealthDataContainer);
            noDataContainer.Text = ViewModel.HealthViewModel.NoDataMessage;
            noDataContainer.Visibility = ViewModel.HealthViewModel.Data.Any() ? ViewStates.Gone : ViewStates.Visible;
            healthWrapper.Visibility = ViewModel.HealthViewModel.Data.Any() ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Uses the view model's ShouldShowNoDataMessage instead of checking for rows, so the view
        /// model decides when the Weight tab counts as empty.
        /// </summary>
        private void InitialiseCondition()
        {
            ViewModel.ConditionViewModel.LoadData();
            var conditionWrapper = FindViewById<LinearLayout>(Resource.Id.conditionWrapper);
            conditionWrapper.RemoveAllViews();

            var conditionAdapter = new DataSectionAdapter(this, () => ViewModel.ConditionViewModel.Data);
            for (var i = 0; i < conditionAdapter.Count; i++)
            {
                conditionWrapper.AddView(conditionAdapter.GetView(i, null, null));
            }

            var noDataContainer = FindViewById<TextView>(Resource.Id.noConditionDataContainer);
            noDataContainer.Text = ViewModel.ConditionViewModel.NoDataMessage;
            noDataContainer.Visibility = ViewModel.ConditionViewModel.ShouldShowNoDataMessage ? ViewStates.Visible : ViewStates.Gone;
            conditionWrapper.Visibility = ViewModel.ConditionViewModel.ShouldShowNoDataMessage ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Rebuilds the Notes tab from fresh data. It is called at start-up and from RefreshNotes,
        /// and each call builds a new adapter with its own command handler in place of the removed
        /// views.
        /// </summary>
        private void InitialiseNotes()
        {
            ViewModel.AnimalNotesViewModel.LoadData();

            var notesContainerWrapper = FindViewById(Resource.Id.tabNotesPage);
            var notesSyncInfo = notesContainerWrapper.FindViewById<TextView>(Resource.Id.notesSyncInfo);
            // The sync info text is looked up inside the Notes page view.
            notesSyncInfo.Text = ViewModel.AnimalNotesViewModel.AnimalNotesDownloadedMessage;

            var notesContainer = FindViewById<LinearLayout>(Resource.Id.notesContainer);
            notesContainer.RemoveAllViews();

            var adapter = new DataSectionAdapter(this, () => ViewModel.AnimalNotesViewModel.Data);
            for (var i = 0; i < adapter.Count; i++)
            {
                notesContainer.AddView(adapter.GetView(i, null, null));
            }

            adapter.CommandInvoked += (sender, e) =>
            {
                // Only edit and remove commands on a NotesDataRowModel are handled, and only while
                // interaction is enabled.
                if (e.Command != adapter.EditCommand && e.Command != adapter.RemoveCommand)
                {
                    return;
                }

                if ((e as CommandEventArgs<DataSectionModel, DataRowModel>)?.ExtraData is not NotesDataRowModel notesRow)
                {
                    return;
                }

                var noteId = notesRow.Id;

                if (!InteractionEnabled)
                {
                    return;
                }
                DisableInteraction();

                // Edit prepares the note in the view model, marks the row read on screen and opens
                // AddNoteActivity for a result; OnResume turns interaction back on when the user
                // returns.
                if (e.Command == adapter.EditCommand)
                {
                    ViewModel.AnimalNotesViewModel.EditNote(noteId);
                    notesRow.IsUnread = false;

                    var editNoteIntent = new Intent(this, typeof(AddNoteActivity));
                    StartActivityForResult(editNoteIntent, 1);
                }

                // Remove asks for confirmation. The final callback runs after either answer and
                // re-enables interaction, clears the scan guard and reloads the notes, so the list
                // matches what was saved.
                if (e.Command == adapter.RemoveCommand)
                {
                    DialogShownIsNotAutoDismissable = true;

                    var confirm = ViewModel.AnimalNotesViewModel.DeleteAnimalDialog();
                    var dialog = DialogContentHelper.Build(confirm, this, delegate
                    {
                        ViewModel.AnimalNotesViewModel.DeleteNoteFromAnimal(noteId);
                    }, (s, evt) =>
                    {
                        TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Notes, "Delete note", "cancelled");
                    }, () => { EnableInteraction(); DialogShownIsNotAutoDismissable = false; RefreshNotes(); });

                    dialog.Show();
                }
            };

            var noDataContainer = FindViewById<TextView>(Resource.Id.noNotesMessage);
            noDataContainer.Text = ViewModel.AnimalNotesViewModel.NoDataMessage;
            noDataContainer.Visibility = ViewModel.AnimalNotesViewModel.ShouldShowNoDataMessage ? ViewStates.Visible : ViewStates.Gone;
            notesContainer.Visibility = ViewModel.AnimalNotesViewModel.ShouldShowNoDataMessage ? ViewStates.Gone : ViewStates.Visible;

            // Sets the unread dot on the Notes tab header to match the freshly loaded notes.
            _noteTab.FindViewById<LinearLayout>(Resource.Id.notesIndicator).Visibility = ViewModel.AnimalNotesViewModel.HasUnreadNote ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// Hides the Notes tab's next button and shows the add event button when the view model
        /// allows it. A click stores the animal key and marks Lookup as the previous section before
        /// AddEventActivity opens.
        /// </summary>
        private void BindAddEvent()
        {
            FindViewById<Button>(Resource.Id.btnNextPage).Visibility = ViewStates.Gone;
            var btnAddEvent = FindViewById<Button>(Resource.Id.btnAddEvent);
            btnAddEvent.Visibility = ViewModel.IfDisplayAddEventButton() ? ViewStates.Visible : ViewStates.Gone;
            btnAddEvent.Text = ViewModel.NextButtonText;
            btnAddEvent.Click += (s, e) =>
            {
                TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, $"Go to add event screen from {((TabCore)Host.CurrentTab).ToString()}");
                Session.AddEventAnimalKey = _animalKey;
                Settings.PreviousSection = MindaSection.Lookup;

                var intent = new Intent(this, typeof(AddEventActivity));
                StartActivity(intent);
            };
        }

        /// <summary>
        /// Swaps the bottom button for the Notes tab: add event is hidden, and the next button
        /// shows only with record permission for the current herd. A click sets up a new note in
        /// the view model before AddNoteActivity opens.
        /// </summary>
        private void ActivateNotes()
        {
            FindViewById<Button>(Resource.Id.btnAddEvent).Visibility = ViewStates.Gone;
            var btnNextButton = FindViewById<Button>(Resource.Id.btnNextPage);

            btnNextButton.Visibility = ViewModel.AnimalNotesViewModel.HasCurrentHerdRecordPermission ? ViewStates.Visible : ViewStates.Gone;
            btnNextButton.Text = ViewModel.AnimalNotesViewModel.NextButtonText;
            btnNextButton.Click += (s, e) =>
            {
                ViewModel.AnimalNotesViewModel.AddNote();

                var intent = new Intent(this, typeof(AddNoteActivity));
                StartActivity(intent);
            };
        }

        /// <summary>
        /// Upload and notes download events call this, so the rebuild goes through
        /// SafeRunOnUiThread before touching views.
        /// </summary>
        private void RefreshNotes() => SafeRunOnUiThread(() => InitialiseNotes());

        #region ANIMAL SCAN METHODS

        /// <summary>
        /// Hardware back goes through Finish, so the parent receives the normal or pop-all result.
        /// </summary>
        public override void OnBackPressed()
        {
            Finish();
        }

        private void BackButton_Click(object sender, EventArgs e)
        {
            Finish();
        }

        /// <summary>
        /// Returns true when the scan was accepted and handed to the UI thread, and false while a
        /// dialog that must stay open is showing.
        /// </summary>
        protected bool DidPerformScan(string eid)
        {
            if (!DialogShownIsNotAutoDismissable)
            {
                SafeRunOnUiThread(() => {
                    ViewAnimal(eid);
                });

                return true;
            }

            return false;
        }

        protected override void EidScanned(object sender, EidScannedEventArgs e) =>
          DidPerformScan(e.Eid);

        /// <summary>
        /// Looks the EID up through FindAnimalViewModel. A discarded animal opens a dialog, and any
        /// other result is compared with the current animal. Scans are ignored once Transitioning
        /// is set.
        /// </summary>
        private void ViewAnimal(string eid)
        {
            if (Transitioning)
            {
                return;
            }

            FindAnimalViewModel.Scope = LookupScope.Eid;
            FindAnimalViewModel.Eid = eid;

            var foundAnimal = FindAnimalViewModel.GetFindAnimalResult();

            if (
                foundAnimal.HasFlag(FindCowResult.CowHasBeenDiscarded)
                )
            {
                CreateDialog(FindAnimalViewModel.DialogFor(FindCowResult.CowHasBeenDiscarded));
            }
            else
            {
                // For example, showing animal 42 and scanning a tag that belongs to 57 opens a new
                // screen for 57, while scanning 42's own tag changes nothing.
                if (_animalKey != FindAnimalViewModel.Animal.AnimalKey)
                {
                    ViewAnimal(FindAnimalViewModel.Animal.AnimalKey);
                }
            }
        }

        /// <summary>
        /// Shows a dialog that keeps interaction and EID scans blocked until its final callback
        /// clears both; it does nothing while interaction is already disabled.
        /// </summary>
        private void CreateDialog(DialogContent dialog)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            DialogShownIsNotAutoDismissable = true;

            var usernameDialog = DialogContentHelper.Build(dialog, this,
                null, null, () =>
                {
                    DialogShownIsNotAutoDismissable = false;
                    EnableInteraction();
                });

            usernameDialog.Show();
        }

        /// <summary>
        /// The key is passed as a string because OnCreate parses the extra as one. The scanned flag
        /// makes the child close with PopAllResultCode.
        /// </summary>
        private void ViewAnimal(int animalKey)
        {
            var intent = new Intent(this, typeof(ViewAnimalActivity));
            intent.PutExtra(MobileAppConstants.ANIMAL_KEY, animalKey.ToString());
            intent.PutExtra(ScannedLookupExtraKey, true);

            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Lookup, $"View details");

            StartActivityForResult(intent, 1);
        }


        /// <summary>
        /// Any other result code leaves this screen open, so closing a normally opened child screen
        /// returns here.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [global::Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            // Pops the stack back to the home screen, when the back button is pressed on the animal screen
            if (resultCode == (Result)PopAllResultCode)
            {
                _shouldPopAllOnFinish = true;
                Finish();
            }
        }
        #endregion

        #region ALERTS & AUTOMATED HELPERS

        /// <summary>
        /// Builds a new dialog each time it is read. Its confirm action starts a background sync
        /// only when the device is online and no sync is already running, and marks the service as
        /// syncing right away.
        /// </summary>
        public AlertDialog RequiredToSyncFeatureDialog => DialogContentHelper.Build(
                ViewModel.AnimalNotesViewModel.RequiredToSyncFeatureDialog,
                this,
                (a, b) =>
                {
                    if (MindaApplication.ConnectivityService.IsConnected && !MindaApplication.DownloadService.IsSyncing)
                    {
                        MindaApplication.DownloadService.DoBackgroundSync();
                        MindaApplication.DownloadService.IsSyncing = true;
                    }
                }
            );

        #endregion
    }
}
