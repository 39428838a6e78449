/*
 * Pushes a calving workflow step's view model into shared Android views: a set of alert banners
 * and an expected-calf summary panel. Subclasses fix the view model type through T and pass a
 * layout id to the base workflow activity. They then assign ViewModel and call MakeAlerts and
 * UpdateExpectedCalfInfo. Both methods only read the view model and write view properties, so
 * calling them again refreshes the screen from current values.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;
using static DORVIREN.MINDAMobile.Core.ViewModels.ExpectedCalfViewModelBase;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android
{
    /// <summary>
    /// Constraining T to CalvingStepViewModel is what lets both methods read the alert flags and
    /// expected-calf text through ViewModel without a cast.
    /// </summary>
    public abstract class CalvingWorkflowStepBaseActivity<T> : WorkflowStepBaseActivity where T : CalvingStepViewModel
    {
        /// <summary>
        /// Both methods dereference this without a null check, so it must be assigned before either
        /// is called.
        /// </summary>
        public T ViewModel { get; set; }

        /// <summary>
        /// Every id looked up below must exist in the inflated layout. FindViewById returns null
        /// for a missing id, and the property set that follows would then throw.
        /// </summary>
        protected CalvingWorkflowStepBaseActivity(int layoutId)
            : base(layoutId)
        {
        }

        /// <summary>
        /// Each alert group repeats one pattern. A single flag shows or hides the outer layout and
        /// its text layout together, and the pill and message text are set whatever the flag, so a
        /// hidden alert still holds current text. Gone is used rather than Invisible so hidden
        /// alerts take no space.
        /// </summary>
        protected void MakeAlerts()
        {
            var eTAlertLayout = FindViewById(Resource.Id.alert_et);
            eTAlertLayout.Visibility = ViewModel.IsET
                ? ViewStates.Visible
                : ViewStates.Gone;

            var eTAlertText = FindViewById(Resource.Id.alert_et_text_layout);
            eTAlertText.Visibility = ViewModel.IsET
                ? ViewStates.Visible
                : ViewStates.Gone;

            // Every pill's inner TextView shares the id alert_pill_text, so the lookup is scoped
            // to this pill's container to reach the right one.
            var eTAlertTextPill = FindViewById(Resource.Id.alert_et_pill).FindViewById<TextView>(Resource.Id.alert_pill_text);
            eTAlertTextPill.Text = ViewModel.ETPill;

            var eTAlertTextAlert = FindViewById<TextView>(Resource.Id.alert_et_text);
            eTAlertTextAlert.Text = ViewModel.ETMatingMessage;

            var sGLAlertLayout = FindViewById(Resource.Id.alert_sgl);
            sGLAlertLayout.Visibility = ViewModel.IsSGL
                ? ViewStates.Visible
                : ViewStates.Gone;

            var sGLAlertText = FindViewById(Resource.Id.alert_sgl_text_layout);
            sGLAlertText.Visibility = ViewModel.IsSGL
                ? ViewStates.Visible
                : ViewStates.Gone;

            var sGLAlertTextPill = FindViewById(Resource.Id.alert_sgl_pill).FindViewById<TextView>(Resource.Id.alert_pill_text);
            sGLAlertTextPill.Text = ViewModel.SGLPill;

            var sGLAlertTextAlert = FindViewById<TextView>(Resource.Id.alert_sgl_text);
            sGLAlertTextAlert.Text = ViewModel.SGLMatingMessage;

            var sXDAlertLayout = FindViewById(Resource.Id.alert_sxd);
            sXDAlertLayout.Visibility = ViewModel.IsSXD
                ? ViewStates.Visible
                : ViewStates.Gone;

            var sXDAlertText = FindViewById(Resource.Id.alert_sxd_text_layout);
            sXDAlertText.Visibility = ViewModel.IsSXD
                ? ViewStates.Visible
                : ViewStates.Gone;

            var sXDAlertTextPill = FindViewById(Resource.Id.alert_sxd);
            sXDAlertTextPill.FindViewById<TextView>(Resource.Id.alert_pill_text).Text = ViewModel.SXDPill;

            var sXDAlertTextAlert = FindViewById<TextView>(Resource.Id.alert_sxd_text);
            sXDAlertTextAlert.Text = ViewModel.SXDMatingMessage;

            // The contract alert follows the same pattern, but its message comes from the calving
            // message rather than a mating message.
            var contractAlertLayout = FindViewById(Resource.Id.alert_contract);
            contractAlertLayout.Visibility = ViewModel.IsContract
                ? ViewStates.Visible
                : ViewStates.Gone;

            var contractAlertText = FindViewById(Resource.Id.alert_contract_text_layout);
            contractAlertText.Visibility = ViewModel.IsContract
                ? ViewStates.Visible
                : ViewStates.Gone;

            var contractAlertTextPill = FindViewById(Resource.Id.alert_contract_pill).FindViewById<TextView>(Resource.Id.alert_pill_text);
            contractAlertTextPill.Text = ViewModel.ContractPill;

            var contractAlertTextAlert = FindViewById<TextView>(Resource.Id.alert_contract_text);
            contractAlertTextAlert.Text = ViewModel.ContractCalvingMessage;

            // The sync-needed alert has no pill, only the layout, text layout and message.
            var syncNeededAlert = FindViewById(Resource.Id.alert_sync_needed);
            syncNeededAlert.Visibility = ViewModel.IsSyncNeeded
                ? ViewStates.Visible
                : ViewStates.Gone;

            var syncNeededAlertText = FindViewById(Resource.Id.alert_sync_needed_text_layout);
            syncNeededAlertText.Visibility = ViewModel.IsSyncNeeded
                ? ViewStates.Visible
                : ViewStates.Gone;

            var syncNeededAlertTextAlert = FindViewById<TextView>(Resource.Id.alert_sync_needed_text);
            syncNeededAlertTextAlert.Text = ViewModel.SyncNeededMessage; ;
        }

        /// <summary>
        /// Copies preformatted strings from the view model into the expected-calf TextViews; no
        /// formatting happens here. Only the highlight colour and the dam id truncation are decided
        /// in this method.
        /// </summary>
        protected void UpdateExpectedCalfInfo()
        {
            var damName = FindViewById<TextView>(Resource.Id.expected_calf_dam_name);
            var sireName = FindViewById<TextView>(Resource.Id.expected_calf_sire_name);
            var damLabel = FindViewById<TextView>(Resource.Id.expected_calf_dam_label);
            var sireLabel = FindViewById<TextView>(Resource.Id.expected_calf_sire_label);
            var damId = FindViewById<TextView>(Resource.Id.expected_calf_dam_id);
            var damBreed = FindViewById<TextView>(Resource.Id.expected_calf_dam_breed);
            var expectedCalfDueDate = FindViewById<TextView>(Resource.Id.expectedCalfDueDate);
            var expectedCalfDueDateOffset = FindViewById<TextView>(Resource.Id.expectedCalfDueDateOffset);
            var expectedCalfBw = FindViewById<TextView>(Resource.Id.expected_calf_bw);
            var expectedCalfPw = FindViewById<TextView>(Resource.Id.expected_calf_pw);
            var sireId = FindViewById<TextView>(Resource.Id.expected_calf_sire_id);
            var sireBreed = FindViewById<TextView>(Resource.Id.expected_calf_sire_breed);

            // When HasSyncedMoreExpectedCalfInfo is true the highlight is blue_cobalt; when it is
            // false it is blue_accent.
            var highlight = ViewModel.HasSyncedMoreExpectedCalfInfo
                ? Resources.GetColor(Resource.Color.blue_cobalt)
                : Resources.GetColor(Resource.Color.blue_accent);

            // Only the five sire and weight fields take the highlight; the dam fields keep
            // whatever colour the layout gives them.
            expectedCalfPw.SetTextColor(highlight);
            sireBreed.SetTextColor(highlight);
            expectedCalfBw.SetTextColor(highlight);
            sireId.SetTextColor(highlight);
            sireName.SetTextColor(highlight);
            damLabel.Text = ViewModel.ExpectedCalfDamLabelText;
            sireLabel.Text = ViewModel.ExpectedCalfSireLabelText;
            damId.Text = ViewModel.ExpectedCalfDamIdText;
            // With no Animal, the dam id's truncation mode is left as it was, while its text is
            // still set from ExpectedCalfDamIdText.
            if (ViewModel.Animal != null)
            {
                // When the primary identifier is the EId, a long value is cut at the start so its
                // end stays visible. Otherwise it is cut at the end.
                damId.Ellipsize = ViewModel.Animal.PrimaryIdentifier == ViewModel.Animal.EId
                ? global::Android.Text.TextUtils.TruncateAt.Start
                : global::Android.Text.TextUtils.TruncateAt.End;
            }
            damName.Text = ViewModel.ExpectedCalfDamNameText;
            damBreed.Text = ViewModel.ExpectedCalfDamBreedText;
            expectedCalfDueDate.Text = ViewModel.ExpectedCalfDueDateText;
            expectedCalfDueDateOffset.Text = ViewModel.ExpectedCalfDueDateOffsetText;
            expectedCalfBw.Text = ViewModel.ExpectedCalfBwText;
            expectedCalfPw.Text = ViewModel.ExpectedCalfPwText;
            sireId.Text = ViewModel.ExpectedCalfSireIdText;
            sireBreed.Text = ViewModel.ExpectedCalfSireBreedText;
            sireName.Text = ViewModel.ExpectedCalfSireNameText;
        }
    }
}
