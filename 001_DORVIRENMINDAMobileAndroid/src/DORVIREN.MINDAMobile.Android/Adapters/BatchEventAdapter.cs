/*
 * Base list adapter for the events recorded in a batch, plus one concrete adapter each for
 * pregnancy diagnosis and liveweight. Subclasses only map an item to its animal text, its recorded
 * value and its EventStatus. GetView uses that status to choose the colours, whether the remove
 * button shows, and the background. Tapping remove raises RemoveCommand with the row's item
 * through InvokeCommand.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The events recorded so far in a batch: the animal and what was recorded; an event that can still be changed
    /// is highlighted and has a remove button (RemoveCommand).
    /// </summary>
    public abstract class BatchEventAdapter<T> : MindaListAdapter<T>
    {
        public ICommand RemoveCommand = new Command("Remove");

        protected BatchEventAdapter(Activity activity, Func<IEnumerable<T>> itemsSelector) : base(activity, itemsSelector)
        {
        }

        protected abstract string AnimalDisplay(T item);

        protected abstract string Recorded(T item);

        protected abstract EventStatus Status(T item);

        /// <summary>
        /// The id is just the position, so ids change when items are removed.
        /// </summary>
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                // Both adapters reuse the body condition score row layout; its name and bcs text
                // views hold the animal and the recorded value.
                view = Activity.LayoutInflater.Inflate(Resource.Layout.BodyConditionScoreRow, null);
                // The handler is attached once, when the view is inflated. It reads the position
                // from the button's Tag at click time, because a recycled view may now show
                // another row.
                view.FindViewById<ImageView>(Resource.Id.assignRemoveButton).Click += (sender, args) =>
                    InvokeCommand(sender, RemoveCommand, this[(int)((View)sender).Tag]);
            }

            // Rows are read from Cache, the item snapshot kept by MindaListAdapter.
            var item = Cache[position];
            var editable = Status(item).IsEditable();
            // Events that can still be changed use the editable colour; any other status uses the
            // warning colour for both texts.
            var colour = Activity.Resources.GetColor(editable ? Resource.Color.editable_text_color : Resource.Color.warning_text_color);

            var animal = view.FindViewById<TextView>(Resource.Id.nameTextView);
            animal.Text = AnimalDisplay(item);
            animal.SetTextColor(colour);

            var recorded = view.FindViewById<TextView>(Resource.Id.bcsTextView);
            recorded.Text = Recorded(item);
            recorded.SetTextColor(colour);

            var remove = view.FindViewById<ImageView>(Resource.Id.assignRemoveButton);
            // The Tag is rewritten on every bind. For example, a view first built for row 0 and
            // reused for row 5 gets Tag 5, so a tap removes item 5.
            remove.Tag = position;
            // Invisible rather than Gone keeps the button's space, so the text lines up across
            // editable and fixed rows.
            remove.Visibility = editable ? ViewStates.Visible : ViewStates.Invisible;

            var background = view.FindViewById<LinearLayout>(Resource.Id.EventListItemText);
            // Both branches set a background, so a recycled view never keeps the previous row's
            // highlight.
            if (editable)
            {
                background.SetBackgroundResource(Resource.Drawable.editable_event_background);
            }
            else
            {
                background.SetBackgroundColor(Color.White);
            }

            return view;
        }
    }

    public class PregnancyDiagnosisBatchAdapter : BatchEventAdapter<PregnancyDiagnosisViewModel>
    {
        public PregnancyDiagnosisBatchAdapter(Activity activity, Func<IEnumerable<PregnancyDiagnosisViewModel>> itemsSelector) : base(activity, itemsSelector)
        {
        }

        protected override string AnimalDisplay(PregnancyDiagnosisViewModel item) => item.AnimalDisplay;

        protected override string Recorded(PregnancyDiagnosisViewModel item) => item.AnimalDiagnosis;

        protected override EventStatus Status(PregnancyDiagnosisViewModel item) => item.Status;
    }

    public class LiveweightBatchAdapter : BatchEventAdapter<LiveweightViewModel>
    {
        public LiveweightBatchAdapter(Activity activity, Func<IEnumerable<LiveweightViewModel>> itemsSelector) : base(activity, itemsSelector)
        {
        }

        protected override string AnimalDisplay(LiveweightViewModel item) => item.AnimalDisplay;

        protected override string Recorded(LiveweightViewModel item) => item.AnimalWeight;

        protected override EventStatus Status(LiveweightViewModel item) => item.Status;
    }
}
