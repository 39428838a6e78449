/*
 * Shows one checkable row per herd for a notification setting. A tap on a row raises
 * CheckChangedCommand with that row's setting and leaves the check change to whatever handles the
 * command.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>A notification's settings per herd, each checkable: a tap asks to change it (CheckChangedCommand; the screen changes it).</summary>
    public class SettingsAdapter : MindaListAdapter<CustomSettingModel>
    {
        public ICommand CheckChangedCommand = new Command("CheckChanged");

        public SettingsAdapter(Activity activity, Func<IEnumerable<CustomSettingModel>> settingsSelector) : base(activity, settingsSelector)
        {
        }

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.ListCheckItem, null);
                // The click handler is attached once, when the row is first inflated. Recycled
                // rows keep that handler, so it reads the position from the tag set at each bind
                // instead of capturing the position here.
                view.Click += (sender, e) => InvokeCommand(sender, CheckChangedCommand, this[(int)((View)sender).Tag]);
            }

            var setting = Cache[position];
            var row = (CheckedTextView)view;
            row.Tag = position;
            row.Text = setting.HerdName;
            row.Checked = setting.Checked;

            return view;
        }
    }
}
