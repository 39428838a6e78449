/*
 * Shows the audit breakdown list for animals that are not in their group, or a no-animals layout
 * when the view model reports the list as empty. The adapter is rebuilt on the first load, or when
 * ShouldClearHistoryOnResume has been set by opening a row for editing; otherwise it is refreshed
 * with SetData. The lookup command passes the item to LookupAnimal. The edit command opens
 * HerdAuditNotInGroupActivity in edit mode for that animal's key.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Breakdown - Not in group",
        ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class HerdAuditNotInGroupBreakdownActivity : AbstractHerdAuditBreakdownActivity
    {
        protected override bool ShowAnimalHeader => false;

        protected override string ScreenTitle => ViewModel.Title;

        public HerdAuditNotInGroupBreakdownActivity() : base(Resource.Layout.AbstractHerdAuditBreakdownActivity)
        {
        }

        protected override void LoadBreakdownList()
        {
            // The empty case returns early, so ShouldClearHistoryOnResume keeps its value until a
            // non-empty load.
            if (ViewModel.IsEmpty)
            {
                _noAnimalsLayout.Visibility = ViewStates.Visible;
                _breakdownListLayout.Visibility = ViewStates.Gone;
                return;
            }
            else
            {
                // After returning from an edit, the flag forces a fresh adapter and handler rather
                // than a SetData refresh.
                if (_herdAuditBreakdownListAdapter == null || ShouldClearHistoryOnResume)
                {
                    HerdAuditBreakdownList.Adapter = _herdAuditBreakdownListAdapter = new HerdAuditFoundBreakdownListAdapter(
                        this, () => ViewModel.HerdAuditBreakdown);

                    _herdAuditBreakdownListAdapter.CommandInvoked += (s, e) =>
                    {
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
                    _herdAuditBreakdownListAdapter.SetData();
                }

                _noAnimalsLayout.Visibility = ViewStates.Gone;
                _breakdownListLayout.Visibility = ViewStates.Visible;
            }

            // Reset here so that later loads reuse the adapter until another edit is opened.
            ShouldClearHistoryOnResume = false;
        }

        protected override void HerdAuditAnimal_Clicked(HerdAuditAnimalModel item)
        {
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();

            // Set before leaving, so the next list load on return rebuilds the adapter.
            ShouldClearHistoryOnResume = true;
            GetListScrollPosition();

            // The record is chosen by AnimalKey here, whereas the not-found breakdown edits by Id.
            ViewModel.EditFoundHerdAuditAnimal(item.AnimalKey);
            var intent = new global::Android.Content.Intent(this, typeof(HerdAuditNotInGroupActivity));
            intent.PutExtra("IsEdit", true);
            StartActivity(intent);
        }
    }
}
