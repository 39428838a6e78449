/*
 * Lists the herd's groups from a selector, a row each with the name, the animal count, an icon for
 * the group's type and a switch for whether the user follows the group. Flipping the switch raises
 * the shared static SwitchCommand with the group. The adapter leaves Interested unchanged and
 * shows its value again on the next bind.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Utils;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The herd's groups, each with a switch for whether the user follows it (SwitchCommand; the screen changes it).</summary>
    public class ManageGroupsListAdapter : MindaListAdapter<GroupModel>
    {
        /// <summary>
        /// Static, so every instance raises the same command object.
        /// </summary>
        public static readonly ICommand SwitchCommand = new Command("Switch");

        public ManageGroupsListAdapter(Activity activity, Func<IEnumerable<GroupModel>> groupsSelector) : base(activity, groupsSelector)
        {
        }

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.GroupRow, null);
                view.FindViewById<Switch>(Resource.Id.Switch).CheckedChange += (sender, e) =>
                {
                    var group = this[(int)((View)sender).Tag];
                    // Binding sets Checked to Interested, which fires this handler with matching
                    // values; this check keeps that from raising the command.
                    if (group.Interested != e.IsChecked)
                    {
                        InvokeCommand(sender, SwitchCommand, group);
                    }
                };
            }

            var item = Cache[position];
            view.FindViewById<TextView>(Resource.Id.RowText).Text = item.Name;
            view.FindViewById<TextView>(Resource.Id.AnimalCountLabel).Text = $"{item.AnimalCount} animal{(item.AnimalCount == 1 ? string.Empty : "s")}";
            view.FindViewById<ImageView>(Resource.Id.GroupRowIcon).SetImageResource(IconHelper.GetImageResource(item.Type));

            var interested = view.FindViewById<Switch>(Resource.Id.Switch);
            // Tagged before Checked is set, because setting Checked fires the handler that reads
            // the tag.
            interested.Tag = position;
            interested.Checked = item.Interested;

            return view;
        }
    }
}
