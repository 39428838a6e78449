/*
 * Runs the screen where a bull code is typed or a recently used semen batch is picked for a mating
 * event. Typing updates the view model's BullCode and the Next button's enabled state; Next
 * validates the code, updates the event and opens semen batch entry. Picking a batch sets both
 * code and batch and jumps past that step, to cow selection, animal choice or back to the summary
 * when editing. The keyboard is hidden when there is more than one favourite batch and otherwise
 * shown after a short delay.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Android.Utilities;
using System;
using System.Threading;
using DORVIREN.MINDAMobile.Android.Utils;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Bull code", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class EnterBullCodeActivity : WorkflowStepBaseActivity
    {
        protected override string ScreenTitle => ViewModel.Title;

        /// <summary>
        /// The animal header is shown only while editing an existing event.
        /// </summary>
        protected override bool ShowAnimalHeader => IsEdit;

        public EnterBullCodeViewModel ViewModel { get; set; }

        /// <summary>
        /// Looked up from the layout on every access rather than cached.
        /// </summary>
        EditText _bullCode => FindViewById<EditText>(Resource.Id.BullCode);

        public EnterBullCodeActivity() : base(Resource.Layout.ENTER_BULL_CODE) { }

        protected override void SetInputState()
        {

        }

        protected override void OnResume()
        {
            base.OnResume();
            // Set on every resume so the field always offers the numeric keyboard.
            _bullCode.InputType = InputTypes.ClassNumber;
            ViewModel.Initialise();
            // Setting the text fires BullCode_TextChanged, which copies it into the view model and
            // refreshes Next.
            _bullCode.SetText(ViewModel.BullCode);
            BindRecentlyUsedBatches();
        }

        /// <summary>
        /// A new adapter is built on every call instead of being reused.
        /// </summary>
        void BindRecentlyUsedBatches()
        {
            SafeRunOnUiThread(() =>
            {
                // We set it up per instance of the control as Favourites can be per user

                FindViewById<ListView>(Resource.Id.RecentlyUsedBulls).Adapter
                    = new FavouriteBatchesListAdapter(this, ViewModel);
                var header = FindViewById<LinearLayout>(Resource.Id.RecentlyUsedBullsContainer);
                
                // With two or more batches the keyboard is hidden so the list stays visible; with
                // one or none it is shown after a delay. With zero batches the header is also
                // hidden.
                if (ViewModel.FavouriteBatches.Count > 1)
                {
                    HideKeyboard(_bullCode);
                }
                else
                {
                    ShowKeyboardAfterDelay(_bullCode);
                }
              
                if (ViewModel.FavouriteBatches.Count == 0)
                {
                    header.Visibility = ViewStates.Gone;
                    return;
                }

                header.Visibility = ViewStates.Visible;
            });
        }

        void FavouriteBatches_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            var batch = ((FavouriteBatchesListAdapter)FindViewById<ListView>(Resource.Id.RecentlyUsedBulls).Adapter)[e.Position];
            // Setting the text fires BullCode_TextChanged first, so the view model holds the
            // chosen code before IsBullCodeValid runs.
            _bullCode.Text = batch.BullCode.ToString();
            ViewModel.SemenBatch = batch.BatchCode;
            ViewModel.SelectBatch(batch);
            
            if (ViewModel.IsBullCodeValid())
            {
                ViewModel.UpdateEvent();
                if (IsEdit)
                {
                    // With saved data the existing summary is brought back (ClearTop removes the
                    // activities above it); otherwise this screen just finishes.
                    if (ViewModel.Event.HasSavedData)
                    {
                        var intent = new Intent(this, typeof(MatingEventSummaryActivity));
                        intent.AddFlags(ActivityFlags.ClearTop);
                        StartActivity(intent);
                    }
                    else
                    {
                        Finish();
                    }
                }
                else
                {
                    if (ViewModel.HasCowsToMate)
                    {
                        var intent = new Intent(this, typeof(SelectCowsToMateActivity));
                        StartActivity(intent);
                    }
                    else
                    {
                        var intent = new Intent(this, typeof(MatingChooseAnimalActivity));
                        StartActivity(intent);
                    }
                }
            }
            else
            {
                SafeRunOnUiThread(() =>
                {
                    InvalidBullCodeDialog.Show();
                });
            }
        }

        protected override void OnPause()
        {
            HideKeyboard(_bullCode);
            base.OnPause();
        }

        protected override void Initialise()
        {
            ForceShowDiscard = true;
            Next.Click += NextButton_Click;

            if (IsEdit)
            {
                ((TextView)Next).Text = "Done";
            }
            _bullCode.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Next || e.ActionId == ImeAction.Done)
                {
                    // The keyboard's Next or Done key is routed through the same handler,
                    // including its Enabled check.
                    NextButton_Click(sender, e);
                }
            };

            UpdateNextButton();
            var textView = (TextView)_bullCode;
            textView.TextChanged += BullCode_TextChanged;
            // The nested small tags shrink the hint text in the field.
            textView.HintFormatted = Html.FromHtml("<small><small><small>" 
                                                  + ViewModel.FormatHelperText 
                                                  + "</small></small></small>");
            textView.SetHintTextColor(ApplicationContext.Resources.GetColor(Resource.Color.DORVIREN_File_Number_Entry_Hint_Light_Grey));
            
            // Caps typed input at the view model's MaxFieldLength characters.
            textView.SetFilters(new IInputFilter[] {new InputFilterLengthFilter(ViewModel.MaxFieldLength)});
            FindViewById<ListView>(Resource.Id.RecentlyUsedBulls).ItemClick += FavouriteBatches_ItemClick;
        }

        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            // We need to setup NextButton correctly after EnableInteraction sets its initial state,
            // otherwise it sets it back to enabled=true
            UpdateNextButton();
        }

        void UpdateNextButton()
        {
            // Next is enabled only while interaction is allowed and the view model says the code
            // can go forward.
            Next.Enabled = InteractionEnabled && ViewModel.CanNext;
        }

        private void BullCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            ViewModel.BullCode = _bullCode.Text;
            UpdateNextButton();
        }

        void NextButton_Click(object sender, EventArgs e)
        {
            if (!Next.Enabled)
            {
                return;
            }

            DisableInteraction();
            
            var bullCode = _bullCode.Text;

            if (ViewModel.IsBullCodeValid())
            {
                ViewModel.UpdateEvent();

                // In edit mode without saved data, finishing returns to the screen that opened
                // this one without opening batch entry.
                if (IsEdit && !ViewModel.Event.HasSavedData)
                {
                    Finish();
                    return;
                }
                var intent = new Intent(this, typeof(EnterSemenBatchActivity));

                if (IsEdit)
                {
                    // Passes edit mode on, so the semen batch screen also works in edit mode.
                    intent.PutExtra("IsEdit", true);
                }
                StartActivity(intent);
            }
            else
            {
                SafeRunOnUiThread(() =>
                {
                    InvalidBullCodeDialog.Show();
                });
            }
        }

        protected void ShowKeyboardAfterDelay(View pView = null, CancellationToken? cancellationToken = null)
        {
            // The work runs on a pool thread that sleeps about 100 ms, then posts to the UI thread
            // to show the keyboard. Cancellation is checked only after the delay, and a null view
            // means whatever has focus at that moment.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Thread.Sleep(100);
                SafeRunOnUiThread(() =>
                {
                    if (cancellationToken?.IsCancellationRequested == true)
                    {
                        return;
                    }

                    if (pView == null)
                    {
                        pView = CurrentFocus;
                    }

                    var inputMethodManager = GetSystemService(
                        Context.InputMethodService) as InputMethodManager;
                    inputMethodManager!.ShowSoftInput(pView, ShowFlags.Implicit);
                });
            });
        }
        protected void HideKeyboard(View pView = null)
        {
            if (pView == null)
            {
                pView = CurrentFocus;
            }

            var inputMethodManager = GetSystemService(
                Context.InputMethodService) as InputMethodManager;
            // A null view falls back to the currently focused view, whose window token is used to
            // hide the keyboard.
            inputMethodManager!.HideSoftInputFromWindow(pView.WindowToken, 0);
        }

        /// <summary>
        /// A new dialog is built on each access.
        /// </summary>
        public AlertDialog InvalidBullCodeDialog => DialogContentHelper.Build(ViewModel.InvalidBullCodeDialog, this, null, null, EnableInteraction);
    }
}
