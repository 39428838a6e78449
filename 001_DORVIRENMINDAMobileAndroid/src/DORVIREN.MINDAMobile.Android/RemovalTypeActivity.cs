/*
 * Shows the removal types as a checkable list; tapping one records it on ViewModel and opens
 * RemovalPickDateActivity. When the choice is Died and ViewModel.IsNaitEnrolled is true, a dialog
 * first asks for a died subtype, which is stored on DiedViewModel before moving on. A tap disables
 * interaction, and the dialog's dismiss listener turns it back on. Each time the screen resumes,
 * the session's current event is cleared and any earlier selection is unchecked.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(
        Label = "Removal type",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class RemovalTypeActivity : WorkflowStepBaseActivity
    {
        protected override string ScreenTitle {
            get { return ViewModel.Title; }
        }

        protected override bool ShowAnimalHeader {
            // The animal header appears only when the screen is editing.
            get { return IsEdit; }
        }
		
		/// <summary>
		/// Holds the open died-type dialog so that CloseDialog can dismiss it; it is null when no
		/// dialog has been shown or after it is closed.
		/// </summary>
		protected AlertDialog CurrentDialog;
        /// <summary>
        /// Stays null until the UI-thread action queued by InitialiseList runs; OnResume and
        /// InitialiseList test it for null to choose between building the list and refreshing it.
        /// </summary>
        private EnumListAdapter<RemovalType> _removalTypeAdapter;
        private ListView _removalTypeListView;

        public RemovalTypeActivity()
            : base(Resource.Layout.RemovalTypeActivity)
        {
        }

        public RemovalTypeViewModel ViewModel { get; set; }
        public RemovalDiedTypeViewModel DiedViewModel { get; set; }

        protected override void OnResume()
        {
            base.OnResume();

            Session.CurrentEvent = null;

            // On the first resume the adapter may not exist yet. On later resumes, such as
            // returning from the date screen, RefreshList unchecks the previous choice.
            if (_removalTypeAdapter != null)
            {
                RefreshList();
            }
        }

        protected override void Initialise()
        {
            // The discard option is forced hidden unless the user came here from the Lookup
            // section.
            if (Settings.PreviousSection != MindaSection.Lookup)
                ForceHideDiscard = true;

            // Next is hidden because choosing a list item moves on by itself.
            FindViewById<Button>(Resource.Id.btnNext).Visibility = ViewStates.Invisible;
            FindViewById<Button>(Resource.Id.btnBack).Click += BackButton_Click;
            FindViewById<TextView>(Resource.Id.txtSectionTitle).Text = ViewModel.Title;

            // Runs before any tap so that DiedViewModel.OptionsList is ready when the died-type
            // dialog builds its items.
            DiedViewModel.Initialise();

            InitialiseList();
        }

        private void InitialiseList()
        {
            // The adapter is built only once; later calls just clear the selection.
            if (_removalTypeAdapter == null)
            {
                SafeRunOnUiThread(() =>
                {
                    _removalTypeListView = FindViewById<ListView>(Resource.Id.list);

                    _removalTypeListView.Adapter = _removalTypeAdapter =
                        new EnumListAdapter<RemovalType>(this, ViewModel.OptionsList, Resource.Layout.ListCheckItem);

                    _removalTypeListView.ItemClick += ListView_ItemClick;
                });
            }
            else
            {
                RefreshList();
            }
        }

        private void RefreshList()
        {
            SafeRunOnUiThread(() =>
            {
                // A null SelectedIndex means no row is checked, and NotifyDataSetChanged redraws
                // the rows.
                _removalTypeAdapter.SelectedIndex = null;
                _removalTypeAdapter.NotifyDataSetChanged();
            });
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Ignores taps while a previous tap is still being handled, so a double tap cannot
            // launch two screens or two dialogs.
            if (!InteractionEnabled)
                return;

            DisableInteraction();

            this._removalTypeAdapter.UpdateSelectedItem(e.Position, _removalTypeListView);

            var selectedRemovalType = this._removalTypeAdapter[e.Position];
            this.ViewModel.SelectType(selectedRemovalType);

            // Only Died with NAIT enrolment asks for a subtype; every other path goes straight to
            // the next screen.
            if (selectedRemovalType == RemovalType.Died)
            {
                if (ViewModel.IsNaitEnrolled)
                {
                    SafeRunOnUiThread(()
                        =>
                    {
                        // Dismisses any dialog still open from an earlier tap before a new one is
                        // shown.
                        CloseDialog();
                        HideKeyboard();
                        ShowDiedTypeDialog();
                    });
                }
                else
                {
                    GoToNextScreen();
                }
            }
            else
            {
                GoToNextScreen();
            }
        }

        private void ShowDiedTypeDialog()
        {
            var options = DiedViewModel.OptionsList;

            var arrayOptions = new List<string>();

            // Labels are added in the same order as options, so the clicked position e.Which
            // indexes options directly.
            for (int i = 0; i < options.Count; i++)
            {
                // Add item to array
                arrayOptions.Add(options[i].Description.HumanReadableString());
            }

            var builder = new AlertDialog.Builder(this);

            builder.SetTitle(DiedViewModel.SlaughteredDialog.Message);

            builder.SetItems(arrayOptions.ToArray(),
                            (s, e) =>
                            {
                                // Handle on click
                                DiedViewModel.SelectDiedType(options[e.Which]);

                                GoToNextScreen();
                            });


            // Android dismisses an items dialog when an item is picked, so this listener
            // re-enables interaction both after a pick and after a cancel.
            builder.SetOnDismissListener(new OnDismissListener(() =>
                {
                    EnableInteraction();
                }));

            CurrentDialog = builder.Create();
            CurrentDialog.Show();
        }

        protected void GoToNextScreen()
        {
            StartActivity(new Intent(this, typeof(RemovalPickDateActivity)));
        }

        protected void CloseDialog()
        {
            if (CurrentDialog != null)
            {
                CurrentDialog.Dismiss();
                // Cleared so that a second call does nothing.
                CurrentDialog = null;
            }
        }


    }
}
