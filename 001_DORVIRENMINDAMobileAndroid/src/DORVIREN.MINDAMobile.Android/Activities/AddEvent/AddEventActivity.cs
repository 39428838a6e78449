/*
 * Shows a portrait-locked list of event types taken from the view model. Tapping one records the
 * choice on the view model, logs it for troubleshooting and opens the first screen of that event's
 * workflow. The logging and navigation happen only when the session holds both an animal key and a
 * current event. OnResume resets add-event state each time the screen returns. The back button
 * clears the pending event before the base class handles navigation. A herd-audit flag on the view
 * model sets IsSavedActivity on resume, and the flag is cleared again once an event is chosen.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Linq;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels.Lookup;
using AutoMapper;

namespace DORVIREN.MINDAMobile.Android.Activities.AddEvent
{
    /// <summary>
    /// Declaring Orientation as a handled configuration change stops Android from recreating the
    /// activity when the device rotates, and the screen is also fixed to portrait.
    /// </summary>
    [Activity(Label = "Add Event", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class AddEventActivity : WorkflowStepBaseActivity
    {
        /// <summary>
        /// Built in InitialiseList and indexed by the clicked row position to get the chosen
        /// AddEventType.
        /// </summary>
        private LookupEventListAdapter adapter;

        /// <summary>
        /// InitialiseList, the click handler, OnResume and BackButton_Click all use this without a
        /// null check, so it must be assigned before those run.
        /// </summary>
        public AddEventViewModel ViewModel { get; set; }

        protected override string ScreenTitle
        {
            get
            {
                return AddEventViewModel.Title;
            }
        }

        /// <summary>
        /// Tells the base class not to show the animal header on this screen.
        /// </summary>
        protected override bool ShowAnimalHeader
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Hands this screen's layout resource id to the base constructor.
        /// </summary>
        public AddEventActivity() : base(Resource.Layout.addevent)
        {
        }

        /// <summary>
        /// Routes the return-home button to the overridden BackButton_Click, so the same guard and
        /// event clearing apply.
        /// </summary>
        protected override void Initialise()
        {
            // ReturnHome Button
            var btnReturnHome = FindViewById<Button>(Resource.Id.btnReturnHome);
            btnReturnHome.Click += BackButton_Click;
            // Invisible hides the help button but keeps its space in the layout, unlike Gone.
            FindViewById<Button>(Resource.Id.btnHelp).Visibility = ViewStates.Invisible;

            // set up list of event options
            InitialiseList();
        }

        private void InitialiseList()
        {
            // The adapter and ListView wiring run inside the UI-thread callback because they touch
            // views.
            SafeRunOnUiThread(() =>
            {
                // adapter for list 
                adapter = new LookupEventListAdapter(this, ViewModel.EventTypeList);

                // get list
                var listView = FindViewById<ListView>(Resource.Id.addEventListView);
                listView.Adapter = adapter;
                // The handler is attached once per InitialiseList call.
                listView.ItemClick += ListView_ItemClick;
            });
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The row position indexes the adapter directly. The item is an AddEventType, which
            // the switch below uses.
            var item = adapter[e.Position];

            // The selection is stored on the view model before the session check, so it is
            // recorded even when no navigation follows.
            ViewModel.SelectEventType(item);

            // If either session value is missing, the tap stops here, with no logging and no new
            // screen.
            if (Session.AddEventAnimalKey.HasValue && Session.CurrentEvent != null)
            {
                if (ViewModel.IsEventFromHerdAudit)
                {
                    // The message uses the item's text form, for example "Add Calving event from
                    // herd audit".
                    TroubleshootingSupportService.Instance.RecordEvent(
                        EventCategory.HerdAudit,
                        $"Add {item} event from herd audit");
                }
                else
                {
                    TroubleshootingSupportService.Instance.RecordEvent(
                        EventCategory.Lookup,
                        $"Add {item} event from lookup");
                }

                // This undoes what OnResume set for herd audit, so this screen is no longer marked
                // as the saved activity once the workflow starts.
                if (ViewModel.IsEventFromHerdAudit)
                {
                    ViewModel.ClearHomeNavigationSavedActivity();
                    IsSavedActivity = false;
                }

                // Each case opens one workflow's first activity. A type with no matching case
                // falls through, and nothing opens.
                switch (item)
                {
                    case AddEventType.HealthRecord:
                        SafeRunOnUiThread(() =>
                        {
                            // Only the health record path disables interaction before starting the
                            // next activity. The other paths leave it enabled.
                            DisableInteraction();
                            var intent = new Intent(this, typeof(HealthChooseAnimalActivity));
                            StartActivity(intent);
                        });
                        break;

                    case AddEventType.Calving:
                        SafeRunOnUiThread(() =>
                        {
                            var intent = new Intent(this, typeof(CalvingPickDateActivity));
                            StartActivity(intent);
                        });
                        break;

                    case AddEventType.PregnancyDiagnosis:
                        SafeRunOnUiThread(() =>
                        {
                            var intent = new Intent(this, typeof(PregnancyDiagnosisDateAssessorActivity));
                            StartActivity(intent);
                        });
                        break;

                    case AddEventType.Tag:
                        SafeRunOnUiThread(() =>
                        {
                            var intent = new Intent(this, typeof(TagPickDateActivity));
                            StartActivity(intent);
                        });
                        break;

                    case AddEventType.Mating:
                        SafeRunOnUiThread(() =>
                        {
                            var intent = new Intent(this, typeof(SelectMatingTaskActivity));
                            StartActivity(intent);
                        });
                        break;

                    case AddEventType.DryOff:
                        SafeRunOnUiThread(() =>
                        {
                            var intent = new Intent(this, typeof(DryOffChooseAnimalActivity));
                            StartActivity(intent);
                        });
                        break;

                    case AddEventType.Heat:
                        SafeRunOnUiThread(() =>
                        {
                            var intent = new Intent(this, typeof(HeatChooseAnimalActivity));
                            StartActivity(intent);
                        });
                        break;

                    case AddEventType.AssignEid:
                        SafeRunOnUiThread(() =>
                        {
                            var intent =
                                new Intent(this, typeof(AssignEidEventDateActivity));
                            StartActivity(intent);
                        });
                        break;

                    case AddEventType.Liveweight:
                        SafeRunOnUiThread(() =>
                        {
                            var intent =
                                new Intent(this, typeof(LiveweightEventDateActivity));
                            StartActivity(intent);
                        });
                        break;

                    case AddEventType.BodyConditionScore:
                        SafeRunOnUiThread(() =>
                        {
                            var intent =
                                new Intent(this, typeof(BodyConditionScoreEventDateActivity));
                            StartActivity(intent);
                        });
                        break;

                    case AddEventType.NaitMovement:
                        SafeRunOnUiThread(() =>
                        {
                            var intent = new Intent(this, typeof(NaitMovementPickDateActivity));
                            StartActivity(intent);
                        });
                        break;
                    case AddEventType.Removal:
                        SafeRunOnUiThread(() =>
                        {
                            var intent = new Intent(this, typeof(RemovalTypeActivity));
                            StartActivity(intent);
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// The resets run before base.OnResume, so the base class sees the cleared state.
        /// </summary>
        protected override void OnResume()
        {
            // clear the add event status just in case there were any leftovers
            ViewModel.ClearAddEventStatusAndSetSections();

            // clear the return home setting since choosing add event from home screen implies no return home
            ViewModel.ClearReturnHomeSetting();

            if (ViewModel.IsEventFromHerdAudit)
            {
                // IsSavedActivity is set true only on the herd-audit path. It is not set false
                // here otherwise.
                IsSavedActivity = true;
            }

            base.OnResume();
        }

        protected override void BackButton_Click(object sender, EventArgs e)
        {
            // ignore button click if not currently enabled
            if (!InteractionEnabled)
            {
                return;
            }

            // disable all user interaction
            DisableInteraction();

            // The pending event is cleared before the base class handles the back navigation.
            ViewModel.ClearEventFromAddEvent();

            base.BackButton_Click(sender, e);
        }
    }
}
