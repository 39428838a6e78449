/*
 * Lists cows to mate. Each row shows the animal's display ID and its information text in green,
 * and its remove button sends the row's item to RemoveCommand.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class CowsToMateListAdapter : MindaListAdapter<CowToMate>
    {
		public ICommand RemoveCommand = new Command("Remove");
		
		public CowsToMateListAdapter(Activity context, Func<IEnumerable<CowToMate>> cowsSelector) : base(context, cowsSelector)
		{
		}
		
		public override long GetItemId(int position)
		{
			return 0;
		}
            
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var cowToMate = Cache[position];
			var view = convertView;
			if (view is null)
			{
				view = Activity.LayoutInflater.Inflate(Resource.Layout.mate_cow_list_row, null);
				var removeButton = view.FindViewById<ImageView>(Resource.Id.remove_row);
				// Attached only when the row is first inflated. The position comes from the
				// button's Tag at click time, and each bind refreshes that Tag below.
				removeButton.Click += (s, e) => InvokeCommand(s, RemoveCommand, this[(int)((ImageView)s).Tag]);
			}
			
			view.FindViewById<TextView>(Resource.Id.matePickerIDTextView).Text = cowToMate.AnimalDisplayID;
			var removeButton2 = view.FindViewById<ImageView>(Resource.Id.remove_row);
			removeButton2.Tag = position;
			view.FindViewById<TextView>(Resource.Id.bulkMateInformationTextView).Text = cowToMate.Information;
			// The information text is drawn green whatever its content.
			view.FindViewById<TextView>(Resource.Id.bulkMateInformationTextView).SetTextColor(Activity.ApplicationContext.Resources.GetColor(Resource.Color.green));
			
			return view;
		}
    }
}
