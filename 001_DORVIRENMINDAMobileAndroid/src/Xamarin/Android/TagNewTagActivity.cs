/*
 * Lets the user type a new tag or pick one from a filtered list of unassigned tags, then validates
 * it before saving it to the event. Typing writes ViewModel.Tag, and the view model's TagChanged
 * event runs UpdateUIState. UpdateUIState validates, sets Next, and queues ApplyFilter on a worker
 * thread; the list is refreshed when UnassignedTagsFilterUpdated fires. Both Next and a list tap
 * go through TryGoNext, which either shows a dialog for the validation result or saves. A save
 * finishes back to the caller in edit mode, and otherwise opens the summary.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;

using System.Threading;
using DORVIREN.MINDAMobile.Core.Domain;
using Android.Text;
using DORVIREN.MINDASuite.Core.Android;
using Android.Views.InputMethods;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "New tag", ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class TagNewTagActivity : WorkflowStepBaseActivity
    {
        private readonly string TAG = string.Format("{0} {1}", MobileAppConstants.TAG, "TagNewTagActivity");
        private UnassignedTagListAdapter _adapter;
        /// <summary>
        /// Set when typed text differs from ViewModel.Tag, and cleared after a save. While it is
        /// set, OnResume skips LoadDataFromEvent.
        /// </summary>
        private bool _userEdited;

        public TagNewTagViewModel ViewModel { get; set; }
        protected override string ScreenTitle => ViewModel.Title;

        /// <summary>
        /// These view properties call FindViewById on every access.
        /// </summary>
        public EditText NewTag => FindViewById<EditText>(Resource.Id.tagTagValue);

        public Button ChangeTagRangeButton => FindViewById<Button>(Resource.Id.changeTagRange);

        public ListView UnassignedTagsList => FindViewById<ListView>(Resource.Id.tagTableData);

        public TextView NoAvailableTagsText => FindViewById<TextView>(Resource.Id.noAvailableTagsText);

        public RelativeLayout LoadingRoot => FindViewById<RelativeLayout>(Resource.Id.mainLoadingRoot);

        public TagNewTagActivity() : base(Resource.Layout.TagNewTagActivity)
        {
        }

        protected override void Initialise()
        {
            ForceShowDiscard = true;

            if (IsEdit)
            {
                Next.Text = "Done";
            }

            ViewModel.Initialise();

            NewTag.TextChanged += Tag_TextChanged;

            ChangeTagRangeButton.Click += ChangeTagRangeButton_Click;

            ViewModel.TagChanged += (s, e) =>
            {
                UpdateUIState();
            };

            Next.Click += NextButton_Click;

            // The adapter gets a delegate rather than a list, so it always reads the view model's
            // current FilteredUnassignedTagList.
            _adapter = new UnassignedTagListAdapter(this, () => ViewModel.FilteredUnassignedTagList);
            UnassignedTagsList.Adapter = _adapter;
            UnassignedTagsList.ItemClick += ListView_ItemClick;

            // Any scroll of the list hides the keyboard.
            UnassignedTagsList.ScrollStateChanged += (s, e) =>
            {
                ClearFocus();
            };

            ViewModel.UnassignedTagsFilterUpdated += UnassignedTagsFilterUpdated;


            NewTag.EditorAction += (sender, e) =>
            {
                // The keyboard's Done or Next action goes through the Next button's handler, but
                // only when CanNext is true; otherwise nothing happens.
                if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Next)
                {
                    if (ViewModel.CanNext)
                    {
                        Next.PerformClick();
                    }
                }
            };
        }

        private void ChangeTagRangeButton_Click(object sender, EventArgs e)
        {
            DisableInteraction();

            Intent tagRangeIntent = new Intent(this, typeof(TagChangeTagRangeActivity));
            StartActivity(tagRangeIntent);
        }

        protected override void OnResume()
        {
            // The loading view stays up until UnassignedTagsFilterUpdated reports the filtered
            // list.
            LoadingRoot.Visibility = ViewStates.Visible;
            NoAvailableTagsText.Visibility = ViewStates.Gone;
            UnassignedTagsList.Visibility = ViewStates.Gone;

            if (!_userEdited)
            {
                // if user has edited, don't load data from event otherwise we wipe their input
                ViewModel.LoadDataFromEvent();
            }

            ViewModel.Reload();

            // Setting Text raises Tag_TextChanged, but the text already equals ViewModel.Tag, so
            // _userEdited is not set. SetSelection(Length) puts the cursor at the end; for "123"
            // that is position 3.
            NewTag.Text = ViewModel.Tag;
            NewTag.SetSelection(ViewModel.Tag.Length);

            UpdateUIState();

            ShowKeyboard(NewTag);

            base.OnResume();
        }

        private void ClearFocus()
        {
            HideKeyboard(NewTag, HideSoftInputFlags.None);
        }

        protected override void OnPause()
        {
            HideKeyboard(NewTag, HideSoftInputFlags.NotAlways);

            base.OnPause();
        }

        protected override void SetInputState()
        {
        }

        private void Tag_TextChanged(object sender, TextChangedEventArgs e)
        {
            string newText = NewTag.Text;

            // The comparison keeps programmatic text sets from counting as user edits.
            if (ViewModel.Tag != newText)
            {
                ViewModel.Tag = newText;
                _userEdited = true;
            }
        }

        private void UpdateUIState()
        {
            ViewModel.UpdateValidation();
            UpdateNextButton();

            // Filtering runs off the UI thread, and its result arrives through
            // UnassignedTagsFilterUpdated.
            ThreadPool.QueueUserWorkItem(w => ViewModel.ApplyFilter());
        }

        private void UnassignedTagsFilterUpdated(object sender, EventArgs e)
        {
            // The update is marshalled to the UI thread because filtering was queued on a worker
            // thread.
            SafeRunOnUiThread(() =>
            {
                _adapter.SetData();

                LoadingRoot.Visibility = ViewStates.Gone;

                if (ViewModel.FilteredUnassignedTagList.Any())
                {
                    NoAvailableTagsText.Visibility = ViewStates.Gone;
                    UnassignedTagsList.Visibility = ViewStates.Visible;
                }
                else
                {
                    NoAvailableTagsText.Text = ViewModel.NoTagsMessage;
                    NoAvailableTagsText.Visibility = ViewStates.Visible;
                    UnassignedTagsList.Visibility = ViewStates.Gone;
                }
            });
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            // The tag is revalidated before the CanNext check. If CanNext is false, interaction is
            // re-enabled and the step stays on this screen.
            UpdateUIState();

            if (!ViewModel.CanNext)
            {
                EnableInteraction();
                return;
            }

            TryGoNext();
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var viewModel = _adapter[e.Position];

            if (viewModel == null)
            {
                return;
            }

            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            // A picked tag replaces the typed text and is validated straight away, with no need to
            // press Next.
            ViewModel.Tag = viewModel.Tag.ToString();
            ViewModel.UpdateValidation();

            TryGoNext();
        }

        private void TryGoNext()
        {
            // Invalid-format and already-used tags only show a dialog that re-enables interaction.
            // For a tag already used on a pending event, confirming saves anyway. Every other
            // result saves directly.
            switch (ViewModel.ValidationResult)
            {
                case TagValidationResult.InvalidFormat:
                    DialogContentHelper.Build(ViewModel.InvalidTagDialog, this, null, null, () => EnableInteraction()).Show();

                    break;

                case TagValidationResult.AlreadyUsed:
                    DialogContentHelper.Build(ViewModel.TagAlreadyInUseDialog, this, null, null, () => EnableInteraction()).Show();

                    break;

                case TagValidationResult.AlreadyUsedOnPendingEvent:
                    DialogContentHelper.Build(ViewModel.TagAlreadyAssignedInPendingEventDialog, this, (s, e) =>
                    {
                        SaveAndNext();
                    }, null, () => EnableInteraction()).Show();

                    break;

                default:
                    SaveAndNext();
                    break;
            }
        }

        private void SaveAndNext()
        {
            ViewModel.UpdateEvent();

            // Clearing the flag means the next resume reloads the tag from the event.
            _userEdited = false;

            if (IsEdit)
            {
                Finish();
            }
            else
            {
                var screen = new Intent(this, typeof(TagEventSummaryActivity));
                StartActivity(screen);
            }
        }

        protected override void DisableInteraction()
        {
            base.DisableInteraction();

            ChangeTagRangeButton.Enabled = false;
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();

            ChangeTagRangeButton.Enabled = true;

            UpdateNextButton();
        }

        private void UpdateNextButton()
        {
            // This is also called after enabling, so Next stays disabled while the tag cannot
            // proceed.
            Next.Enabled = InteractionEnabled && ViewModel.CanNext;
        }
    }
}
