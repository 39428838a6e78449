/*
 * Runs the screen where a bull is picked by a three-part birth ID (participant code, year,
 * sequence number) or from a list of recently used bulls, and passes the choice on to the mating
 * workflow. Each text change copies its field into the view model, re-filters the bull list and
 * rebinds it, while separate handlers move focus between the parts and relabel the Next button.
 * OnResume initialises the view model before anything reads it and calls SetInputState last, so
 * the fields and list reflect the view model's state. Next either saves with no animal when the
 * fields are empty, shows one dialog for the highest-priority lookup error, or saves the found
 * animal and moves on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Java.Lang;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Android.Utilities;
using InputTypes = Android.Text.InputTypes;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Bull birth ID", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class EnterBullBirthIDActivity : WorkflowStepBaseActivity
    {
        /// <summary>
        /// Created on the first bind and kept for the activity's lifetime; later binds only notify
        /// it that the filtered list changed.
        /// </summary>
        BullsListAdapter _bullListAdapter;

        protected override string ScreenTitle
        {
            get
            {
                return ViewModel.Title;
            }
        }

        public DiscardEventViewModel DiscardViewModel { get; set; }

        /// <summary>
        /// Back becomes a delete that asks for confirmation only when the event already holds
        /// animal events and the screen is not being edited from the summary.
        /// </summary>
        protected bool ShowDiscardDialog => DiscardViewModel.AnimalEventCount > 0 && !IsEdit;

        public EnterBullBirthIDViewModel ViewModel { get; set; }

        public EnterBullBirthIDActivity() : base(Resource.Layout.ENTER_BULL_BIRTH_ID) { }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel.Initialise();

            ShowKeyboard(FindViewById<EditText>(Resource.Id.CowBirthIDSequenceNumber));
            BindRecentlyUsedBulls();
            ((TextView)Back).Text = ShowDiscardDialog ? "Delete" : "Back";
            // Writing the saved parts into the fields fires their TextChanged handlers, which
            // filter and rebind the list and update the Next label.
            SetInputState();
        }

        protected override void OnPause()
        {
            HideKeyboard(FindViewById<EditText>(Resource.Id.CowBirthIDSequenceNumber));
            base.OnPause();
        }

        /// <summary>
        /// Called on resume and after every birth-ID text change; all view work is posted to the UI
        /// thread.
        /// </summary>
        void BindRecentlyUsedBulls()
        {
            // We set it up per instance of the control as Favourites can be per user
            if (_bullListAdapter == null)
            {
                SafeRunOnUiThread(() =>
                {
                    FindViewById<ListView>(Resource.Id.Bulls).Adapter = _bullListAdapter = new BullsListAdapter(this, ViewModel);
                });
            }
            else
            {
                SafeRunOnUiThread(() =>
                {
                    _bullListAdapter.NotifyDataSetChanged();
                });
            }
            SafeRunOnUiThread(() =>
            {
                var header = FindViewById<LinearLayout>(Resource.Id.RecentlyUsedContainer);
                // The "recently used" header is hidden when filtering leaves no bulls, and shown
                // again once any match.
                if (ViewModel.Bulls.Count == 0)
                {
                    header.Visibility = ViewStates.Gone;
                    return;
                }

                header.Visibility = ViewStates.Visible;
            });
        }

        protected override void Initialise()
        {
            Next.Click += NextButton_Click;

            // These view-model handlers are attached before the autofocus and uppercase handlers,
            // so on each change the view model already holds the new text when UpdateNextButton
            // reads BirthID.
            FindViewById<EditText>(Resource.Id.CowBirthIDParticipantCode).TextChanged += CowBirthIDParticipantCode_TextChanged;
            FindViewById<EditText>(Resource.Id.CowBirthIDSequenceNumber).TextChanged += CowBirthIDSequenceNumber_TextChanged;
            FindViewById<EditText>(Resource.Id.CowBirthIDYear).TextChanged += CowBirthIDYear_TextChanged;
            
            FindViewById<ListView>(Resource.Id.Bulls).ItemClick += FavouriteBulls_ItemClick;

            SetupBirthIdInputAutofocus();

            // Setting Text raises TextChanged again; the second pass finds the text already
            // uppercase and stops, so there is no loop. The cursor is put back at the end because
            // replacing the text moves it.
            FindViewById<EditText>(Resource.Id.CowBirthIDParticipantCode).TextChanged += (sender, e) =>
            {
                var editText = (EditText)sender;
                var text = editText.Text.ToUpper();
                if (editText.Text != text)
                {
                    editText.Text = text;
                    editText.SetSelection(editText.Text.Length);
                }
            };
            FindViewById<EditText>(Resource.Id.CowBirthIDSequenceNumber).TextChanged += (sender, e) =>
            {
                UpdateNextButton();
            };
            ShowKeyboard(FindViewById<EditText>(Resource.Id.CowBirthIDSequenceNumber));
        }
        void SetupBirthIdInputAutofocus()
        { 
            var BirthIdPrefix = FindViewById<EditText>(Resource.Id.CowBirthIDParticipantCode);
            var BirthIdYear = FindViewById<EditText>(Resource.Id.CowBirthIDYear);
            var BirthIdSequence = FindViewById<EditText>(Resource.Id.CowBirthIDSequenceNumber);

            BirthIdPrefix.TextChanged += (sender, e) =>
            {
                // A full four-character prefix triggers Done, which the EditorAction handler below
                // turns into a jump to the year field.
                if (BirthIdPrefix.Text.Length == 4)
                {
                    BirthIdPrefix.OnEditorAction(ImeAction.Done);
                }
                UpdateNextButton();
            };
            BirthIdPrefix.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    BirthIdYear.RequestFocus();
                }
            };

            BirthIdYear.TextChanged += (sender, e) =>
            {
                // Same auto-advance for the year: two characters move focus to the sequence
                // number.
                if (BirthIdYear.Text.Length == 2)
                {
                    BirthIdYear.OnEditorAction(ImeAction.Done);
                }
                UpdateNextButton();
            };
            BirthIdYear.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    BirthIdSequence.RequestFocus();
                }
            };
            BirthIdYear.KeyPress += (sender, e) =>
            {
                // Handled stays false so the key still reaches the field; only the key-down half
                // of a press is acted on.
                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Up)
                { 
                    return;
                }
                // Backspace in an empty year field steps back into the prefix and removes its last
                // character, e.g. prefix "ABCD" becomes "ABC" with the cursor at the end.
                if (e.KeyCode == Keycode.Del && (BirthIdYear.SelectionStart == 0) && string.IsNullOrEmpty(BirthIdYear.Text))
                {
                    // delete was pressed while cursor at index 0 and the field is empty
                    if (BirthIdPrefix.Text.Length > 0)
                    {
                        BirthIdPrefix.Text = BirthIdPrefix.Text.Remove(BirthIdPrefix.Text.Length - 1);
                    }
                    BirthIdPrefix.RequestFocus();
                    BirthIdPrefix.SetSelection(BirthIdPrefix.Text.Length);
                }
            };

            BirthIdSequence.TextChanged += (sender, e) =>
            {
                UpdateNextButton();
            };
            BirthIdSequence.EditorAction += (sender, e) =>
            {
                // The keyboard's Next or Done key on the last part acts as a press of the Next
                // button.
                if (e.ActionId == ImeAction.Next || e.ActionId == ImeAction.Done)
                {
                    NextButton_Click(sender, e);
                }
            };
            BirthIdSequence.KeyPress += (sender, e) =>
            {
                e.Handled = false;
                if (e.Event.Action == KeyEventActions.Up)
                {
                    return;
                }
                // Same backspace step-back as the year field, here from an empty sequence field
                // into the year.
                if (e.KeyCode == Keycode.Del && (BirthIdSequence.SelectionStart == 0) && string.IsNullOrEmpty(BirthIdSequence.Text))
                {
                    // delete was pressed while cursor at index 0 and the field is empty
                    if (BirthIdYear.Text.Length > 0)
                    {
                        BirthIdYear.Text = BirthIdYear.Text.Remove(BirthIdYear.Text.Length - 1);
                    }
                    BirthIdYear.RequestFocus();
                    BirthIdYear.SetSelection(BirthIdYear.Text.Length);
                }
            };
        }

        protected override void SetInputState()
        {
            FindViewById<EditText>(Resource.Id.CowBirthIDParticipantCode).SetText(ViewModel.BirthIDParticipantCode);
            FindViewById<EditText>(Resource.Id.CowBirthIDSequenceNumber).SetText(ViewModel.BirthIDSequenceNumber);
            FindViewById<EditText>(Resource.Id.CowBirthIDYear).SetText(ViewModel.BirthIDYear);
            // Focus starts on the prefix when it is blank; otherwise the prefix is taken as filled
            // and entry resumes at the year.
            if (string.IsNullOrEmpty(FindViewById<EditText>(Resource.Id.CowBirthIDParticipantCode).Text))
            {
                FindViewById<EditText>(Resource.Id.CowBirthIDParticipantCode).RequestFocus();
            }
            else
            {
                FindViewById<EditText>(Resource.Id.CowBirthIDYear).RequestFocus();
            }
            
            UpdateNextButton();
        }

        /// <summary>
        /// Label rules: edit mode always shows "Done"; otherwise "Skip" while the view model's
        /// BirthID is empty and "Next" once it has a value.
        /// </summary>
        private void UpdateNextButton()
        {
            if (IsEdit)
            {
                ((TextView)Next).Text = "Done";
                return;
            }

            if (string.IsNullOrEmpty(ViewModel.BirthID))
            {
                ((TextView)Next).Text = "Skip";
                return;
            }
            
            ((TextView)Next).Text = "Next";
        }

        void FavouriteBulls_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Disabling interaction makes a second tap on the list return here without acting.
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();
            var animal = ((BullsListAdapter)FindViewById<ListView>(Resource.Id.Bulls).Adapter)[e.Position];

            // The chosen bull's birth ID and the animal itself are written to the event, so a list
            // tap skips the lookup that Next performs.
            ViewModel.BirthID = animal.BirthId;
            ViewModel.UpdateEvent(animal);

            if (IsEdit)
            {
                /*
                *      Are we coming from the summary page? finish(), rather than start a summary activity again,
                *      this will provide a very similiar summary activity as the original
                *      but everything will be updated.     
                **/
                Finish();
            }
            else
            {
                StartActivity(typeof(MatingChooseAnimalActivity));
            }
        }

        private void CowBirthIDParticipantCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.BirthIDParticipantCode = FindViewById<EditText>(Resource.Id.CowBirthIDParticipantCode).Text;
            ViewModel.FilterBulls();
            BindRecentlyUsedBulls();
        }

        private void CowBirthIDSequenceNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.BirthIDSequenceNumber = FindViewById<EditText>(Resource.Id.CowBirthIDSequenceNumber).Text;
            ViewModel.FilterBulls();
            BindRecentlyUsedBulls();
        }

        private void CowBirthIDYear_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.BirthIDYear = FindViewById<EditText>(Resource.Id.CowBirthIDYear).Text;
            ViewModel.FilterBulls();
            BindRecentlyUsedBulls();
        }

        public override void ShowKeyboard(View pView)
        {
            Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
        }

        AlertDialog CreateDialog(DialogContent dialog)
        {
            return DialogContentHelper.Build(dialog, this, null, null, EnableInteraction);
        }

        /// <summary>
        /// Priority order for reporting lookup failures: NoHerd first, then IsFemale, then
        /// NotFound.
        /// </summary>
        List<FindCowResult> PrioritisedErrorResults => new List<FindCowResult>
        {
            FindCowResult.NoHerd, FindCowResult.IsFemale, FindCowResult.NotFound
        };

        /// <summary>
        /// Walks the priority list and returns the first flag set in the combined result, or null
        /// when none is set. Example: IsFemale together with NotFound returns IsFemale.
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

        private void NextButton_Click(System.Object sender, EventArgs e)
        {
            // Also guards the keyboard route from the sequence field, which calls this method
            // directly.
            if (!Next.Enabled)
            {
                return;
            }

            DisableInteraction();

            // Empty fields mean the step is skipped: the event is updated with no animal and the
            // workflow moves on.
            if (ViewModel.EmptyFields)
            {
                SaveAndNext(null);
                return;
            }

            var findCowResult  = ViewModel.GetFindAnimalResult();

            var primaryErrorResult = GetPrimaryErrorResult(findCowResult);

            // Only one dialog is shown even if the lookup reported several problems.
            if (primaryErrorResult != null)
            {
                CreateDialog(ViewModel.DialogFor(primaryErrorResult.Value)).Show();
                return;
            }

            SaveAndNext(ViewModel.Animal);
        }


        /*
         *      EditMode: are we coming from the event summary page?  
         *      if so - after saving changes - rather than start a new 
         *      summary event activity - Finish() - go back to the original summary
         */
        void SaveAndNext(Animal animal)
        {
            ViewModel.UpdateEvent(animal);

            if (IsEdit)
            {
                Finish();
            }
            else
            {
                var intent = new Intent(this, typeof(MatingChooseAnimalActivity));
                StartActivity(intent);
            }
        }

        // Override the default back button handling - if the discard dialog exists then we want to show that
        protected override void BackButton_Click(object sender, EventArgs eventArgs)
        {
            DisableInteraction();
            if (ShowDiscardDialog)
            {
                SafeRunOnUiThread(() =>
                {
                    var dialog = DiscardViewModel.BackDiscardConfirmationDialog;
                    // Confirming logs the deletion and finishes the activity; the last argument is
                    // EnableInteraction, as in CreateDialog.
                    DialogContentHelper.Build(dialog, this, (_, _) =>
                    {
                        DiscardViewModel.LogUserConfirmedDeleteFromDialog();
                        Finish();
                    }, null, EnableInteraction).Show();
                });
            }
            else
            {
                base.BackButton_Click(sender, eventArgs);
            }
        }
    }
}
