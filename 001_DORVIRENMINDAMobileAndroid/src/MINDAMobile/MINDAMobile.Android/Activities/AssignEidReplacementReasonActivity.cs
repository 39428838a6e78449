/*
 * Lists replacement reasons for an assign-EID event and acts on the first one tapped. In a
 * holding-pen edit it saves the reason to that event and finishes. Otherwise it adds the event to
 * the batch and returns to the animal chooser, clearing the activities above it. The reasons
 * adapter is built once and later calls only refresh its data.
 */
namespace DORVIREN.MINDAMobile.Android
{
	using DORVIREN.MINDAMobile.Android.Adapters;
	using DORVIREN.MINDAMobile.Core;
	using DORVIREN.MINDAMobile.Core.Domain;
	using DORVIREN.MINDAMobile.Core.Domain.Events;
	using DORVIREN.MINDAMobile.Core.ViewModels;
	using global::Android.App;
	using global::Android.Bluetooth;
	using global::Android.Content;
	using global::Android.Content.PM;
	using global::Android.OS;
	using global::Android.Views;
	using global::Android.Widget;
    using Debug = System.Diagnostics.Debug;

    [Activity(Label = "Replacement reason", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation)]
	public class AssignEidReplacementReasonActivity : WorkflowStepBaseActivity
	{
		/// <summary>
		/// The title comes from the view model, so the view model must be set before the base reads
		/// it.
		/// </summary>
		protected override string ScreenTitle => ViewModel.Title;

        public AssignEidReplacementReasonViewModel ViewModel { get; set; }

		public AssignEidBatchViewModel BatchViewModel { get; set; }

		private ListView _reasonsListView;
		private AssignEidReplacementReasonsAdapter _replacementReasonsAdapter;
		private readonly string TAG = string.Format("{0} {1}", MobileAppConstants.TAG, nameof(AssignEidReplacementReasonActivity));

		public AssignEidReplacementReasonActivity()
			: base(Resource.Layout.AssignEidReplacementReason)
        {
        }

		/// <summary>
		/// Next is hidden because choosing a reason moves the flow on by itself. The view model is
		/// initialised before the list is bound.
		/// </summary>
		protected override void Initialise()
        {
			FindViewById<TextView>(Resource.Id.title_text).Text = ViewModel.Title;
			FindViewById<Button>(Resource.Id.back_button).Click += BackButton_Click;
			this.FindViewById<Button>(Resource.Id.next_button).Visibility = ViewStates.Invisible;

			ViewModel.Initialise();
			BindReasons();
		}
        
		/// <summary>
		/// The first call creates the list adapter and wires the click handler, and later calls
		/// only refresh the adapter. The adapter reads OptionsList through a lambda, so it sees the
		/// list as it is when it pulls data.
		/// </summary>
		private void BindReasons()
		{
			if (_replacementReasonsAdapter == null)
			{
                SafeRunOnUiThread(() =>
                                  {
							          _reasonsListView = FindViewById<ListView>(Resource.Id.replacement_reasons_list);
							          _reasonsListView.Adapter = _replacementReasonsAdapter = new AssignEidReplacementReasonsAdapter(this, () => ViewModel.OptionsList);
							          _reasonsListView.ItemClick += ListView_ItemClick;
                                  });
            }
			else
			{
                SafeRunOnUiThread(() => _replacementReasonsAdapter.SetData());
            }
		}

		/// <summary>
		/// Selects the reason first, then marks the tapped row as selected in the list.
		/// </summary>
		private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			MindaEnum reason = _replacementReasonsAdapter[e.Position];
			SelectItem(reason);
			this._replacementReasonsAdapter.UpdateSelectedItem(e.Position, this._reasonsListView);
		}

		/// <summary>
		/// A null reason is ignored. The interaction check keeps a second tap from selecting twice.
		/// </summary>
		public void SelectItem(MindaEnum reason)
		{
			if (null != reason)
			{
				if (!InteractionEnabled)
				{
					return;
				}
				DisableInteraction();
				ViewModel.SelectReason(reason);
				if (IsEditingHoldingPenEvent)
				{
					ViewModel.UpdateEditFromHoldingPen();
					Finish();
				}
				else
				{
					BatchViewModel.AddEventToBatch();
					var intent = new Intent(this, typeof(AssignEidChooseAnimalActivity));
					// ClearTop returns to an animal chooser already in the stack instead of
					// stacking a new one.
					intent.AddFlags(ActivityFlags.ClearTop);
					StartActivity(intent);
				}
			}
		}
	}
}
