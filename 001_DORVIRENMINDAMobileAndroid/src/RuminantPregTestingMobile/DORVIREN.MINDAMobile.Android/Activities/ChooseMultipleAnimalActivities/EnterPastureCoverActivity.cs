/*
 * Lets the user step through paddocks one at a time and type a pasture cover value for each,
 * moving with next/previous buttons or the keyboard's action key. Initialise reads the paddock id
 * from the intent, loads the paddocks into the view model and selects the starting one. Every move
 * copies the edit text into ViewModel.PastureCover before calling Next or Previous, then
 * UpdateComponents redraws the screen from the view model's current paddock. The Done button, the
 * keyboard's Done action and the "Finish" label on the last paddock all go through SaveAndFinish,
 * which stores the text, saves and closes the activity. Interaction is disabled while each move
 * runs and enabled again afterwards.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using AText = Android.Text;
using AView = Android.Views.View;
using Res = DORVIREN.MINDAMobile.Android.Resource;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Pasture cover", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class EnterPastureCoverActivity : WorkflowStepBaseActivity
    {
        private readonly string TAG = string.Format("{0} {1}", MobileAppConstants.TAG, nameof(EnterPastureCoverActivity));

        public EnterPastureCoverViewModel ViewModel { get; set; }

        protected override string ScreenTitle => ViewModel.Title;

        public EnterPastureCoverActivity() : base(Res.Layout.EnterPastureCover) { }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set before base.OnCreate so the flag is already in place while the base activity's
            // creation runs.
            ForceHideBanner = true;
            base.OnCreate(savedInstanceState);
        }

        Button _nextPaddockButton, _previousPaddockButton;
        TextView _titleText;
        EditText _pastureCoverEditText;
        TextView _priorText;
        TextView _helperText;
        ImageView _helperTextIcon;

        protected override void Initialise()
        {
            var paddockId = -1;
            // The activity is closed when the intent carries a true "Finish" extra, or when the
            // paddock id extra is missing or not an integer. Finish only asks Android to close the
            // activity, so the rest of Initialise still runs. Because of short-circuiting, a true
            // "Finish" extra leaves paddockId at -1, while a failed parse of "abc" sets it to 0.
            if ((Intent.Extras != null && Intent.Extras.Get("Finish") != null && Intent.Extras.GetBoolean("Finish")) ||
                !int.TryParse(Intent.GetStringExtra(MobileAppConstants.PADDOCK_ID), out paddockId))
            {
                Finish();
            }

            // Paddocks are loaded as of the current time, before the current paddock is chosen
            // from them.
            ViewModel.LoadPaddocks(DateTime.Now);
            ViewModel.SetCurrentPaddock(paddockId);

            // The shared Next button is hidden in favour of Done. Done disables interaction and
            // saves, and nothing enables it again because the activity finishes.
            Next.Visibility = ViewStates.Gone;
            Done.Visibility = ViewStates.Visible;
            Done.Click += (sender, e) =>
            {
                DisableInteraction();
                SaveAndFinish();
            };
            _nextPaddockButton = FindViewById<Button>(Res.Id.next_paddock_button);
            _previousPaddockButton = FindViewById<Button>(Res.Id.previous_paddock_button);
            _titleText = FindViewById<TextView>(Res.Id.pasture_cover_paddock_title);
            _pastureCoverEditText = FindViewById<EditText>(Res.Id.pasture_cover_edit_text);
            _helperText = FindViewById<TextView>(Res.Id.paddock_helper_text);
            _helperTextIcon = FindViewById<ImageView>(Res.Id.paddock_helper_text_icon);
            _priorText = FindViewById<TextView>(Res.Id.pasture_cover_prior);

            _nextPaddockButton.Click += (sender, e) => GoToNextScreen();
            _previousPaddockButton.Click += (sender, e) => GoToPreviousScreen();
            // The keyboard's action key mirrors the buttons: Next moves on and Done saves and
            // closes. Setting Handled stops the default editor handling, and any other action id
            // is left unhandled.
            _pastureCoverEditText.EditorAction += (sender, args) =>
            {
                if (args.ActionId == ImeAction.Next)
                {
                    GoToNextScreen();
                    args.Handled = true;
                }
                else if (args.ActionId == ImeAction.Done)
                {
                    SaveAndFinish();
                    args.Handled = true;
                }
            };

            ShowKeyboard(_pastureCoverEditText);

            UpdateComponents();
        }

        protected override void OnResume()
        {
            // OnPause hides the keyboard, so it is requested again on every resume.
            ShowKeyboard(_pastureCoverEditText);
            base.OnResume();
        }

        protected override void OnPause()
        {
            HideKeyboard(_pastureCoverEditText, 0);

            base.OnPause();
        }

        /// <summary>
        /// The text is written to the view model and saved before Finish, so the current paddock's
        /// entry is stored even when nothing moved away from it.
        /// </summary>
        private void SaveAndFinish()
        {
            ViewModel.PastureCover = _pastureCoverEditText.Text;
            ViewModel.SaveCurrentPasture();
            Finish();
        }

        /// <summary>
        /// The view argument is ignored; the keyboard is requested for the whole window through its
        /// soft input mode.
        /// </summary>
        public override void ShowKeyboard(AView pView)
        {
            // Make the keyboard visible
            Window.SetSoftInputMode(SoftInput.StateVisible);
        }

        /// <summary>
        /// The typed value goes to the view model before Previous so the paddock being left keeps
        /// its entry. There is no null check here because the previous button is Gone when there is
        /// no previous paddock.
        /// </summary>
        void GoToPreviousScreen()
        {
            DisableInteraction();
            ViewModel.PastureCover = _pastureCoverEditText.Text;
            ViewModel.Previous();
            UpdateComponents();
            EnableInteraction();
        }

        /// <summary>
        /// When there is no next paddock, this path saves and closes instead. That is how both the
        /// "Finish" button label and the keyboard's Next action end the flow.
        /// </summary>
        void GoToNextScreen()
        {
            DisableInteraction();
            ViewModel.PastureCover = _pastureCoverEditText.Text;
            if (ViewModel.NextPaddock != null)
            {
                ViewModel.Next();
                UpdateComponents();
                EnableInteraction();
            }
            else
            {
                SaveAndFinish();
            }
        }

        /// <summary>
        /// Redraws every control from the view model on the UI thread, after each move and once at
        /// startup.
        /// </summary>
        void UpdateComponents()
        {
            SafeRunOnUiThread(() => {
                _titleText.Text = ScreenTitle;
                _pastureCoverEditText.HintFormatted = global::Android.Text.Html.FromHtml("<small><small><small> Today's cover </small></small></small>");
                _pastureCoverEditText.SetHintTextColor(ApplicationContext.Resources.GetColor(Res.Color.LightGrey1));
                // The helper text appears only for a paddock that is not in rotation. Invisible,
                // rather than Gone, keeps the space it takes in the layout.
                if (ViewModel.CurrentPaddock.InRotation)
                {
                    _helperText.Visibility = ViewStates.Invisible;
                    _helperTextIcon.Visibility = ViewStates.Invisible;
                }
                else
                {
                    _helperText.Visibility = ViewStates.Visible;
                    _helperTextIcon.Visibility = ViewStates.Visible;
                    _helperText.Text = ViewModel.HelperText;
                }
                _priorText.Text = ViewModel.PreviousPastureCoverText;

                // The label shows the next paddock's name cut to 17 characters including the
                // opening bracket. For example, "(North River Flats Paddock" becomes "(North River
                // F...", followed by ") ". The keyboard's action key switches to Next to match.
                if (ViewModel.NextPaddock != null)
                {
                    _nextPaddockButton.SetText(global::Android.Text.Html.FromHtml("Next <br> <small><small> " + TrimAndEllipse("(" + ViewModel.NextPaddock.Name, 17) + ") </small></small>"), TextView.BufferType.Spannable);
                    _pastureCoverEditText.ImeOptions = ImeAction.Next;
                    _nextPaddockButton.Visibility = ViewStates.Visible;
                }
                else
                {
                    // On the last paddock the button keeps its visibility, reads "Finish", and the
                    // keyboard's action becomes Done, which goes through SaveAndFinish.
                    _nextPaddockButton.Text = "Finish";
                    _pastureCoverEditText.ImeOptions = ImeAction.Done;
                }

                if (ViewModel.PreviousPaddock != null)
                {
                    _previousPaddockButton.SetText(global::Android.Text.Html.FromHtml("Previous <br> <small><small> " + TrimAndEllipse("(" + ViewModel.PreviousPaddock.Name, 17) + ") </small></small>"), TextView.BufferType.Spannable);
                    _previousPaddockButton.Visibility = ViewStates.Visible;
                }
                else
                {
                    // Hidden on the first paddock, so GoToPreviousScreen is reached only when a
                    // previous paddock exists.
                    _previousPaddockButton.Visibility = ViewStates.Gone;
                }

                // Always using Append instead of Text= to avoid the cursor position jumping to the start
                _pastureCoverEditText.Text = "";
                _pastureCoverEditText.Append(ViewModel.PastureCover);
            });
        }

        /// <summary>
        /// The paddock buttons are enabled and disabled together with the base controls, so
        /// repeated taps cannot start a second move while one is in progress.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            _nextPaddockButton.Enabled = true;
            _previousPaddockButton.Enabled = true;
        }

        protected override void DisableInteraction()
        {
            base.DisableInteraction();
            _nextPaddockButton.Enabled = false;
            _previousPaddockButton.Enabled = false;
        }

        /// <summary>
        /// A string longer than the limit is cut to limit minus 3 characters plus "...", giving
        /// exactly limit characters; a string at or under the limit is returned unchanged. The
        /// limit must be at least 3 for Substring to work.
        /// </summary>
        private string TrimAndEllipse(string stringToTrim, int limit)
        {
            if (stringToTrim.Length > limit)
            {
                return stringToTrim.Substring(0, limit - 3) + "...";
            }
            return stringToTrim;
        }
    }
}
