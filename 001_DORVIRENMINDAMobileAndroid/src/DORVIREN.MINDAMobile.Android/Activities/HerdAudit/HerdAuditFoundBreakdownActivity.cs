/*
 * Shows the herd-audit animals whose ID was found, switching between an empty-state layout and the
 * breakdown list. LoadBreakdownList builds the list adapter the first time, or again after an
 * edit, and otherwise only refreshes its data. Row commands go either to the animal lookup or to
 * editing. Before editing, the screen sets ShouldClearHistoryOnResume and saves the scroll
 * position, then opens the ID found screen in edit mode, so the next load builds a fresh adapter.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Breakdown - ID found", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class HerdAuditFoundBreakdownActivity : AbstractHerdAuditBreakdownActivity
    {
        protected override bool ShowAnimalHeader => false;

        protected override string ScreenTitle => ViewModel.Title;

        public HerdAuditFoundBreakdownActivity() : base(Resource.Layout.Screen_HerdAudit_FoundBreakdown) { }

        protected override void LoadBreakdownList()
        {
            // Show empty state if no animals
            if (ViewModel.IsEmpty)
            {
                // With an empty breakdown the list is hidden and the adapter is neither created
                // nor refreshed.
                _noAnimalsLayout.Visibility = ViewStates.Visible;
                _breakdownListLayout.Visibility = ViewStates.Gone;
                return;
            }

            // Create adapter if needed
            if (_herdAuditBreakdownListAdapter == null || ShouldClearHistoryOnResume)
            {
                HerdAuditBreakdownList.Adapter =
                    _herdAuditBreakdownListAdapter = new HerdAuditFoundBreakdownListAdapter(
                        this, () => ViewModel.HerdAuditBreakdown);

                // Wire up command events
                _herdAuditBreakdownListAdapter.CommandInvoked += (s, e) =>
                {
                    // Commands are compared against this adapter's own LookupCommand and
                    // EditCommand instances; any other command is ignored.
                    if (e.Command == _herdAuditBreakdownListAdapter.LookupCommand)
                    {
                        LookupAnimal(e.Item);
                    }
                    else if (e.Command == _herdAuditBreakdownListAdapter.EditCommand)
                    {
                        HerdAuditAnimal_Clicked(e.Item);
                    }
                };
            }
            else
            {
                // Otherwise apply changes
                _herdAuditBreakdownListAdapter.SetData();
            }

            _noAnimalsLayout.Visibility = ViewStates.Gone;
            _breakdownListLayout.Visibility = ViewStates.Visible;
            // Clearing the flag lets later loads reuse this adapter through SetData until the next
            // edit sets it again.
            ShouldClearHistoryOnResume = false;
        }

        protected override void HerdAuditAnimal_Clicked(HerdAuditAnimalModel item)
        {
            // The guard drops repeat taps; this method leaves interaction disabled.
            if (!InteractionEnabled) return;
            DisableInteraction();

            // The flag and the saved scroll position make the next LoadBreakdownList rebuild the
            // adapter after the edit screen closes.
            ShouldClearHistoryOnResume = true;
            GetListScrollPosition();

            ViewModel.EditFoundHerdAuditAnimal(item.AnimalKey);

            var intent = new global::Android.Content.Intent(this, typeof(HerdAuditIDFoundActivity));
            // The IsEdit extra opens the ID found screen for the animal just chosen in the view
            // model instead of a new capture.
            intent.PutExtra("IsEdit", true);
            StartActivity(intent);
        }
    }
}
