/*
 * Base for batch animal-entry screens, where each animal is entered and submitted on its own. The
 * Next button becomes Done once the batch holds events and every input field is empty, so the user
 * can end the batch. Pressing the keyboard action in one of the four ID fields, or a scan accepted
 * by DidPerformScan, submits the same way as Next. On resume the defaults are reapplied, and the
 * animal is reloaded only when the user has not edited the fields.
 */
using System.Linq;
using AndroidX.Fragment.App;
using DORVIREN.MINDAMobile.Core.Domain;
using Fragment = Android.App.Fragment;

namespace DORVIREN.MINDAMobile.Android
{
	using global::Android.App;
	using global::Android.Content;
	using global::Android.Content.PM;
	using global::Android.Views;
	using global::Android.Widget;
	using DORVIREN.MINDAMobile.Android.Services;
	using DORVIREN.MINDAMobile.Core;
	using DORVIREN.MINDAMobile.Core.Events;
	using DORVIREN.MINDAMobile.Core.Services;
	using DORVIREN.MINDAMobile.Core.ViewModels;

	[Activity(Label = "Animal", ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation, WindowSoftInputMode = SoftInput.AdjustResize)]
    public abstract class BatchChooseSingleAnimalActivity : ChooseAnimalActivity<BatchFindAnAnimalViewModel>
    {
	    protected override bool IsBatch => true;

	    protected virtual string DoneText => "Done";

	    protected virtual string NextText => "Next";

	    protected override string TAG => $"{MobileAppConstants.TAG} {nameof(BatchChooseSingleAnimalActivity)}";

	    /// <summary>
	    /// The parameterless constructor chains to the layout overload with the default layout.
	    /// </summary>
	    public BatchChooseSingleAnimalActivity()
            : this(Resource.Layout.BatchChooseSingleAnimal)
        {
        }

	    /// <summary>
	    /// False when there is no current batch as well as when the batch is empty.
	    /// </summary>
	    protected bool HasEventsInBatch
	    {
		    get
		    {
				var batch = Session.CurrentEventBatch;
			    return batch != null && batch.Events.Any();
		    }
	    }

	    /// <summary>
	    /// Finishing is possible only with events in the batch and nothing typed into the fields.
	    /// </summary>
	    protected bool CanFinish
	    {
		    get { return HasEventsInBatch && ViewModel.EmptyFields; }
	    }

		public BatchChooseSingleAnimalActivity(int layout=Resource.Layout.BatchChooseSingleAnimal)
			: base(layout)
        {
        }

		/// <summary>
		/// The animal is loaded before base initialisation, and the editor-action handlers are
		/// attached after it.
		/// </summary>
		protected override void Initialise()
        {
			LoadAnimal();

            base.Initialise();

			Tag.EditorAction += OnEditorAction;
			BirthIdSequence.EditorAction += OnEditorAction;
			Eid.EditorAction += OnEditorAction;
			AhbIdSequence.EditorAction += OnEditorAction;
        }

		/// <summary>
		/// Ignored while interaction is off or all fields are empty, so an empty field cannot
		/// submit.
		/// </summary>
		protected void OnEditorAction(object sender, TextView.EditorActionEventArgs e)
		{
			if (!InteractionEnabled || ViewModel.EmptyFields)
			{
				return;
			}

			DisableInteraction();
			NextButton_Click(sender, e);
		}

		/// <summary>
		/// Defaults are applied first, and the animal reload is skipped once the user has edited,
		/// so typed values survive a resume.
		/// </summary>
		protected override void OnResume()
        {
            SetDefaults();

			if (!userEdited)
			{
				LoadAnimal();
			}

            base.OnResume();
        }
        
	    /// <summary>
	    /// Restores the last used scope unless the screen is returning from a lookup. The lookup
	    /// flag is then cleared, so only one resume keeps the scope from the lookup.
	    /// </summary>
	    protected virtual void SetDefaults()
		{
			if (!ViewModel.HasComeFromLookup)
			{
				ViewModel.Scope = ViewModel.LastUsedScope;
			}
			ViewModel.HasComeFromLookup = false;
			ViewModel.SetDefaults(true, userEdited);
		}

		protected override void SaveAnimalToEvent()
		{
			base.SaveAnimalToEvent();
			ViewModel.UpdateEvent();
        }

		/// <summary>
		/// Scans that DidPerformScan rejects are dropped. An accepted scan is flagged and submitted
		/// on the UI thread.
		/// </summary>
		protected override void EidScanned(object sender, EidScannedEventArgs e)
        {
			if (!DidPerformScan(e.Eid))
			{
				return;
			}

            SafeRunOnUiThread(() =>
			{
				ViewModel.EidWasScanned = true;
				NextButton_Click(sender, null);
			});
		}

	    /// <summary>
	    /// On this screen the lookup result dialog can be dismissed for every result.
	    /// </summary>
	    protected override bool IsDialogDismissable(FindCowResult result)
	    {
		    return true;
	    }

		/// <summary>
		/// The button reads Done or Next depending on CanFinish. Next is enabled when interaction
		/// is on and CanFinish holds, or when CanNext holds. In an unsent edit, Back is enabled
		/// only while the batch has events.
		/// </summary>
		protected override void EnableOrDisableLookupAndNext()
		{
			Next.Text = CanFinish ? DoneText : NextText;

			Next.Enabled = InteractionEnabled && CanFinish || CanNext;
			Lookup.Enabled = InteractionEnabled && !ViewModel.EmptyFields;
            if (IsEditingUnsent) {
                Back.Enabled = InteractionEnabled && HasEventsInBatch;
            }
        }
    }
}
