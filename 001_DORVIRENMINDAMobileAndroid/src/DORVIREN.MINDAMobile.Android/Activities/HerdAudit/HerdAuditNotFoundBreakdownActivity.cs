/*
 * Shows the audit breakdown list for animals whose ID was not found. It reuses the shared
 * breakdown layout from the base activity, with the animal header and the create-group button
 * hidden. The list adapter is built on the first load and refreshed with SetData on later loads.
 * Its edit command goes to HerdAuditAnimal_Clicked, which records the list position, tells the
 * view model which record to edit, and opens HerdAuditIDNotFoundActivity in edit mode.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Breakdown - ID not found",
        ConfigurationChanges = ConfigChanges.Orientation,
        ScreenOrientation = ScreenOrientation.Portrait)]
    public class HerdAuditNotFoundBreakdownActivity : AbstractHerdAuditBreakdownActivity
    {
        protected override bool ShowAnimalHeader => false;

        protected override string ScreenTitle => ViewModel.Title;

        public HerdAuditNotFoundBreakdownActivity() : base(Resource.Layout.AbstractHerdAuditBreakdownActivity)
        {
        }

        protected override void Initialise()
        {
            base.Initialise();
            // The button is hidden after base.Initialise has run, so this setting overrides
            // whatever the base setup did to it.
            _createGroupButton.Visibility = ViewStates.Gone;
        }

        protected override void LoadBreakdownList()
        {
            // The adapter and its CommandInvoked handler are created only once; later loads just
            // call SetData, so the handler is never attached twice.
            if (_herdAuditBreakdownListAdapter == null)
            {
                HerdAuditBreakdownList.Adapter = _herdAuditBreakdownListAdapter = new HerdAuditNotFoundBreakdownListAdapter(
                    this, () => ViewModel.HerdAuditBreakdown);

                _herdAuditBreakdownListAdapter.CommandInvoked += (s, e) =>
                {
                    if (e.Command == _herdAuditBreakdownListAdapter.EditCommand)
                    {
                        HerdAuditAnimal_Clicked(e.Item);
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
            // Ignores taps while interaction is disabled, so a double tap cannot open two edit
            // screens.
            if (!InteractionEnabled)
            {
                return;
            }

            DisableInteraction();
            GetListScrollPosition();

            // The view model is pointed at the record by its Id before the activity starts; the
            // "IsEdit" extra opens that screen in edit mode.
            ViewModel.EditNotFoundHerdAuditAnimal(item.Id);
            var intent = new global::Android.Content.Intent(this, typeof(HerdAuditIDNotFoundActivity));
            intent.PutExtra("IsEdit", true);
            StartActivity(intent);
        }
    }
}
