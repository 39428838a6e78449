/*
 * Binds body condition score entries to list rows showing the animal and its score, styles
 * editable and locked entries differently, and raises Remove from a row's button. The click
 * handler is attached once per inflated row and resolves its item from the button's Tag. GetView
 * resets that Tag to the current position every time a row is bound, so reused rows stay correct.
 */
namespace DORVIREN.MINDAMobile.Android.Adapters;

using System;
using global::Android.Views;
using global::Android.Widget;
using Activity = global::Android.App.Activity;
using Core.ViewModels;
using global::Android.Content.Res;
using DORVIREN.MINDAMobile.Core.Domain;
using global::Android.Graphics;

public class BodyConditionScoreBatchAdapter : MindaListAdapter<BodyConditionScoreViewModel>
{

    public BodyConditionScoreBatchAdapter(Activity context, Func<IEnumerable<BodyConditionScoreViewModel>> bcsSelector) : base(context, bcsSelector) { }

    public ICommand RemoveCommand = new MindaBaseAdapter<BodyConditionScoreViewModel>.Command("Remove");

    public override long GetItemId(int position)
    {
        return position;
    }

    public override View GetView(int position, View convertView, ViewGroup parent)
    {
        var view = convertView;
        if (view == null)
        {
            view = this.Activity.LayoutInflater.Inflate(Resource.Layout.BodyConditionScoreRow, null);

            view.FindViewById<ImageView>(Resource.Id.assignRemoveButton).Click += (sender, args) =>
            {
                this.InvokeCommand(sender, RemoveCommand, this[(int)(sender as View).Tag]);
            };

        }

        var item = this.Cache[position];

        view.FindViewById<TextView>(Resource.Id.nameTextView).Text = item.AnimalDisplay;
        view.FindViewById<TextView>(Resource.Id.bcsTextView).Text = item.AnimalScore;
        // The Tag must be set on every bind, not only at inflation, so that a reused row's button
        // removes the item the row now shows.
        view.FindViewById<ImageView>(Resource.Id.assignRemoveButton).Tag = position;
        view.FindViewById<ImageView>(Resource.Id.assignRemoveButton).Visibility = item.Status.IsEditable() ? ViewStates.Visible : ViewStates.Invisible;
        // Both branches set a background because a recycled row may still carry the styling of the
        // other state.
        if (item.Status.IsEditable())
        {
            view.FindViewById<LinearLayout>(Resource.Id.EventListItemText).SetBackgroundResource(Resource.Drawable.editable_event_background);
        }
        else
        {
            view.FindViewById<LinearLayout>(Resource.Id.EventListItemText).SetBackgroundColor(Color.White);
        }

        // Same rule as the button: editable entries use the editable colour and all others use the
        // warning colour.
        var color = item.Status.IsEditable() ? this.Activity.Resources.GetColor(Resource.Color.editable_text_color) : this.Activity.Resources.GetColor(Resource.Color.warning_text_color);
        view.FindViewById<TextView>(Resource.Id.nameTextView).SetTextColor(color);
        view.FindViewById<TextView>(Resource.Id.bcsTextView).SetTextColor(color);
        return view;
    }
}
