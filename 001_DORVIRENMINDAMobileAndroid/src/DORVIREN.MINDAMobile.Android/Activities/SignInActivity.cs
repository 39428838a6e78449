/*
 * Launcher screen that either skips straight to home or signs the user in. An existing access
 * token goes home without loading the sign-in layout. Otherwise the username and password are
 * handed to SignInViewModel. The sign-in result chooses between loading herds and showing one of
 * several dialogs. After a successful sign-in, SideMenuViewModel loads the herds. With two or more
 * herds the form is swapped for a list; tapping a herd stores its BP number in Settings and then
 * goes home.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// The app's first screen: goes straight home when a user is signed in; otherwise signs the user in and, when the
    /// user has more than one herd, lets them choose the herd to work with.
    /// </summary>
    [Activity(Label = "MINDA", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class SignInActivity : MindaNoTitleBaseActivity
    {
        /// <summary>
        /// Starts as an empty array, not null, so _herds can always be indexed safely even before
        /// any herds are loaded.
        /// </summary>
        private Herd[] _herds = new Herd[0];

        public SignInViewModel ViewModel { get; set; }

        public SideMenuViewModel HerdsViewModel { get; set; }

        protected override bool AnalyticsNoSection => true;

        private EditText Username => FindViewById<EditText>(Resource.Id.signin_username);
        private EditText Password => FindViewById<EditText>(Resource.Id.signin_password);
        private Button SignInButton => FindViewById<Button>(Resource.Id.signin_button);
        private View Progress => FindViewById(Resource.Id.signin_progress);
        private View SignInForm => FindViewById(Resource.Id.signin_form);
        private View HerdChoice => FindViewById(Resource.Id.signin_herd_choice);
        private ListView HerdsList => FindViewById<ListView>(Resource.Id.signin_herds);

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (Settings.AccessToken != null)
            {
                GoHome();
                return;
            }

            // The layout is only loaded on this path, so the view lookups below are only valid
            // after this line.
            SetContentView(Resource.Layout.SignIn);

            SignInButton.Click += (s, e) => SignIn();
            // The click position indexes _herds, which lines up with the list because the adapter
            // is built from the same array in the same order.
            HerdsList.ItemClick += (s, e) => ChooseHerd(_herds[e.Position]);
        }

        protected override void DisableInteraction()
        {
            base.DisableInteraction();
            // Ties the sign-in button to the interaction state, so it cannot be tapped while a
            // sign-in is running.
            SignInButton.Enabled = false;
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            SignInButton.Enabled = true;
        }

        private async void SignIn()
        {
            // The fields are copied first, so CanSignIn judges the text currently on screen.
            ViewModel.Username = Username.Text;
            ViewModel.Password = Password.Text;

            if (!InteractionEnabled || !ViewModel.CanSignIn)
            {
                return;
            }

            // The offline dialog is shown without disabling interaction, so the user can simply
            // tap again later.
            if (!MindaApplication.ConnectivityService.IsConnected)
            {
                ViewModel.NoInternetConnectionErrorDialog.Build(this).Show();
                return;
            }

            DisableInteraction();
            HideKeyboard(Password);
            Progress.Visibility = ViewStates.Visible;

            var result = await ViewModel.SignIn();

            Progress.Visibility = ViewStates.Gone;
            // Interaction comes back before the result is handled, so the dialogs' retry actions
            // can call SignIn again.
            EnableInteraction();

            switch (result)
            {
                case SignInResult.Success:
                    ChooseHerdOrGoHome();
                    break;
                case SignInResult.InvalidCredentials:
                    // The dialog's action opens the web address in a browser through ActionView.
                    ViewModel.SignInFailedDialog.Build(this, (s, e) =>
                        StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(MobileAppConstants.MINDA_WEB_URL)))).Show();
                    break;
                case SignInResult.NoHerdsOrFarms:
                    ViewModel.NoHerdsOrFarmsAvailableDialog.Build(this, (s, e) =>
                        StartActivity(new Intent(this, typeof(NoHerdsHelpActivity)))).Show();
                    break;
                // Any result other than the three listed above lands here; the retry action calls
                // SignIn again, which re-reads both fields.
                default:
                    ViewModel.MINDAWebErrorDialog.Build(this, (s, e) => SignIn()).Show();
                    break;
            }
        }

        /// <summary>With more than one herd the user picks one; the sign in has already chosen the first.</summary>
        private void ChooseHerdOrGoHome()
        {
            HerdsViewModel.LoadHerdsAndFarms();
            _herds = HerdsViewModel.AvailableHerds.ToArray();

            // Zero or one herd goes home at once; with three herds the form is hidden and all
            // three are listed.
            if (_herds.Length < 2)
            {
                GoHome();
                return;
            }

            SignInForm.Visibility = ViewStates.Gone;
            HerdChoice.Visibility = ViewStates.Visible;
            HerdsList.Adapter = new ArrayAdapter<string>(this, Resource.Layout.simple_list_row, _herds.Select(h => h.DisplayName).ToArray());
        }

        private void ChooseHerd(Herd herd)
        {
            // Only the herd's BP number is stored; the home screen starts after it.
            Settings.SelectedHerdBPNumber = herd.AnimalGroupBPNumber;
            GoHome();
        }

        private void GoHome()
        {
            // ChangingActivity is set before the switch. Finish then removes this screen, so Back
            // from home does not return to sign-in.
            ChangingActivity = true;
            StartActivity(new Intent(this, typeof(HomeActivity)));
            Finish();
        }
    }
}
