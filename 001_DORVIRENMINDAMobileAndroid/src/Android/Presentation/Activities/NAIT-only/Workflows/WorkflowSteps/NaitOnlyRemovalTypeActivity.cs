/*
 * Lets the user pick a removal type from a radio-button list, records the choice in ViewModel, and
 * starts the next workflow step. Picking Died for a NAIT-enrolled animal first shows a dialog of
 * died subtypes from DiedViewModel; any other pick navigates at once. Each tap disables
 * interaction until it is re-enabled, which the dialog does when dismissed. The adapter is built
 * once, and each later resume only clears its selection.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label = "Type", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation=ScreenOrientation.Portrait)]
	public class NaitOnlyRemovalTypeActivity : WorkflowStepBaseActivity
	{
		/// <summary>
		/// Set on each list tap and read again by GoToNextScreen, so the chosen type decides which
		/// activity opens next.
		/// </summary>
		private RemovalType option;
		public NaitOnlyRemovalTypeActivity() : base(Resource.Layout.NaitOnlyRemovalTypeView) { }
		protected override string ScreenTitle => ViewModel.Title;
		protected override bool ShowAnimalHeader => IsEdit;
		protected AlertDialog CurrentDialog;
		public NaitOnlyRemovalTypeViewModel ViewModel { get; set; }
		public NaitOnlyRemovalDiedTypeViewModel DiedViewModel { get; set; }

		#region List Initialisation
		private EnumListAdapter<RemovalType> _removalTypeAdapter;
		private ListView _removalTypeListView;
		#endregion

		protected override void OnResume()
		{
			base.OnResume();
			//refresh
			if (_removalTypeAdapter != null)
			{
				// Clears the highlighted row when the user returns to this screen. It is skipped
				// before Initialise has built the adapter.
				RefreshList();
			}
		}

		protected override void Initialise()
		{
			//Overrides
			ForceShowDiscard = true;
			FindViewById<Button>(Resource.Id.btnMenuOptions).Visibility = ViewStates.Invisible;
			FindViewById<Button>(Resource.Id.btnBackMenu).Click += BackButton_Click;
			FindViewById<TextView>(Resource.Id.pageTitle).Text = ViewModel.Title;

			// Runs before the list exists, so DiedViewModel.OptionsList is ready before any
			// died-type dialog can read it.
			DiedViewModel.Initialise();
			InitialiseList();
		}

		private void InitialiseList()
		{
			// The adapter is built only once. Later calls only reset its selection.
			if (_removalTypeAdapter == null)
			{
				SafeRunOnUiThread(() =>
					{
						_removalTypeListView = FindViewById<ListView>(Resource.Id.removalType_list);
						_removalTypeListView.Adapter = _removalTypeAdapter = new EnumListAdapter<RemovalType>(this, ViewModel.OptionsList, Resource.Layout.ItemWithRadioButton);
						_removalTypeListView.ItemClick += ListView_ItemClick;
					});
			}
			else RefreshList();
		}

		private void RefreshList()
		{
			SafeRunOnUiThread(() =>
				{
					_removalTypeAdapter.SelectedIndex = null;
					_removalTypeAdapter.NotifyDataSetChanged();
				});
		}

		private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Blocks double taps from starting two activities. Interaction stays off until
			// something re-enables it, such as the died-type dialog's dismiss listener.
			if (!InteractionEnabled)
			{
				return;
			}
			DisableInteraction();
			_removalTypeAdapter.UpdateSelectedItem(e.Position, _removalTypeListView);
			option = _removalTypeAdapter[e.Position];
			ViewModel.SelectType(option);
			if (option == RemovalType.Died)
			{
				// Only enrolled animals are asked for a died subtype. Others go straight on to the
				// disposal method screen.
				if (ViewModel.IsNaitEnrolled)
				{
					SafeRunOnUiThread(() =>
					{
						// Closes any earlier dialog so CurrentDialog holds just the new one.
						CloseDialog();
						HideKeyboard(null);
						ShowDiedTypeDialog();
					});
				}
				else
				{
					GoToNextScreen();
				}
			}
			else
			{
				GoToNextScreen();
			}
		}

		private void ShowDiedTypeDialog()
		{
			var options = DiedViewModel.OptionsList;
			var displayValues = new List<string>();
			for (int i = 0; i < options.Count; i++)
			{
				// Display entries keep the same order as options, so e.Which maps straight back.
				// For example, tapping the third entry selects options[2].
				displayValues.Add(options[i].Description.HumanReadableString());
			}

			var builder = new AlertDialog.Builder(this);
			builder.SetTitle(DiedViewModel.SlaughteredDialog.Message);
			builder.SetItems(displayValues.ToArray(), (s, e) =>
			{
				DiedViewModel.SelectDiedType(options[e.Which]);
				GoToNextScreen();
			});
			// Fires whether the user picks an item or backs out, so the list can be tapped again
			// either way.
			builder.SetOnDismissListener(new OnDismissListener(EnableInteraction));
			CurrentDialog = builder.Create();
			CurrentDialog.Show();
		}

		protected void GoToNextScreen()
		{
			if (option == RemovalType.Died)
			{
				StartActivity(new Intent(this, typeof(NaitOnlyRemovalDiedDisposalMethodActivity)));
			}
			else {
				StartActivity(new Intent(this, typeof(NaitOnlyRemovalAnimalsActivity)));
			}
		}

		protected void CloseDialog()
		{
			// The null check makes repeated calls harmless.
			if (CurrentDialog != null)
			{
				CurrentDialog.Dismiss();
				CurrentDialog = null;
			}
		}
	}
}
