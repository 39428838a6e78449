/*
 * Lets the user choose what happened to the calf from a list of CalfFateViewModel options, and a
 * tap on an option applies the matching view-model change and advances the workflow. The
 * RecordTemporaryTag option is left out when editing or when the event is still pending. OnResume
 * records the event's calf fate the first time it sees a value, and BackButton_Click writes that
 * value back, so leaving with Back undoes a choice made on this screen. The _originalFate field is
 * the only state this class keeps between those two methods.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper.Execution;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Android;
using AlertDialog = Android.App.AlertDialog;
using Dialog = Android.App.Dialog;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Calf fate", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.KeyboardHidden | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    [NavigationScreen(EventScreen.CalvingCalfFate)]
    public class EnterCalfFateActivity : CalvingWorkflowStepBaseActivity<CalfFateViewModel>
    {
        protected override string ScreenTitle
        {
            get { return "Calf fate"; }
        }

        public EnterCalfFateActivity()
            : base(Resource.Layout.EnterCalfFate)
        {
        }

        protected override void Initialise()
        {
            ForceShowDiscard = true;
            FindViewById<Button>(Resource.Id.nextButton).Visibility = ViewStates.Invisible;
            var allOptions = EnumUtil.ToList<CalfFateViewModel.EnterCalfFateOption>();
            // Removing the option from the list before the adapter is built means it cannot be
            // chosen in these two cases, and every other option remains.
            if (IsEdit || ViewModel.Event.Status == EventStatus.Pending)
                allOptions.Remove(CalfFateViewModel.EnterCalfFateOption.RecordTemporaryTag);
            var calfFateOptionsAdapter = new EnumListAdapter<CalfFateViewModel.EnterCalfFateOption>(this, allOptions, Resource.Layout.ListItems_DecoratedRightIcon);

            // The button is relabelled here even though it was made invisible above.
            if (IsEdit)
                FindViewById<Button>(Resource.Id.nextButton).Text = "Done";

            var calfFateOptionsListView = (ListView)FindViewById(Resource.Id.calfFateOptionsList);
            calfFateOptionsListView.Adapter = calfFateOptionsAdapter;
            calfFateOptionsListView.ItemClick += ListView_ItemClick;
        }

        protected override void OnResume()
        {
            base.OnResume();

            UpdateExpectedCalfInfo();
            //When modifying an event, store off the original CalfFate so Back will set it back to the original (in case of Cancel)
            if (_originalFate == null)
                _originalFate = ViewModel.Event.Data.CalfFate;
        }

        /// <summary>
        /// Null means either "not captured yet" or "the event had no fate", so an event whose fate
        /// was null is read again on every resume.
        /// </summary>
        private CalfFate? _originalFate;

        protected override void SetInputState()
        {
            MakeAlerts();
        }

        /// <summary>
        /// The original fate is restored before calling the base handler. If it was a fate other
        /// than Reared, ResetNotRearedData is also called: for example an original Died triggers
        /// the reset, while an original Reared or null does not.
        /// </summary>
        protected override void BackButton_Click(object sender, EventArgs e)
        {
            //If Cancel when updating, then set it back to the original
            ViewModel.Event.Data.CalfFate = _originalFate;
            if(_originalFate != null && _originalFate != CalfFate.Reared)
                ViewModel.ResetNotRearedData();
            base.BackButton_Click(sender, e);
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // A repeated tap is dropped once the first tap has disabled interaction.
            if (!InteractionEnabled) return;
            DisableInteraction();

            var selectedOption = ((sender as ListView).Adapter as EnumListAdapter<CalfFateViewModel.EnterCalfFateOption>)[e.Position];
            // Each option calls its own Mark method. An option without a case here would still
            // move to the next screen without any change to the view model.
            switch (selectedOption)
            {
                case CalfFateViewModel.EnterCalfFateOption.Reared:
                    ViewModel.MarkAsReared();
                    break;
                case CalfFateViewModel.EnterCalfFateOption.Bobbied:
                    ViewModel.MarkAsBobbied();
                    break;
                case CalfFateViewModel.EnterCalfFateOption.Died:
                    ViewModel.MarkAsDied();
                    break;
                case CalfFateViewModel.EnterCalfFateOption.SoldOrTransferred:
                    ViewModel.MarkAsSold();
                    break;
                case CalfFateViewModel.EnterCalfFateOption.RecordTemporaryTag:
                    ViewModel.MarkAsRecordTemporaryTag();
                    break;
            }

            NavigateToScreen(this.GetNextScreen(true));
        }
    }
}
