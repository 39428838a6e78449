/*
 * Lists high-SCC animals from a selector, a text row each with the animal, its SCC, a selection
 * check box and a Lookup button. Ticking or unticking a box first updates the animal's Selected
 * flag in place and then raises AnimalSelectedCommand. The button raises LookupCommand. Item ids
 * are the animals' keys.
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
    /// The herd's highest SCC cows: each is checked to be treated (AnimalSelectedCommand, after its selection
    /// changes) or looked up (LookupCommand).
    /// </summary>
    public class HighSccAdapter : MindaListAdapter<HighSccAnimalModel>
    {
        public ICommand LookupCommand = new Command("Lookup");
        public ICommand AnimalSelectedCommand = new Command("AnimalSelected");

        public HighSccAdapter(Activity activity, Func<IEnumerable<HighSccAnimalModel>> animalsSelector) : base(activity, animalsSelector)
        {
        }

        public override long GetItemId(int position) => Cache[position].AnimalKey;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                // Listeners are wired once per inflated row. Each one reads the current position
                // from its view's tag, which GetView resets on every bind.
                view = Activity.LayoutInflater.Inflate(Resource.Layout.text_row, null);

                var check = view.FindViewById<CheckBox>(Resource.Id.text_row_check);
                check.Visibility = ViewStates.Visible;
                check.Clickable = true;
                check.CheckedChange += (sender, e) =>
                {
                    var animal = this[(int)((View)sender).Tag];
                    // Setting Checked during a bind also fires this handler. Because the value
                    // then already matches Selected, no command is raised.
                    if (animal.Selected != e.IsChecked)
                    {
                        animal.Selected = e.IsChecked;
                        InvokeCommand(sender, AnimalSelectedCommand, animal);
                    }
                };

                var lookup = view.FindViewById<Button>(Resource.Id.text_row_action);
                lookup.Text = "Lookup";
                lookup.Visibility = ViewStates.Visible;
                lookup.Click += (sender, e) => InvokeCommand(sender, LookupCommand, this[(int)((View)sender).Tag]);
            }

            var item = Cache[position];
            view.FindViewById<TextView>(Resource.Id.text_row_title).Text = item.AnimalDisplay;
            view.FindViewById<TextView>(Resource.Id.text_row_detail).Text = $"SCC {item.SomaticCellCountDisplay}";

            var selected = view.FindViewById<CheckBox>(Resource.Id.text_row_check);
            // The tag must be set before Checked, because changing Checked fires the handler, and
            // the handler reads the tag to find the animal.
            selected.Tag = position;
            selected.Checked = item.Selected;
            view.FindViewById(Resource.Id.text_row_action).Tag = position;

            return view;
        }
    }
}
