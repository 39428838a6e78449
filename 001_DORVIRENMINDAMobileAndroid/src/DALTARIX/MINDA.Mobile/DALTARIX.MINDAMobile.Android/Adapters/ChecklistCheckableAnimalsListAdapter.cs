/*
 * Shows checklist animals as checkable rows with their identifiers, milk and meat withholding
 * icons and a lookup button. It raises Lookup when the button is tapped and CheckedChanged when a
 * checkbox is toggled. Each model's Checked flag holds the selection, and GetView copies it onto
 * the checkbox and onto the row's Selected state. Handlers are wired once per inflated row and
 * find their model through the position stored in the Lookup button's and the checkbox's Tags.
 */
namespace DORVIREN.MINDAMobile.Android.Adapters;

using System;
using Activity = global::Android.App.Activity;
using DORVIREN.MINDAMobile.Core.ViewModels;
using global::Android.Views;
using global::Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;

public class ChecklistCheckableAnimalsListAdapter : MindaListAdapter<ChecklistAnimalModel>
{

    public ChecklistCheckableAnimalsListAdapter(Activity context, Func<IEnumerable<ChecklistAnimalModel>> cowsSelector)
        : base(context, cowsSelector) { }

    public ICommand LookupCommand = new MindaBaseAdapter<ChecklistAnimalModel>.Command("Lookup");
    public ICommand CheckedChangedCommand = new MindaBaseAdapter<ChecklistAnimalModel>.Command("CheckedChanged");

    public override long GetItemId(int position)
    {
        return 0;
    }

    public override View GetView(int position, View convertView, ViewGroup parent)
    {
        var item = this.Cache[position];
        var view = convertView;
        if (view == null)
        {
            view = this.Activity.LayoutInflater.Inflate(Resource.Layout.ChecklistAddAnimalRow, null);
            view.FindViewById(Resource.Id.Lookup).Click += (object s, EventArgs e) =>
            {
                this.InvokeCommand(s, LookupCommand, this[(int)((View)s).Tag]);
            };

            // The label never changes, so it is set only when the row is first inflated.
            view.FindViewById<TextView>(Resource.Id.LookupLabel).Text = "🔍";
            view.FindViewById<global::Android.Widget.CheckBox>(Resource.Id.CheckBox).CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
            {
                var m = this[(int)((View)sender).Tag];
                // Binding in GetView sets checkbox.Checked, which also fires this event. Because
                // the model already holds that value, the guard returns and no command is raised
                // for these programmatic updates.
                if (m.Checked == e.IsChecked)
                    return;

                m.Checked = e.IsChecked;
                this.InvokeCommand(sender, CheckedChangedCommand, m);
            };
        }
        view.FindViewById<TextView>(Resource.Id.PrimaryTextCaption).Text = item.PrimaryIdentifier;
        view.FindViewById<TextView>(Resource.Id.SecondaryCaption).Text = item.SecondaryIdentifier;
        view.FindViewById(Resource.Id.Lookup).Tag = position;

        view.FindViewById(Resource.Id.EventListItemText).Selected = item.Checked;

        var checkbox = view.FindViewById<global::Android.Widget.CheckBox>(Resource.Id.CheckBox);
        // The Tag is assigned before Checked so that the change event fired by the next assignment
        // reads this row's model. Otherwise it would read the model the recycled view showed
        // before and could flip that model's flag.
        checkbox.Tag = position;

        checkbox.Checked = item.Checked;

        this.DisplayWithholdingIcon(view.FindViewById<ImageView>(Resource.Id.iconMilk), item.ShowMilkWithholding);
        this.DisplayWithholdingIcon(view.FindViewById<ImageView>(Resource.Id.iconMeat), item.ShowMeatWithholding);

        return view;
    }

    /// <summary>
    /// This depends on GetView having stored the row's position in the Lookup button's Tag.
    /// </summary>
    public int GetPositionForView(View view)
    {
        return (int)view.FindViewById(Resource.Id.Lookup).Tag;
    }

    private void DisplayWithholdingIcon(global::Android.Widget.ImageView view, bool showWithholdingIcon)
    {
        if (showWithholdingIcon)
            view.Visibility = ViewStates.Visible;
        else
            view.Visibility = ViewStates.Gone;
    }
}
