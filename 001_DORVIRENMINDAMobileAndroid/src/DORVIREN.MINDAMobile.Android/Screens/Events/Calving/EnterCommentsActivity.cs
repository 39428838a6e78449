/*
 * Records up to eight birthing comment codes for a calving as a multi-select checklist.
 * SetInputState restores check marks from the event's saved codes and seeds _selectedItems from
 * them. Each tap toggles a code in that list and pushes the sorted codes to the view model at
 * once. Next, and also Back, push the selection again before leaving, so no path out of the screen
 * drops changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Util;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label = "Comments", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
	[NavigationScreen(Core.Utilities.EventScreen.CalvingComments)]
	public class EnterCommentsActivity : CalvingWorkflowStepBaseActivity<CommentsViewModel>
	{
		/// <summary>
		/// Working copy of the chosen codes, first filled in SetInputState from the event; the
		/// click and button handlers all read it.
		/// </summary>
		private List<BirthingCode> _selectedItems;

		protected override string ScreenTitle
		{
			get
			{
				return ScreenTitles.CalfCommentTitle;
			}
		}

		public EnterCommentsActivity()
			: base(Resource.Layout.enter_comments)
		{ }

		
		protected override void Initialise()
		{
			var saveButton = FindViewById<Button>(Resource.Id.NextButton);
			saveButton.Click += NextButton_Click;

			if (IsEdit)
			{
				// Set button text to done
				var nextButton = FindViewById<Button>(Resource.Id.NextButton);
				// In edit mode the same Next button returns to the caller, so it is labelled Done.
				nextButton.Text = CommonText.DoneButtonLabel;
			}

			var commentsList = EnumUtil.ToList<BirthingCode>();
			// None is left out of the list because it is not a selectable comment.
			commentsList.Remove(BirthingCode.None);
			var birthingCommentsListAdapter = new EnumCheckedListAdapter<BirthingCode>(this, commentsList);
			var birthingCommentsList = FindViewById<ListView>(Resource.Id.BirthingCommentsList);
			birthingCommentsList.Adapter = birthingCommentsListAdapter;
			birthingCommentsList.ItemClick += ListView_ItemClick;
			// Multiple-choice mode lets several rows show as checked at once.
			birthingCommentsList.ChoiceMode = ChoiceMode.Multiple;
		}

		private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			var birthingCommentsList = FindViewById<ListView>(Resource.Id.BirthingCommentsList);
			var birthingCommentsListAdapter = birthingCommentsList.Adapter as EnumCheckedListAdapter<BirthingCode>;
			var item = birthingCommentsListAdapter[e.Position];

			if (_selectedItems.Contains(item))
			{
				_selectedItems.Remove(item);
				birthingCommentsList.SetItemChecked(e.Position, false);
			}
			else if (_selectedItems.Count == 8)
				birthingCommentsList.SetItemChecked(e.Position, false);
			else
			{
				_selectedItems.Add(item);
				birthingCommentsList.SetItemChecked(e.Position, true);
			}

			// Codes are sent in ascending enum order, so the stored array does not depend on the
			// order of the taps.
			ViewModel.Update(_selectedItems.OrderBy(x => x).Select(x => x).ToArray());
		}

		private void NextButton_Click(object sender, EventArgs e)
		{
			ViewModel.Update(_selectedItems.OrderBy(x => x).Select(x => x).ToArray());
			NavigateToScreen(GetNextScreen(true));
		}

		protected override void SetInputState()
		{
			var birthingCommentsList = FindViewById<ListView>(Resource.Id.BirthingCommentsList);
			var birthingCommentsListAdapter = birthingCommentsList.Adapter as EnumCheckedListAdapter<BirthingCode>;
			foreach (var comment in ViewModel.Event.Data.CommentCodes)
			{
				// Each saved code's row is found through the adapter, since row positions differ
				// from enum values once None is removed.
				birthingCommentsList.SetItemChecked(birthingCommentsListAdapter.GetPosition(comment), true);
			}
			_selectedItems = ViewModel.Event.Data.CommentCodes.ToList();
		}

		protected override void BackButton_Click(object sender, EventArgs e)
		{
			DisableInteraction();
			// Back saves as well, so leaving this way keeps the edited selection.
			ViewModel.Update(_selectedItems.OrderBy(x => x).Select(x => x).ToArray());
			Finish();
		}
	}
}
