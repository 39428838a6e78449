/*
 * Introduction step of the NAIT-only workflow: it shows the NAIT message and a do-not-show
 * checkbox, and its start button begins the event and opens the first step for the session's event
 * type. The checkbox and its surrounding row both toggle the same state, which is written to the
 * view model on a background thread, and a reentrancy flag stops one toggle from triggering
 * another. Back clears the check before finishing.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using CheckboxState = DORVIREN.MINDAMobile.Android.Views.TriStateCheckbox.State;
using DORVIREN.MINDAMobile.Android.Views;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android;

[Activity(Label = "Introduction", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
public class NaitOnlyIntroductionActivity : WorkflowStepBaseActivity
{
    public NaitOnlyIntroductionViewModel ViewModel { get; set; }

    protected override string ScreenTitle
    {
        get
        {
            return "Introduction";
        }
    }

    private TriStateCheckbox _naitOnlyIntroductionCheckbox => FindViewById<TriStateCheckbox>(Resource.Id.chkNaitOnlyIntroduction);
    private View _naitOnlyIntroductionView => FindViewById<View>(Resource.Id.layoutnaitOnlyIntroduction);
    private TextView _doNotShowMessage => FindViewById<TextView>(Resource.Id.donotshowmessage);
    private bool _ignoreSelectAllCheckChanged;

    public NaitOnlyIntroductionActivity() : base(Resource.Layout.NaitOnlyIntroductionScreen)
    {
    }

    protected override void Initialise()
    {
        ForceHideDiscard = true;
        base.Initialise();

        // Navigation goes through the start button, so Next is hidden.
        Next.Visibility = ViewStates.Gone;

        Title = ViewModel.Title;
        InitialiseList();
    }

    private void InitialiseList()
    {

        _doNotShowMessage.Text = ViewModel.DoNotShowMessage;
        FindViewById<TextView>(Resource.Id.lblNaitMessage).Text = ViewModel.NaitMessage;
        FindViewById<Button>(Resource.Id.naitonly_button).Click += (sender, e) =>
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            ViewModel.StartNaitOnlyEvent();
            Intent intent = null;
            // Register and FeederCalf begin at the birth-date step and Removal at the removal-date
            // step; any other type starts no activity.
            switch (Session.CurrentNaitOnlyEventType)
            {
                case NaitOnlyType.Register:
                case NaitOnlyType.FeederCalf:
                    intent = new Intent(this, typeof(NaitOnlyBirthDateActivity));
                    break;
                case NaitOnlyType.Removal:
                    intent = new Intent(this, typeof(NaitOnlyRemovalDateActivity));
                    break;
                default:
                    break;
            }

            if (intent != null)
            {
                StartActivity(intent);
            }
        };

        // Tapping the row and tapping the checkbox both go through ToggleCheck.
        _naitOnlyIntroductionView.Click += (sender, e) =>
        {
            ToggleCheck();
        };
        _naitOnlyIntroductionCheckbox.CheckedChange += (sender, e) =>
        {
            ToggleCheck();
        };
    }

    private void ToggleCheck()
    {
        // If setting CheckboxState below raises CheckedChange, the flag makes that nested call
        // return at once instead of flipping the state back.
        if (_ignoreSelectAllCheckChanged)
            return;
        _ignoreSelectAllCheckChanged = true;
        // Checked becomes unchecked; every other state becomes checked.
        switch (_naitOnlyIntroductionCheckbox.CheckboxState)
        {
            case CheckboxState.Checked:
                _naitOnlyIntroductionCheckbox.CheckboxState = CheckboxState.Unchecked;
                // The view model is updated off the UI thread, while the checkbox itself changes
                // at once.
                ThreadHelper.RunOnBackgroundThread(() =>
                {
                    ViewModel.SetCheck(false);
                });
                break;
            default:
                _naitOnlyIntroductionCheckbox.CheckboxState = CheckboxState.Checked;
                ThreadHelper.RunOnBackgroundThread(() =>
                {
                    ViewModel.SetCheck(true);
                });
                break;
        }

        _ignoreSelectAllCheckChanged = false;
    }

    protected override void BackButton_Click(object sender, EventArgs e)
    {
        if (!InteractionEnabled)
        {
            return;
        }

        DisableInteraction();

        // Leaving through Back sets the check to false in the view model before the screen closes.
        ViewModel.SetCheck(false);
        Finish();
    }
}
