/*
 * Shows one row per AssistanceLevel value for the calving event, and a tap on a row both records
 * the level in the view model and advances the workflow, so the Next button is hidden. Initialise
 * builds the list and wires the click handler, and SetInputState later scrolls the list to any
 * level already stored on the event. The adapter set up in Initialise is read back from the
 * ListView in the other two methods, so Initialise must run first.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System.Linq;
using Exception = System.Exception;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Assistance", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.KeyboardHidden | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    [NavigationScreen(EventScreen.CalvingAssistance)]
    public class EnterAssistanceActivity : CalvingWorkflowStepBaseActivity<AssistanceViewModel>
    {
        protected override string ScreenTitle
        {
            get
            {
                return "Assistance";
            }
        }

        public EnterAssistanceActivity()
            : base(Resource.Layout.EnterAssistance)
        {
        }

        protected override void Initialise()
        {
            ForceShowDiscard = true;
            FindViewById<Button>(Resource.Id.nextButton).Visibility = ViewStates.Invisible;
            // Rows appear in the order Enum.GetValues returns them, which is the enum's underlying
            // numeric order.
            var assistanceLevelAdapter = new EnumListAdapter<AssistanceLevel>(this, Enum.GetValues(typeof(AssistanceLevel)).Cast<AssistanceLevel>().ToList(), Resource.Layout.ListItems_DecoratedRightIcon);
            var assistanceLevelListView = (ListView)FindViewById(Resource.Id.assistanceLevelList);
            assistanceLevelListView.Adapter = assistanceLevelAdapter;
            assistanceLevelListView.ItemClick += ListView_ItemClick;
        }

        protected override void SetInputState()
        {
            var assistanceLevelListView = FindViewById<ListView>(Resource.Id.assistanceLevelList);
            var assistanceLevelAdapter = assistanceLevelListView.Adapter as EnumListAdapter<AssistanceLevel>;

            // For an event with no stored level the list keeps its default position; otherwise
            // GetPosition maps the stored value back to its row index.
            if (ViewModel.Event.Data.AssistanceLevel.HasValue)
                assistanceLevelListView.SetSelection(assistanceLevelAdapter.GetPosition(ViewModel.Event.Data.AssistanceLevel.Value));
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The first tap disables interaction, so a second tap that arrives while this one is
            // handled returns here and is ignored.
            if (!InteractionEnabled) return;
            DisableInteraction();

            var assistanceLevelListView = sender as ListView;
            var assistanceLevelAdapter = assistanceLevelListView.Adapter as EnumListAdapter<AssistanceLevel>;
            // The adapter indexer turns the clicked row position back into the enum value shown on
            // that row.
            var selectedAssistanceLevel = assistanceLevelAdapter[e.Position];
            ViewModel.Update(selectedAssistanceLevel);
            NavigateToScreen(this.GetNextScreen(true));
        }
    }
}
