/*
 * Lists semen products in grouped sections built from the view model. A tap stores the product on
 * the event, then goes to bull code entry or, when editing and the new product needs no fresh
 * batch and bull data, back to the mating summary. Back either asks to discard, when animal events
 * exist and this is not an edit, or, when editing, reverts the event to the snapshot taken by the
 * summary's Product_Click, then finishes.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDASuite.Core.Android;

#endregion

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Product", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
    public class SelectProductActivity : WorkflowStepBaseActivity
    {
        private GroupedListAdapter<Product?> _adapter;

        public DiscardEventViewModel DiscardViewModel { get; set; }
        /// <summary>
        /// True only when at least one animal event exists and this is not an edit; for example a
        /// count of 3 with IsEdit false shows the dialog and labels Back "Delete".
        /// </summary>
        protected bool ShowDiscardDialog
        {
            get { return DiscardViewModel.AnimalEventCount > 0 && !IsEdit;}
        }
        public SelectProductViewModel ViewModel { get; set; }

        protected override string ScreenTitle => ViewModel.Title;
        protected override bool ShowAnimalHeader => IsEdit;

        public SelectProductActivity() : base(Resource.Layout.activity_select_semen_product) { }

        protected override void Initialise()
        {
            Next.Visibility = ViewStates.Invisible;
            InitialiseList();
        }

        private void InitialiseList()
        {
            var dict = ViewModel.OptionsList;
            var listView = FindViewById<ListView>(Resource.Id.MatingTaskListView);
            var sections = new List<SectionModel>();
            // Keys are read by index, so OptionsList keys are used as 0..n-1 and matched to
            // Headers at the same index; two keys give sections (Headers[0], dict[0]) and
            // (Headers[1], dict[1]).
            for (var i = 0; i < dict.Keys.Count; i++)
            {
                var header = ViewModel.Headers[i];
                var items = dict[i];
                sections.Add(new SectionModel
                {
                    Header = header,
                    Items = items.Select(p => (object) p).ToList()
                });
            }
            // The adapter gets a function returning the prepared sections rather than the list
            // itself.
            listView.Adapter = _adapter = new GroupedListAdapter<Product?>(this, () => sections);
            listView.ItemClick += ListView_ItemClick;
        }

        protected override void OnResume()
        {
            base.OnResume();
            Back.Text = ShowDiscardDialog ? "Delete" : "Back";
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Rows with a null value are ignored; only rows holding a product are acted on.
            if (_adapter[e.Position] != null)
            {
                if(!InteractionEnabled) return;
                DisableInteraction();
                SelectItem(_adapter[e.Position].Value);
            }
        }

        private void SelectItem(Product selectedProduct)
        {
            Type targetActivity = typeof(EnterBullCodeActivity);
            bool goToEventSummary = false;

            // Evaluated before UpdateEvent runs, so it sees the event as it was before this
            // selection.
            var reEnterBatchAndBull = ViewModel.ShouldReEnterBatchAndBull(selectedProduct);

            ViewModel.UpdateEvent(selectedProduct);

            // Editing with no re-entry needed returns to the summary; every other case continues
            // to bull code entry.
            if (IsEdit && !reEnterBatchAndBull)
            {
                targetActivity = typeof(MatingEventSummaryActivity);
                goToEventSummary = true;
            }

            var intent = new Intent(this, targetActivity);

            // Only the bull code screen gets IsEdit, so it knows it is editing rather than
            // recording.
            if (IsEdit && targetActivity != typeof(MatingEventSummaryActivity))
            {
                intent.PutExtra("IsEdit", true);
            }
            if (goToEventSummary)
            {
                // ClearTop returns to the summary already on the stack and closes the screens
                // above it, instead of stacking a second summary.
                intent.AddFlags(ActivityFlags.ClearTop);
            }

            StartActivity(intent);
        }

        protected override void BackButton_Click(object sender, EventArgs eventArgs)
        {
            // Interaction is disabled without checking it first; it is restored only through the
            // dialog's EnableInteraction.
            DisableInteraction();

            if (ShowDiscardDialog)
            {
                SafeRunOnUiThread(() =>
                    DialogContentHelper.Build(DiscardViewModel.BackDiscardConfirmationDialog, this,
                            (s, e) =>
                            {
                                DiscardViewModel.LogUserConfirmedDeleteFromDialog();
                                // Cleared on both Back paths before finishing.
                                Session.ForceHomeNavigationDiscard = false;
                                Finish();
                            },
                            null,
                            EnableInteraction)
                            .Show()
                );
            }
            else
            {
                if (IsEdit && ViewModel.Event != null)
                {
                    // Restores the event from the snapshot the summary saved before opening this
                    // screen, undoing any product chosen during this visit.
                    ViewModel.Event.RevertToSavedData();
                }
                Session.ForceHomeNavigationDiscard = false;
                Finish();
            }
        }
    }
}
