/*
 * Provides a generic base screen for entering a NAIT location number, either typed into a text box
 * or picked from a sectioned list of known locations. Typing copies the text into
 * ViewModel.NaitNumber. The view model's NaitNumberValueChanged event re-runs validation, which
 * sets the message and enables Next only when CanNext holds. Next, the keyboard's Done or Next
 * action, and a list pick all end in UpdateEvent followed by GoToNextScreen. That method finishes
 * in edit mode, opens the removal-destination screen when the view model asks, and otherwise opens
 * NextActivityType.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Speech;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.ViewModels;
using Exception = Java.Lang.Exception;
using Object = Java.Lang.Object;
using DORVIREN.MINDAMobile.Android.Adapters;
using String = System.String;
using Android.Views.Accessibility;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android
{
	public abstract class AbstractNaitOnlyLocationActivity<T> : WorkflowStepBaseActivity where T : NaitOnlyLocationViewModel, new()
	{
		/// <summary>
		/// This looks the view up on every access rather than caching it.
		/// </summary>
		protected EditText _naitNumber => FindViewById<EditText>(Resource.Id.NAITLocationEditText);
		protected override string ScreenTitle {get{return ViewModel.Title;}}
		/// <summary>
		/// Subclasses override this to change where a non-edit flow goes when no removal
		/// destination is needed.
		/// </summary>
		protected virtual Type NextActivityType => typeof(NaitOnlyEventSummaryActivity);

        public T ViewModel {get; set; }
        protected NaitDestinationsAdapter<NaitLocation> NaitDestinationsAdapterRedirect {get; set; }

		public string NextButtonLabel
		{
			get
			{
				return IsEdit ? @"Done" : @"Next";
			}
		}
		
		public AbstractNaitOnlyLocationActivity(int layout = Resource.Layout.NAITLocationFragment) : base(layout)
		{
		}

		protected override void OnResume()
		{
			base.OnResume();
            ViewModel.Initialise();
			// A stored number of "1" is shown as an empty box.
			_naitNumber.Text = ViewModel.NaitNumber == @"1" ? String.Empty : ViewModel.NaitNumber;
            var allNaitNumbers = ViewModel.Sections.SelectMany(x => x.Items.Cast<NaitLocation>()).Select(x => x.NaitLocationNumber).ToList();
           // When the box is empty or holds a number already in the list, focus goes to the main
           // layout so the keyboard stays closed. Otherwise the text box takes focus and the
           // keyboard opens.
           if(String.IsNullOrEmpty(_naitNumber.Text) || allNaitNumbers.Contains(int.Parse(ViewModel.NaitNumber)))
            {
                var mainLayout = FindViewById<View>(Resource.Id.main_layout)!;
                mainLayout.RequestFocus();
            }
            else
            {
                FocusTextbox(_naitNumber);
            }
        }

		protected override void Initialise()
		{
			ViewModel.Initialise();

			if (IsEdit)
			{
				Next.Text = NextButtonLabel;
			}
			_naitNumber.TextChanged += NaitNumber_TextChanged;
			Next.Click += NextButton_Click;
            // The keyboard's Done and Next actions act like the Next button, but only while the
            // current number is valid.
            _naitNumber.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Next)
                {
                    if (ViewModel.CanNext)
					{
						Next.PerformClick();
					}
                }
            };
            // Validation runs once up front so Next starts in the right state before the user
            // types anything.
            TriggerValidation();
			ViewModel.NaitNumberValueChanged += (s,e) =>TriggerValidation();
			var btn = FindViewById<Button>(Resource.Id.NextButton);
			btn.Text = NextButtonLabel;
            var naitList = FindViewById<ListView>(Resource.Id.listview)!;
            // The adapter gets a function rather than a list, so it reads the view model's current
            // Sections each time it is queried.
            naitList.Adapter = NaitDestinationsAdapterRedirect = new NaitDestinationsAdapter<NaitLocation>(this, () => ViewModel.Sections);
            naitList.ItemClick += NaitDestinationsList_ItemClick;
            naitList.ScrollStateChanged += (o, e) => HideKeyboard(CurrentFocus);

        }

        private void NaitDestinationsList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Rows that are not a NaitLocation are ignored.
            var item = NaitDestinationsAdapterRedirect[e.Position] as NaitLocation;
            if(item == null) return;
            SelectItem(item); 
        }
        
        private void TriggerValidation()
		{
			ViewModel.UpdateValidation();

			var validationMessage = FindViewById<TextView>(Resource.Id.ValidationTextView);

			validationMessage.Text = ViewModel.ValidationMessage;

			UpdateNextButton();
		}

		/// <summary>
		/// Re-enabling interaction recomputes Next, so it is not switched on while the number is
		/// invalid.
		/// </summary>
		protected override void EnableInteractionInternal()
		{
			base.EnableInteractionInternal();
			UpdateNextButton();
		}

		private void UpdateNextButton()
		{
			Next.Enabled = InteractionEnabled && ViewModel.CanNext;
		}

		void FocusTextbox(EditText view)
		{
			view.FocusableInTouchMode = true;
			view.Focusable = true;
			view.RequestFocus();
			view.SetSelection(view.Text.Length);
			ShowKeyboard(view);
		}

		/// <summary>
		/// A list pick bypasses the text box: it writes the chosen number to the view model, saves,
		/// and navigates.
		/// </summary>
		public void SelectItem(NaitLocation location)
		{
			if (!InteractionEnabled) return;
			DisableInteraction();
			ViewModel.NaitNumber = location.NaitLocationNumber.ToString();
			ViewModel.UpdateEvent();
			GoToNextScreen();
		}

		protected virtual void GoToNextScreen()
		{
			if (IsEdit)
			{
				Finish();
			}
			else if (ViewModel.ShouldChooseDestinationLocation())
			{
				var naitOnlyLocationActivityIntent = new Intent(this, typeof(NaitOnlyRemovalDestinationLocationActivity));
				StartActivity(naitOnlyLocationActivityIntent);
			}
			else
			{
				var destinationLocationActivityIntent = new Intent(this, NextActivityType);
				StartActivity(destinationLocationActivityIntent);
			}
		}

		void NaitNumber_TextChanged(object sender, TextChangedEventArgs e)
		{
            // This reads the box's current text and writes it only when it differs from the view
            // model's value.
            var oldText = FindViewById<EditText>(Resource.Id.NAITLocationEditText).Text;
            if(ViewModel.NaitNumber != oldText)
             ViewModel.NaitNumber = oldText;
		}

		private void NextButton_Click(object sender, EventArgs e)
		{
			if (!InteractionEnabled) return;
			DisableInteraction();
			// Validation runs again before saving, so a number that fails the check never reaches
			// UpdateEvent.
			TriggerValidation();
			if (!ViewModel.CanNext) return;
			ViewModel.UpdateEvent();
			GoToNextScreen();
		}
	}
}
