/*
 * Calving summary screen that lists every recorded field of the current calving event. Each row
 * opens its entry screen again with the IsEdit extra set. OnResume calls SetInputState, so the
 * rows are redrawn every time the user comes back from an edit. The Ready button saves the event:
 * a holding pen event is updated, an unsent event is updated, and otherwise the calving is
 * completed. Control then returns to temp tag resolution, herd audit or home. Every action first
 * checks or clears the shared InteractionEnabled state, so repeated taps are ignored. The
 * confirmation dialogs receive EnableInteraction so the screen can be used again afterwards.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Summary", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    [NavigationScreen(EventScreen.CalvingSummary)]
    public class CalvingEventSummaryActivity : CalvingWorkflowStepBaseActivity<CalvingSummaryViewModel>, IEventSummaryActivity
    {
        /// <summary>
        /// The animal header is not shown on this screen.
        /// </summary>
        protected override bool ShowAnimalHeader { get { return false; } }
        protected override string ScreenTitle => ViewModel.Title;

        /// <summary>
        /// These three buttons are assigned in Initialise and switched on and off by the
        /// interaction overrides below.
        /// </summary>
        private Button AddTwinButton { get; set; }
        private Button RemoveButton { get; set; }
        private Button AddAnotherCowButton { get; set; }

        public CalvingEventSummaryActivity() : base(Resource.Layout.calvingEventSummary)
        {
        }

        protected override void Initialise()
        {

            ForceShowDiscard = true;

            // The standard done button is hidden; the ready button below takes its place and
            // routes to DoneButton_Click.
            FindViewById<Button>(Resource.Id.done).Visibility = ViewStates.Gone;

            var ReadyButton = FindViewById<Button>(Resource.Id.ready_button);
            ReadyButton.Visibility = ViewStates.Visible;

            ReadyButton.Click += DoneButton_Click;
            RemoveButton = FindViewById<Button>(Resource.Id.remove_button);
            AddTwinButton = FindViewById<Button>(Resource.Id.add_twin_button);
            // Interaction is turned off before the delete confirmation appears; the dialog is
            // built with EnableInteraction as a callback.
            RemoveButton.Click += (s, e) =>
            {
                DisableInteraction();
                DeleteConfirmation.Show();
            };
            AddAnotherCowButton = FindViewById<Button>(Resource.Id.add_another_cow_button);
            FindViewById<View>(Resource.Id.event_date).Click
                += delegate
                {
                    StartEdit(typeof(CalvingPickDateActivity), "Date");
                };
            FindViewById<View>(Resource.Id.event_cow).Click
                += delegate
                {
                    // The dam cannot be changed while a holding pen event is being edited; the tap
                    // is ignored.
                    if (!IsEditingHoldingPenEvent) {
                        StartEdit(typeof(EnterCowNumberActivity), "Dam");
                    }
                };

            FindViewById<View>(Resource.Id.event_sex).Click
                += delegate
                {
                    StartEdit(typeof(EnterCalfSexActivity), "Calf sex");
                };

            FindViewById<View>(Resource.Id.event_fate).Click
                += delegate
                {
                    StartEdit(typeof(EnterCalfFateActivity), "Calf fate");
                };

            FindViewById<View>(Resource.Id.event_production_type).Click
                += delegate
                {
                    StartEdit(typeof(CalvingProductionTypeActivity), "Production");
                };

            FindViewById<View>(Resource.Id.event_holding).Click
                += delegate
                {
                    StartEdit(typeof(CalvingCurrentLocationActivity), "Location");
                };

            FindViewById<View>(Resource.Id.event_death_reason).Click
                += delegate
                {
                    StartEdit(typeof(EnterAssistanceActivity), "Assistance");
                };

            FindViewById<View>(Resource.Id.event_notes).Click
                += delegate
                {
                    StartEdit(typeof(EnterNotesActivity), "Notes");
                };

            FindViewById<View>(Resource.Id.event_comments).Click += delegate
            {
                StartEdit(typeof(EnterCommentsActivity), "Comments");
            };

            // OnResume sets this row's visibility again based on the temp tag colour setting.
            FindViewById<View>(Resource.Id.event_temp_tag_colour).Visibility = IsEditingHoldingPenEvent
                ? ViewStates.Invisible
                : ViewStates.Visible;
         
            // An uploaded event cannot gain a twin or another cow. Both buttons are hidden and no
            // click handlers are attached.
            if (ViewModel.Event.Status == EventStatus.Uploaded)
            {
                AddTwinButton.Visibility = ViewStates.Gone;
                AddAnotherCowButton.Visibility = ViewStates.Gone;
            }
            else
            {
                // Events from a herd audit cannot add another cow, but twins can still be added.
                if (ViewModel.IsEventFromHerdAudit)
                {
                    AddAnotherCowButton.Visibility = ViewStates.Gone;
                }
                else
                {
                    AddAnotherCowButton.Visibility = ViewStates.Visible;
                    AddAnotherCowButton.Click += (s, e) =>
                   {
                       DisableInteraction();
                       AddCalvingToAnotherCowButton();
                   };
                }
                AddTwinButton.Visibility = ViewStates.Visible;
                AddTwinButton.Click += (s, e) =>
                {
                    DisableInteraction();

                    AddTwins();
                };
            }

            // If the birth ID can be edited, the birth ID entry opens; otherwise the temporary tag
            // entry opens.
            FindViewById<View>(Resource.Id.event_calf_id).Click
               += delegate
               {
                   if (ViewModel.CanEditBirthID)
                   {
                       StartEdit(typeof(EnterCalfIDActivity), "Calf ID");
                   }
                   else
                   {
                       StartEdit(typeof(EnterTemporaryTagActivity), "Temp tag ID");
                   }
               };
        }

        /// <summary>
        /// Runs each time the screen returns to the front, for example after an edit screen, so
        /// every displayed value is refreshed.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            SetInputState();

            // The colour row is shown and tappable only when tag colours are turned on and the
            // calf has a temp tag rather than an editable birth ID.
            if (Settings.UseTemporaryTagColours && !ViewModel.CanEditBirthID)
            {
                FindViewById<View>(Resource.Id.event_temp_tag_colour).Visibility = ViewStates.Visible;
                FindViewById<View>(Resource.Id.event_temp_tag_colour).Click += delegate
                {
                    StartEdit(typeof(EnterTemporaryTagColourActivity), "Temp tag colour");
                };
            }
            else
            {
                FindViewById<View>(Resource.Id.event_temp_tag_colour).Visibility = ViewStates.Gone;
            }

            if (IsEditingUnsent || IsEditingHoldingPenEvent)
            {
                // The dirty check runs on a thread pool thread. The Back label is then set on the
                // UI thread, because Android views may only be changed there. It reads "Discard"
                // when there are unsaved changes.
                System.Threading.ThreadPool.QueueUserWorkItem((w) =>
                {
                    ViewModel.CheckIfUnsentEventIsDirty();

                    SafeRunOnUiThread(() =>
                    {
                        Back.Text = ViewModel.IsEventDirty ? "Discard" : "Back";
                    });
                });
            }

            // Editing a holding pen event hides the add and remove actions, even if Initialise
            // made them visible.
            if (IsEditingHoldingPenEvent)
            {
                AddTwinButton.Visibility = ViewStates.Gone;
                RemoveButton.Visibility = ViewStates.Gone;
                AddAnotherCowButton.Visibility = ViewStates.Gone;
            }
        }

        private void DoneButton_Click(object sender, EventArgs e)
        {
            // Ignores taps while another action is running, then blocks further taps until this
            // one finishes.
            if (!InteractionEnabled)
            {
                return;
            }
            DisableInteraction();

            // A holding pen event is saved and the flow exits straight away, skipping the temp tag
            // and herd audit routing below.
            if (IsEditingHoldingPenEvent)
            {
                ViewModel.UpdateHoldingPenEvent();
                ExitEventFlowFromSummary();
                return;
            }

            if (IsEditingUnsent)
            {
                ViewModel.UpdateUnsentEvent();
            }
            else
            {
                // A new event is completed here; an unsent event is only updated.
                ViewModel.CompleteCalving(false);
            }

            // While temp tags are still left to resolve, the user goes back to the resolver.
            // ClearTop removes any activities stacked above an existing instance of it.
            if (ViewModel.IsResolvingTempTag && ViewModel.TempTagsRemaining)
            {
                var intent = new Intent(this, typeof(ResolveTempTagActivity));
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
            }
            else
            {
                if (ViewModel.IsEventFromHerdAudit)
                {
                    ClearToHerdAudit();
                }
                else
                {
                    ClearToHome();
                }
            }
        }

        /// <summary>
        /// Does nothing when interaction is off. Otherwise it blocks further taps, records the
        /// analytics label and starts the edit screen with the extra "IsEdit" set to true.
        /// </summary>
        private void StartEdit(Type editActivityType, string analyticsLabel)
        {
            if (InteractionEnabled)
            {
                DisableInteraction();
                ViewModel.TrackSummaryEdit(analyticsLabel);
                var intent = new Intent(this, editActivityType);
                intent.PutExtra(nameof(IsEdit), true);
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Copies each display string from the view model into its row. A value equal to
        /// TapToRecordText is drawn in grey as a placeholder; any other value is drawn in black.
        /// Example: when no dam is recorded, CowDisplay equals TapToRecordText and appears grey.
        /// </summary>
        protected override void SetInputState()
        {
            FindViewById<TextView>(Resource.Id.event_date_display).Text = ViewModel.EventDate;
            FindViewById<TextView>(Resource.Id.event_cow_display).Text = ViewModel.CowDisplay;

            if (ViewModel.CowDisplay == ViewModel.TapToRecordText)
            {
                FindViewById<TextView>(Resource.Id.event_cow_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey_text_title));
            }
            else
            {
                FindViewById<TextView>(Resource.Id.event_cow_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black_text));
            }

            FindViewById<TextView>(Resource.Id.event_sex_display).Text = ViewModel.CalfSexDisplay;
            if (ViewModel.CalfSexDisplay == ViewModel.TapToRecordText)
            {
                FindViewById<TextView>(Resource.Id.event_sex_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey_text_title));
            }
            else
            {
                FindViewById<TextView>(Resource.Id.event_sex_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black_text));
            }

            FindViewById<TextView>(Resource.Id.event_fate_display).Text = ViewModel.CalfFateDisplay;
            if (ViewModel.CalfFateDisplay == ViewModel.TapToRecordText)
            {
                FindViewById<TextView>(Resource.Id.event_fate_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey_text_title));
            }
            else
            {
                FindViewById<TextView>(Resource.Id.event_fate_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black_text));
            }

            // With an editable birth ID, the calf ID row appears only for a reared fate. Without
            // one, the same row shows the temp tag ID and label and its visibility is left as it
            // is.
            if (ViewModel.CanEditBirthID)
            {
                if (ViewModel.IsRearedFate)
                {
                    FindViewById<View>(Resource.Id.event_calf_id).Visibility = ViewStates.Visible;

                    FindViewById<TextView>(Resource.Id.event_calf_id_display).Text = ViewModel.CalfIDDisplay;
                    FindViewById<TextView>(Resource.Id.event_calf_id_label).Text = ViewModel.CalfIDLabel;
                    if (ViewModel.CalfIDDisplay == ViewModel.TapToRecordText)
                    {
                        FindViewById<TextView>(Resource.Id.event_calf_id_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey_text_title));
                    }
                    else
                    {
                        FindViewById<TextView>(Resource.Id.event_calf_id_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black_text));
                    }
                }
                else
                {
                    FindViewById<View>(Resource.Id.event_calf_id).Visibility = ViewStates.Gone;
                }
            }
            else
            {
                FindViewById<TextView>(Resource.Id.event_calf_id_display).Text = ViewModel.TempTagIDDisplay;
                FindViewById<TextView>(Resource.Id.event_calf_id_label).Text = ViewModel.TempTagIDLabel;
                if (ViewModel.TempTagIDDisplay == ViewModel.TapToRecordText)
                {
                    FindViewById<TextView>(Resource.Id.event_calf_id_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey_text_title));
                }
                else
                {
                    FindViewById<TextView>(Resource.Id.event_calf_id_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black_text));
                }
            }

            // The location and production rows need both NAIT enrolment and a reared fate; if
            // either is false, both rows are hidden.
            if (!ViewModel.IsNaitEnrolled || !ViewModel.IsRearedFate)
            {
                FindViewById<View>(Resource.Id.event_holding).Visibility = ViewStates.Gone;
                FindViewById<View>(Resource.Id.event_production_type).Visibility = ViewStates.Gone;
            }
            else
            {
                FindViewById<View>(Resource.Id.event_holding).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.event_holding_display).Text = ViewModel.LocationDisplay;
                FindViewById<TextView>(Resource.Id.event_holding_label).Text = ViewModel.LocationLabel;
                if (ViewModel.LocationDisplay == ViewModel.TapToRecordText)
                {
                    FindViewById<TextView>(Resource.Id.event_holding_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey_text_title));
                }
                else
                {
                    FindViewById<TextView>(Resource.Id.event_holding_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black_text));
                }

                FindViewById<View>(Resource.Id.event_production_type).Visibility = ViewStates.Visible;
                FindViewById<TextView>(Resource.Id.event_production_type_display).Text = ViewModel.ProductionDisplay;
                FindViewById<TextView>(Resource.Id.event_production_type_label).Text = ViewModel.ProductionLabel;
                if (ViewModel.ProductionDisplay == ViewModel.TapToRecordText)
                {
                    FindViewById<TextView>(Resource.Id.event_production_type_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey_text_title));
                }
                else
                {
                    FindViewById<TextView>(Resource.Id.event_production_type_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black_text));
                }
            }

            // The colour text is set only when a colour exists and the colour setting is on;
            // otherwise the earlier text stays.
            if (ViewModel.Event.Data.TemporaryTagColour.HasValue && Settings.UseTemporaryTagColours)
            {
                FindViewById<TextView>(Resource.Id.event_temp_tag_colour_display).Text = ViewModel.TagColourDisplay;
            }

            FindViewById<TextView>(Resource.Id.event_notes_display).Text = ViewModel.NotesDisplay;
            FindViewById<TextView>(Resource.Id.event_notes_label).Text = ViewModel.NotesLabel;
            if (ViewModel.NotesDisplay == ViewModel.TapToRecordText)
            {
                FindViewById<TextView>(Resource.Id.event_notes_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey_text_title));
            }
            else
            {
                FindViewById<TextView>(Resource.Id.event_notes_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black_text));
            }

            FindViewById<TextView>(Resource.Id.event_comments_display).Text = ViewModel.CommentsDisplay;
            FindViewById<TextView>(Resource.Id.event_comments_label).Text = ViewModel.CommentsLabel;
            if (ViewModel.CommentsDisplay == ViewModel.TapToRecordText)
            {
                FindViewById<TextView>(Resource.Id.event_comments_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey_text_title));
            }
            else
            {
                FindViewById<TextView>(Resource.Id.event_comments_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black_text));
            }

            FindViewById<TextView>(Resource.Id.event_death_reason_display).Text = ViewModel.AssistanceDisplay;
            FindViewById<TextView>(Resource.Id.event_death_reason_label).Text = ViewModel.AssistanceLabel;
            if (ViewModel.AssistanceDisplay == ViewModel.TapToRecordText)
            {
                FindViewById<TextView>(Resource.Id.event_death_reason_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.grey_text_title));
            }
            else
            {
                FindViewById<TextView>(Resource.Id.event_death_reason_display).SetTextColor(ApplicationContext.Resources.GetColor(Resource.Color.black_text));
            }

            var naitCalfIDMessageLayout = FindViewById<LinearLayout>(Resource.Id.naitCalfIDRequiredMessageLayout);
            var naitCalfIDMessageDivider = FindViewById(Resource.Id.naitCalfIDRequiredMessageDivider);
            var naitCalfIDMessageDisplay = FindViewById<TextView>(Resource.Id.naitCalfIDRequiredMessage);

            // FindViewById returns null when the layout lacks a view, so the NAIT message is
            // updated only if all three views exist. The layout and divider are shown only for a
            // non-empty message.
            if (naitCalfIDMessageLayout != null && naitCalfIDMessageDivider != null && naitCalfIDMessageDisplay != null)
            {
                naitCalfIDMessageDivider.Visibility = naitCalfIDMessageLayout.Visibility = !string.IsNullOrEmpty(ViewModel.NaitEnrolledMessage ) ? ViewStates.Visible : ViewStates.Gone;
                naitCalfIDMessageDisplay.Text = ViewModel.NaitEnrolledMessage;
            }
        }

        /// <summary>
        /// Extends the base enable to the three extra buttons on this screen.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal();
            RemoveButton.Enabled = true;
            AddTwinButton.Enabled = true;
            AddAnotherCowButton.Enabled = true;
        }

        /// <summary>
        /// Extends the base disable to the three extra buttons on this screen.
        /// </summary>
        protected override void DisableInteraction()
        {
            base.DisableInteraction();
            RemoveButton.Enabled = false;
            AddTwinButton.Enabled = false;
            AddAnotherCowButton.Enabled = false;
        }

        /// <summary>
        /// An unsent edit with changes asks before discarding; without changes it cancels the edit
        /// and closes. A changed holding pen event asks before leaving, and its positive action
        /// exits the flow. Every other case exits at once.
        /// </summary>
        protected override void BackButton_Click(object sender, EventArgs e)
        {
            DisableInteraction();

            if (IsEditingUnsent)
            {
                if (ViewModel.IsEventDirty)
                {
                    SafeRunOnUiThread(() =>
                    {
                        CancelEditConfirmation.Show();
                    });
                }
                else
                {
                    ViewModel.CancelUnsentEdit();
                    Finish();
                }
            }
            else if (IsEditingHoldingPenEvent && ViewModel.IsEventDirty)
            {
                var dialog = DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this,
                     (s, evt) =>
                     {
                         ExitEventFlowFromSummary();
                     }, null
                    , EnableInteraction);

                dialog.Show();
            }
            else
            {
                ExitEventFlowFromSummary();
            }
        }

        /// <summary>
        /// The view model receives the unsent-edit state and Finish as a callback. The flow then
        /// jumps back to calf sex entry with ClearTop to record the twin.
        /// </summary>
        private void AddTwins()
        {
            ViewModel.AddTwinCalving(IsEditingUnsent, Finish);
            var intent = new Intent(ApplicationContext, typeof(EnterCalfSexActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
        }

        /// <summary>
        /// A new dialog is built on every access. Its positive action cancels the unsent edit and
        /// closes the screen.
        /// </summary>
        public AlertDialog CancelEditConfirmation
        {
            get
            {
                return
                    DialogContentHelper.Build(ViewModel.CancelEditConfirmationDialog, this,
                    (a, b) =>
                    {
                        ViewModel.CancelUnsentEdit();
                        Finish();
                    }, null
                    , EnableInteraction);
            }
        }

        /// <summary>
        /// Its positive action deletes either the unsent event or the calving, then returns to herd
        /// audit or home, in the same way as the Ready path.
        /// </summary>
        public AlertDialog DeleteConfirmation
        {
            get
            {
                return
                    DialogContentHelper.Build(ViewModel.DeleteConfirmationDialog, this,
                    (a, b) =>
                    {
                        if (IsEditingUnsent)
                        {
                            ViewModel.DeleteUnsentEvent();
                        }
                        else
                        {
                            ViewModel.DeleteCalving();
                        }

                        if (ViewModel.IsEventFromHerdAudit)
                        {
                            ClearToHerdAudit();
                        }
                        else
                        {
                            ClearToHome();
                        }
                    },null
                    , EnableInteraction);
            }
        }

        /// <summary>
        /// Works like AddTwins, but completes the event and restarts the flow at dam number entry
        /// for another cow.
        /// </summary>
        private void AddCalvingToAnotherCowButton()
        {
            ViewModel.CompleteEventAndAddCalvingToAnotherCow(IsEditingUnsent, Finish);
            var intent = new Intent(ApplicationContext, typeof(EnterCowNumberActivity));
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
        }
    }
}
