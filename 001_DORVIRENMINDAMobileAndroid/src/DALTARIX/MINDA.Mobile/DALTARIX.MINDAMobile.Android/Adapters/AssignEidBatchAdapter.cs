/*
 * Binds a batch of EID assignments to list rows, showing each animal and its EID, and raises the
 * Remove command from a row's remove button. Rows are inflated once and then reused. The click
 * handler is attached only when a row is inflated, and it finds its item through the button's Tag,
 * which every GetView call rewrites to the current position.
 */
namespace DORVIREN.MINDAMobile.Android.Adapters;

using System;
using global::Android.Views;
using global::Android.Widget;
using Core.ViewModels;
using IO = DORVIREN.MINDAMobile.Android.Resource.Layout;
using MType = DORVIREN.MINDAMobile.Android.Resource.Id;
using Activity = global::Android.App.Activity;
using DORVIREN.MINDAMobile.Core.Domain;
using global::Android.Content.Res;

public class AssignEidBatchAdapter : MindaListAdapter<AssignEidViewModel>
{

    public AssignEidBatchAdapter(Activity activity, Func<IEnumerable<AssignEidViewModel>> eventSelector) 
        : base(activity, eventSelector) { }

    public ICommand RemoveCommand = new MindaBaseAdapter<AssignEidViewModel>.Command("Remove");

    public override long GetItemId(int position)
    {
        return position;
    }

    public override View GetView(int position, View convertView, ViewGroup parent)
    {
        var view = convertView;
        if (view == null)
        {
            view = this.Activity.LayoutInflater.Inflate(IO.AssignEidAnimalRow, null);

            // Reading Tag when the click happens, rather than capturing position here, keeps a
            // recycled row pointing at whichever item it currently shows.
            view.FindViewById<ImageView>(MType.assignRemoveButton).Click += (sender, args) =>
            {
                this.InvokeCommand(sender, RemoveCommand, this[(int)(sender as View).Tag]);
            };
        }
        var item = this.Cache[position];
        
        view.FindViewById<TextView>(MType.nameTextView).Text = item.AnimalDisplay;
        view.FindViewById<TextView>(MType.EidTextView).Text = this.Cache[position].AnimalEidDisplay;
        view.FindViewById<ImageView>(MType.assignRemoveButton).Tag = position;
        // Non-editable entries hide the remove button, and Invisible keeps the button's layout
        // space so rows stay aligned. Their text is drawn in the warning colour instead of the
        // editable colour.
        view.FindViewById<ImageView>(MType.assignRemoveButton).Visibility = item.Status.IsEditable() ? ViewStates.Visible : ViewStates.Invisible;
        var color = item.Status.IsEditable() ? this.Activity.Resources.GetColor(Resource.Color.editable_text_color) : this.Activity.Resources.GetColor(Resource.Color.warning_text_color);
        view.FindViewById<TextView>(MType.nameTextView).SetTextColor(color);
        view.FindViewById<TextView>(MType.EidTextView).SetTextColor(color);
        return view;
    }
}
