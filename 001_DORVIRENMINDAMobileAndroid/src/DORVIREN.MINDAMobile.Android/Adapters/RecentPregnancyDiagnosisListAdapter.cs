/*
 * Builds list rows from date-grouped pregnancy diagnoses, giving each date group up to two rows.
 * The recovered-batch group comes first and the ordinary group second. GetView reuses or inflates
 * a row view and resets its icons and text colour. Recovered rows then get their own icon and skip
 * all status handling. Other rows are styled by their upload status. The constructor assigns
 * _context before calling SetData, and SetData can be called again later to replace all rows.
 */
using Android.App;
using Android.Content.Res;
using Android.Nfc;
using Android.OS;
using Android.Systems;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class RecentPregnancyDiagnosisListAdapter : BaseAdapter<RecentPregnancyDiagnosisGroupModel>
    {
        private List<RecentPregnancyDiagnosisGroupModel> RecentPregnancyDiagnoses;
        private Activity _context;
        private DateTime _currentDate;

        public RecentPregnancyDiagnosisListAdapter(Activity context, List<RecentPregnancyDiagnosisDateGroupModel> recentPregnancyDiagnoses)
        {
            _context = context;
            _currentDate = DateTime.MinValue;
            SetData(recentPregnancyDiagnoses);
        }

        /// <summary>
        /// Items are group models, not single diagnoses, so each row stands for a whole group
        /// within its date.
        /// </summary>
        public override RecentPregnancyDiagnosisGroupModel this[int position] => RecentPregnancyDiagnoses[position];

        public override int Count => RecentPregnancyDiagnoses.Count;

        public override long GetItemId(int position)
        {
            return position;
        }

        public void SetData(List<RecentPregnancyDiagnosisDateGroupModel> recentPregnancyDiagnosisDateGroups)
        {            
            // Each date group yields zero, one or two rows. A group with neither part adds
            // nothing, and row order follows the order of the date groups passed in.
            RecentPregnancyDiagnoses = recentPregnancyDiagnosisDateGroups
                .SelectMany(x =>
                {
                    var list = new List<RecentPregnancyDiagnosisGroupModel>();

                    if (x.PregnancyDiagnosisRecoveredBatchGroup != null)
                        list.Add(x.PregnancyDiagnosisRecoveredBatchGroup);

                    if (x.PregnancyDiagnosisGroup != null)
                        list.Add(x.PregnancyDiagnosisGroup);

                    // Example: a date with both a recovered batch and an ordinary group gives two
                    // rows. The first keeps its header and the second has DateHeaderVisible set to
                    // false, so the date shows once. A date with only one group keeps that model's
                    // own DateHeaderVisible value, since it is not set here.
                    if (list.Count == 2)
                        list[1].DateHeaderVisible = false;

                    return list;
                })
                .ToList();

            NotifyDataSetChanged();
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            if (view == null)
            {
                // Inflation happens only when Android has no recycled row to reuse.
                view = _context.LayoutInflater.Inflate(Resource.Layout.vw_recentpregnancydiagnosis, null);
            }

            var fc = RecentPregnancyDiagnoses[position];

            (view.FindViewById<LinearLayout>(Resource.Id.uxHeaderContainer)).Visibility = fc.DateHeaderVisible ? ViewStates.Visible : ViewStates.Gone;
            view.FindViewById<TextView>(Resource.Id.uxEventDate).Text = fc.EventDateDisplay;

            view.FindViewById<TextView>(Resource.Id.uxAnimalSummary).Text = fc.AnimalSummary;
            view.FindViewById<TextView>(Resource.Id.uxDiagnosisSummary).Text = fc.DiagnosisSummary;

            (view.FindViewById<ImageView>(Resource.Id.uxPhotoIcon)).Visibility = ViewStates.Gone;
            (view.FindViewById<ImageView>(Resource.Id.uxRecoveredGroupIcon)).Visibility = ViewStates.Gone;
            (view.FindViewById<ImageView>(Resource.Id.uxExportedIcon)).Visibility = ViewStates.Visible;
            (view.FindViewById<ProgressBar>(Resource.Id.uxSyncCircle)).Visibility = ViewStates.Invisible;
            // Default look: recovered icon and photo icon hidden, exported icon shown, sync circle
            // invisible but still taking space, summary in the secondary colour. Every call sets
            // all of these because recycled views keep earlier changes.
            view.FindViewById<TextView>(Resource.Id.uxDiagnosisSummary).SetTextColor(_context.Resources.GetColor(Resource.Color.secondary));

            // Rows of this type return early, so their Status is never checked. They show only the
            // recovered icon, with no exported icon or spinner.
            if (fc is RecoveredPregnancyDiagnosisGroupModel)
            {
                (view.FindViewById<ImageView>(Resource.Id.uxRecoveredGroupIcon)).Visibility = ViewStates.Visible;
                (view.FindViewById<ImageView>(Resource.Id.uxExportedIcon)).Visibility = ViewStates.Gone;
                (view.FindViewById<ProgressBar>(Resource.Id.uxSyncCircle)).Visibility = ViewStates.Gone;
                return view;
            }

            switch (fc.Status)
            {
                // Swaps the exported icon for the spinner; Invisible keeps the icon's space.
                case EventStatus.Uploading:
                    (view.FindViewById<ImageView>(Resource.Id.uxExportedIcon)).Visibility = ViewStates.Invisible;
                    (view.FindViewById<ProgressBar>(Resource.Id.uxSyncCircle)).Visibility = ViewStates.Visible;
                    break;
                // Failed only changes the summary colour.
                case EventStatus.Failed:
                    view.FindViewById<TextView>(Resource.Id.uxDiagnosisSummary).SetTextColor(_context.Resources.GetColor(Resource.Color.error));
                    break;
                case EventStatus.Uploaded:
                    // With the flag off, an uploaded row keeps the default exported icon. Statuses
                    // not listed also keep the default look.
                    if (FeatureManager.IsOtherFeatureEnabled(OtherFeature.ShowSDSLATag))
                    {
                        (view.FindViewById<ImageView>(Resource.Id.uxPhotoIcon)).Visibility = ViewStates.Visible;
                        (view.FindViewById<ImageView>(Resource.Id.uxExportedIcon)).Visibility = ViewStates.Gone;
                        (view.FindViewById<ProgressBar>(Resource.Id.uxSyncCircle)).Visibility = ViewStates.Gone;
                    }
                    break;
            }

            return view;
        }
    }
}
