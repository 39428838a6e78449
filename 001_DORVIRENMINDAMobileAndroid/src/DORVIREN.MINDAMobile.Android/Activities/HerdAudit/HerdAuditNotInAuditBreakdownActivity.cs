/*
 * Shows the audit breakdown list for animals that are not in the audit, using the shared breakdown
 * layout without an animal header. The adapter is created on the first load and refreshed with
 * SetData afterwards. Its lookup command passes the row's item to LookupAnimal. Rows themselves
 * are not tappable, so HerdAuditAnimal_Clicked does nothing.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Breakdown - Not in audit",
        ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class HerdAuditNotInAuditBreakdownActivity : AbstractHerdAuditBreakdownActivity
    {
        protected override bool ShowAnimalHeader => false;

        public HerdAuditNotInAuditBreakdownActivity() : base(Resource.Layout.AbstractHerdAuditBreakdownActivity)
        {
        }

        protected override void LoadBreakdownList()
        {
            // The lookup handler is attached only when the adapter is created, so repeated loads
            // do not stack handlers.
            if (_herdAuditBreakdownListAdapter == null)
            {
                HerdAuditBreakdownList.Adapter = _herdAuditBreakdownListAdapter = new HerdAuditNotInAuditBreakdownListAdapter(
                    this, () => ViewModel.HerdAuditBreakdown);

                _herdAuditBreakdownListAdapter.CommandInvoked += (s, e) =>
                {
                    if (e.Command == _herdAuditBreakdownListAdapter.LookupCommand)
                    {
                        LookupAnimal(e.Item);
                    }
                };
            }
            else
            {
                _herdAuditBreakdownListAdapter.SetData();
            }
        }

        protected override void HerdAuditAnimal_Clicked(HerdAuditAnimalModel item)
        {
            // this is not tappable
        }
    }
}
