/*
 * List adapter that builds one view per animal-tab section. Each view holds the section's header,
 * its pills joined into one line, and a column of rows drawn by a nested DataRowAdapter. The
 * nested adapter's remove and edit commands are re-raised as this adapter's own commands. The
 * section is passed as the item and the row as the extra data, so one listener handles every row
 * of every section.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>
    /// The sections of an animal's tab: a header, its pills and its data rows. A row's remove or edit button raises
    /// the same command here, with the section as the item and the row as the extra data.
    /// </summary>
    public class DataSectionAdapter : MindaListAdapter<DataSectionModel>
    {
        /// <summary>
        /// Listeners compare against these instances to tell remove from edit.
        /// </summary>
        public readonly ICommand RemoveCommand = new Command("Remove");
        public readonly ICommand EditCommand = new Command("Edit");

        public DataSectionAdapter(Activity activity, Func<IEnumerable<DataSectionModel>> sectionSelector) : base(activity, sectionSelector)
        {
        }

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var section = Cache[position];
            // A fresh view is inflated on every call and convertView is not used, so the rows and
            // handler added below belong only to this section.
            var view = Activity.LayoutInflater.Inflate(Resource.Layout.data_section, null);

            var header = view.FindViewById<TextView>(Resource.Id.data_section_header);
            header.Text = section.Header;
            header.Visibility = string.IsNullOrEmpty(section.Header) ? ViewStates.Gone : ViewStates.Visible;

            var pills = view.FindViewById<TextView>(Resource.Id.data_section_pills);
            // Pills are joined with two spaces, for example ["Dry", "Culled"] becomes "Dry
            // Culled".
            pills.Text = section.Pills == null ? null : string.Join("  ", section.Pills);
            // A null list compares as false here, so both a null list and an empty list hide the
            // pills line.
            pills.Visibility = section.Pills?.Count > 0 ? ViewStates.Visible : ViewStates.Gone;

            var rows = view.FindViewById<LinearLayout>(Resource.Id.data_section_rows);
            var rowAdapter = new DataRowAdapter(Activity, () => section.Rows);
            rowAdapter.CommandInvoked += (sender, e) =>
            {
                // Maps the row adapter's command instances onto this adapter's; any other command
                // becomes null and is dropped.
                var command = e.Command == rowAdapter.RemoveCommand ? RemoveCommand : e.Command == rowAdapter.EditCommand ? EditCommand : null;
                if (command != null)
                {
                    InvokeCommand(sender, command, section, e.Item);
                }
            };

            // The rows are added straight into a LinearLayout, not a nested list, so every row
            // view is built now with no recycling.
            for (var i = 0; i < rowAdapter.Count; i++)
            {
                rows.AddView(rowAdapter.GetView(i, null, rows));
            }

            return view;
        }
    }
}
