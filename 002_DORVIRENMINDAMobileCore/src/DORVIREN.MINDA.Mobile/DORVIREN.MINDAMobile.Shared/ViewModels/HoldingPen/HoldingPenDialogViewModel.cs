/*
 * Runs a multi-screen dialog that confirms, sends and reports the result of deleting, approving or
 * editing a batch of holding-pen events. Create subscribes to the UploadService result events,
 * registers one config per screen with the dialog and shows the first screen. Delete and approve
 * buttons switch to a working screen and start the upload on a background thread. The service's
 * success and fail events then switch screens on the UI thread. Every other button goes through
 * DismissDialog, which unsubscribes before closing, and most of them then report the outcome
 * through DialogDismissed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Components;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class HoldingPenDialogViewModel
{
	/// <summary>
	/// Resolved from IoC on every access, so the current herd is read at click time rather than at
	/// construction.
	/// </summary>
	private ApplicationSession _session => IoC.Get<ApplicationSession>();
	private UploadService _uploadService;
	private CustomDialogBase _dialog;
	/// <summary>
	/// Set by Create and re-enumerated with Count() by every message and click, so it must stay
	/// valid for as long as the dialog is open.
	/// </summary>
	private IEnumerable<Guid> _eventIds;
	/// <summary>
	/// Written by the fail handlers before the screen changes and read by GetInvalidStateMessage
	/// when that screen's text is built; both counts stay 0 until a fail event arrives.
	/// </summary>
	private int _notApprovableStateCount;
	private int _notDeletableStateCount;

	public HoldingPenDialogViewModel(UploadService uploadService, CustomDialogBase customDialogBase)
	{
		_uploadService = uploadService;
		_dialog = customDialogBase;
	}

	/// <summary>
	/// Raised with the outcome after the dialog is dismissed; the edit Try again path does not
	/// raise it.
	/// </summary>
	public Action<DialogDismissedState> DialogDismissed { get; set; }
	/// <summary>
	/// The Clicked callbacks receive the number of events in the batch.
	/// </summary>
	public Action<int> DeleteClicked { get; set; }
	public Action<int> ApproveClicked { get; set; }
	public Action<int> EditClicked { get; set; }

	/// <summary>
	/// Must run before any button can act, since it sets _eventIds and subscribes the handlers that
	/// DismissDialog later removes. warningCount only affects the approve confirm sub-message. The
	/// message lambdas capture eventIds and warningCount, so the text is built whenever the dialog
	/// asks for it.
	/// </summary>
	public void Create(HoldingPenDialogScreen firstScreen, IEnumerable<Guid> eventIds, int warningCount = 0)
	{
		_uploadService.DeleteSuccess += UploadService_DeleteSuccess;
		_uploadService.DeleteFail += UploadService_DeleteFail;
		_uploadService.ApproveSuccess += UploadService_ApproveSuccess;
		_uploadService.ApproveFail += UploadService_ApproveFail;
		_uploadService.HoldingPenEditUploadSuccess += UploadService_HoldingPenEditUploadSuccess;
		_uploadService.HoldingPenEditUploadFail += UploadService_HoldingPenEditUploadFail;
		_uploadService.HoldingPenEditInvalidStateUploadFail += UploadService_HoldingPenInvalidStatusEditUploadFail;
		_eventIds = eventIds;
		// Shared texts are captured by the screen lambdas below.
		var cancelButtonText = "Cancel";
		var workingMessageText = "Sending...";
		var successMessageText = "Done";
		var successButtonText = "OK";
		var discardButtontext = "Discard";

		// The edit failure screen offers Discard instead of Cancel, and the invalid-state screens
		// offer only a Go back button.
		_dialog.Setup(
			// Delete
			GetDialogConfig(
				HoldingPenDialogScreen.DeleteConfirm, 
				getMessage: () => GetDeleteConfirmMessage(eventIds.Count()),
				getPositiveButtonText: () => "Delete",
				positiveButtonAction: DialogDeleteButton_Click,
				getNegativeButtonText: () => cancelButtonText,
				negativeButtonAction: DialogCancelButton_Click
			),
			GetDialogConfig(
				HoldingPenDialogScreen.DeleteWorking,
				getMessage: () => workingMessageText
			),
			GetDialogConfig(
				HoldingPenDialogScreen.DeleteSuccess,
				getMessage: () => successMessageText,
				getPositiveButtonText: () => successButtonText,
				positiveButtonAction: DialogDoneButton_Click
			),
			GetDialogConfig(
				HoldingPenDialogScreen.DeleteFail, 
				getMessage: () => GetDeleteFailedMessage(eventIds.Count()),
				getPositiveButtonText: () => "Try again",
				positiveButtonAction: DialogDeleteButton_Click,
				getNegativeButtonText: () => cancelButtonText,
				negativeButtonAction: DialogCancelButton_Click
			),
			// Approve
			GetDialogConfig(
				HoldingPenDialogScreen.ApproveConfirm, 
				getMessage: () => GetApproveConfirmMessage(eventIds.Count()),
				getWarningMessage: () => GetWarningSubMessage(warningCount, eventIds.Count()),
				getPositiveButtonText: () => "Approve",
				positiveButtonAction: DialogApproveButton_Click,
				getNegativeButtonText: () => cancelButtonText,
				negativeButtonAction: DialogCancelButton_Click
			),
			GetDialogConfig(
				HoldingPenDialogScreen.ApproveWorking,
				getMessage: () => workingMessageText
			),
			GetDialogConfig(
				HoldingPenDialogScreen.ApproveSuccess,
				getMessage: () => successMessageText,
				getPositiveButtonText: () => successButtonText,
				positiveButtonAction: DialogDoneButton_Click
			),
			GetDialogConfig(
				HoldingPenDialogScreen.ApproveFail, 
				getMessage: () => GetApprovedFailedMessage(eventIds.Count()),
				getPositiveButtonText: () => "Try again",
				positiveButtonAction: DialogApproveButton_Click,
				getNegativeButtonText: () => cancelButtonText,
				negativeButtonAction: DialogCancelButton_Click
			),
			GetDialogConfig(
				HoldingPenDialogScreen.EditWorking,
				getMessage: () => workingMessageText
			),
			GetDialogConfig(
				HoldingPenDialogScreen.EditSuccess,
				getMessage: () => successMessageText,
				getPositiveButtonText: () => successButtonText,
				positiveButtonAction: DialogEditDoneButton_Click
			),
			GetDialogConfig(
				HoldingPenDialogScreen.EditFail,
				getMessage: () => GetEditFailedMessage(eventIds.Count()),
				getPositiveButtonText: () => "Try again",
				positiveButtonAction: DialogHoldingPenEditButton_Click,
				getNegativeButtonText: () => discardButtontext,
				negativeButtonAction: DialogDiscardButton_Click
			),
			GetDialogConfig(
				HoldingPenDialogScreen.ApproveFailInvalidState,
				getMessage: () => GetInvalidStateMessage(HoldingPenDialogScreen.ApproveFailInvalidState),
				getPositiveButtonText: () => "Go back",
				positiveButtonAction: DialogGoBackButton_Click
			),
			GetDialogConfig(
				HoldingPenDialogScreen.DeleteFailInvalidState,
				getMessage: () => GetInvalidStateMessage(HoldingPenDialogScreen.DeleteFailInvalidState),
				getPositiveButtonText: () => "Go back",
				positiveButtonAction: DialogGoBackButton_Click
			),
			GetDialogConfig(
				HoldingPenDialogScreen.EditFailInvalidState,
				getMessage: () => GetInvalidStateMessage(HoldingPenDialogScreen.EditFailInvalidState),
				getPositiveButtonText: () => "Go back",
				positiveButtonAction: DialogEditGoBackButton_Click
			)
		);

		// The caller picks the entry point, for example DeleteConfirm for a delete or EditWorking
		// when an edit upload is already under way.
		_dialog.ChangeScreen(firstScreen);
	}

	/// <summary>
	/// Approve and delete use the count stored by their fail handler, and edit always uses 1. For
	/// example, 5 events with 2 not approvable gives "2 of these events, and they could not be
	/// approved".
	/// </summary>
	private string GetInvalidStateMessage(HoldingPenDialogScreen screen)
	{
		int count;
		if (screen == HoldingPenDialogScreen.ApproveFailInvalidState)
		{
			count = _notApprovableStateCount;
		}
		else if (screen == HoldingPenDialogScreen.DeleteFailInvalidState)
		{
			count = _notDeletableStateCount;
		}
		else
		{
			count = 1;
		}

		// The subject depends on the total batch size, but the pronoun depends on the failed
		// count. With 3 events and 1 invalid, the text reads "1 of these events, and it…". With a
		// single event, it reads "this event".
		var eventsText = _eventIds.Count() > 1 ? $"{count} of these events" : "this event";
		var pronoun = count > 1 ? "they" : "it";
		var changeText = screen == HoldingPenDialogScreen.ApproveFailInvalidState ? "approved" : screen == HoldingPenDialogScreen.DeleteFailInvalidState ? "deleted" : "edited";
		return $"Something has changed the status of {eventsText}, and {pronoun} could not be {changeText}. Go back to refresh your events.";
	}

	/// <summary>
	/// The upload call is started on a background thread, so each result handler switches to the UI
	/// thread before changing screens.
	/// </summary>
	private void UploadService_DeleteSuccess()
	{
		ThreadHelper.RunOnUiThread(() =>
		{
			_dialog.ChangeScreen(HoldingPenDialogScreen.DeleteSuccess);
		});
	}

	/// <summary>
	/// The count is stored before marshalling so GetInvalidStateMessage can read it when the screen
	/// renders. A positive count leads to the Go back screen, and zero leads to the retryable
	/// DeleteFail screen.
	/// </summary>
	private void UploadService_DeleteFail(IEnumerable<Guid> failedIds, int notDeletableStateCount)
	{
		_notDeletableStateCount = notDeletableStateCount;
		ThreadHelper.RunOnUiThread(() =>
		{
			if (_notDeletableStateCount > 0)
			{
				_dialog.ChangeScreen(HoldingPenDialogScreen.DeleteFailInvalidState);
			}
			else
			{
				_dialog.ChangeScreen(HoldingPenDialogScreen.DeleteFail);	
			}
		});
	}

	private void UploadService_ApproveSuccess()
	{
		ThreadHelper.RunOnUiThread(() =>
		{
			_dialog.ChangeScreen(HoldingPenDialogScreen.ApproveSuccess);
		});
	}

	/// <summary>
	/// Same split as the delete failure. A positive not-approvable count shows
	/// ApproveFailInvalidState, and otherwise ApproveFail offers Try again.
	/// </summary>
	private void UploadService_ApproveFail(IEnumerable<Guid> failedIds, int notApprovableStateCount)
	{
		_notApprovableStateCount = notApprovableStateCount;
		ThreadHelper.RunOnUiThread(() =>
		{
			if (_notApprovableStateCount > 0)
			{
				_dialog.ChangeScreen(HoldingPenDialogScreen.ApproveFailInvalidState);
			}
			else
			{
				_dialog.ChangeScreen(HoldingPenDialogScreen.ApproveFail);	
			}
		});
	}

    private void UploadService_HoldingPenEditUploadSuccess()
    {
		ThreadHelper.RunOnUiThread(() =>
		{
			_dialog.ChangeScreen(HoldingPenDialogScreen.EditSuccess);
		});
    }

	/// <summary>
	/// Edit failures carry no count, so this always shows EditFail with Try again and Discard.
	/// </summary>
	private void UploadService_HoldingPenEditUploadFail(IEnumerable<HoldingPenEventModel> failedEvents)
	{
		ThreadHelper.RunOnUiThread(() =>
		{
			_dialog.ChangeScreen(HoldingPenDialogScreen.EditFail);
		});
    }

	/// <summary>
	/// Leads to the edit Go back screen, which reports FailEdit on dismissal.
	/// </summary>
	private void UploadService_HoldingPenInvalidStatusEditUploadFail(IEnumerable<HoldingPenEventModel> failedEvents)
	{
		ThreadHelper.RunOnUiThread(() =>
		{
			_dialog.ChangeScreen(HoldingPenDialogScreen.EditFailInvalidState);
		});
    }

	/// <summary>
	/// Pluralises on the batch size: 1 gives "deletion" and 3 gives "deletions".
	/// </summary>
	private string GetDeleteFailedMessage(int totalCount)
	{
		var totalCountText = totalCount > 1 ? "deletions" : "deletion";
		return $"Unable to send the {totalCountText}. Please try again.";
	}

	private string GetApprovedFailedMessage(int totalCount)
	{
		var totalCountText = totalCount > 1 ? "approvals" : "approval";
		return $"Unable to send the {totalCountText}. Please try again.";
	}

	private string GetEditFailedMessage(int totalCount)
	{
		// Fixed text regardless of batch size.
		return "Edit cannot be sent, try again when online or discard the changes.";
	}

	/// <summary>
	/// A count of 4 gives "these 4 events", while 1 or 0 gives "this event".
	/// </summary>
	private string GetDeleteConfirmMessage(int totalCount)
	{
		var totalCountText = totalCount > 1 ? $"these {totalCount} events" : "this event";
		return $"Are you sure you want to delete {totalCountText}?";
	}

	private string GetApproveConfirmMessage(int totalCount)
	{
		var totalCountText = totalCount > 1 ? $"these {totalCount} events" : "this event";
		return $"Are you sure you want to approve {totalCountText}?";
	}

	/// <summary>
	/// Cases are checked in order: 0 gives an empty string, 1 of 1 gives "It has warnings.", and 1
	/// of many gives "1 of them…". For 3 of 5 the result is "3 of them have warnings.", and a
	/// warningCount equal to or above the total gives "All of them…".
	/// </summary>
	private string GetWarningSubMessage(int warningCount, int totalCount)
	{
		if (warningCount == 0)
			return "";

		if (warningCount == 1)
		{
			if (totalCount == 1)
			{
				return "It has warnings.";
			}

			return "1 of them has warnings.";
		}

		if (warningCount < totalCount)
			return warningCount + " of them have warnings.";

		return "All of them have warnings.";
	}

	/// <summary>
	/// Serves both Delete on the confirm screen and Try again on DeleteFail. The working screen is
	/// shown first, then the caller is notified, then the delete starts. The result arrives later
	/// through DeleteSuccess or DeleteFail, and the dialog stays subscribed throughout.
	/// </summary>
	private void DialogDeleteButton_Click()
    {
		_dialog.ChangeScreen(HoldingPenDialogScreen.DeleteWorking);
		DeleteClicked?.Invoke(_eventIds.Count());
		ThreadHelper.RunOnBackgroundThread(async () =>
		{
			await _uploadService.DeleteEventsAsync(_eventIds, _session.CurrentHerd.AnimalGroupBPNumber);
		});
    }

	/// <summary>
	/// Serves both Approve and Try again on ApproveFail, with the same order as delete. Its result
	/// comes back through ApproveSuccess or ApproveFail.
	/// </summary>
	private void DialogApproveButton_Click()
    {
        _dialog.ChangeScreen(HoldingPenDialogScreen.ApproveWorking);
		ApproveClicked?.Invoke(_eventIds.Count());
        ThreadHelper.RunOnBackgroundThread(async () =>
        {
			await _uploadService.UploadApprovalsAsync(_eventIds, _session.CurrentHerd.AnimalGroupBPNumber);
        });
    }

	/// <summary>
	/// Try again on EditFail starts no upload here. It closes the dialog and hands the retry to
	/// EditClicked with the batch size.
	/// </summary>
	private void DialogHoldingPenEditButton_Click()
    {
		DismissDialog();
        EditClicked?.Invoke(_eventIds.Count());
	}

	/// <summary>
	/// Used by both the approve and delete invalid-state screens, and reports PartialSuccess.
	/// </summary>
	private void DialogGoBackButton_Click()
    {
	    DismissDialog();
	    DialogDismissed?.Invoke(DialogDismissedState.PartialSuccess);
    }

	/// <summary>
	/// Reports FailEdit from the edit invalid-state screen.
	/// </summary>
	private void DialogEditGoBackButton_Click()
    {
	    DismissDialog();
	    DialogDismissed?.Invoke(DialogDismissedState.FailEdit);
    }

	/// <summary>
	/// The OK button on EditSuccess reports SuccessEdit.
	/// </summary>
	private void DialogEditDoneButton_Click()
    {
	    DismissDialog();
	    DialogDismissed?.Invoke(DialogDismissedState.SuccessEdit);
    }

	/// <summary>
	/// The OK button on the delete and approve success screens reports Success.
	/// </summary>
	private void DialogDoneButton_Click()
	{
		DismissDialog();
		DialogDismissed?.Invoke(DialogDismissedState.Success);
    }
	
	/// <summary>
	/// Cancel on the confirm and retryable fail screens reports Cancel.
	/// </summary>
	private void DialogCancelButton_Click()
    {
		DismissDialog();
		DialogDismissed?.Invoke(DialogDismissedState.Cancel);
	}

	/// <summary>
	/// Discard on EditFail reports CancelEdit.
	/// </summary>
	private void DialogDiscardButton_Click()
    {
		DismissDialog();
		DialogDismissed?.Invoke(DialogDismissedState.CancelEdit);
	}

	/// <summary>
	/// Removes the seven handlers that Create added, so later service events no longer change this
	/// dialog's screens, then closes the dialog.
	/// </summary>
	private void DismissDialog()
	{
		_uploadService.DeleteSuccess -= UploadService_DeleteSuccess;
		_uploadService.DeleteFail -= UploadService_DeleteFail;
		_uploadService.ApproveSuccess -= UploadService_ApproveSuccess;
		_uploadService.ApproveFail -= UploadService_ApproveFail;
		_uploadService.HoldingPenEditUploadSuccess -= UploadService_HoldingPenEditUploadSuccess;
		_uploadService.HoldingPenEditUploadFail -= UploadService_HoldingPenEditUploadFail;
		_uploadService.HoldingPenEditInvalidStateUploadFail -= UploadService_HoldingPenInvalidStatusEditUploadFail;
		_dialog.Dismiss();
	}

	/// <summary>
	/// Builds one screen's config, choosing its style and button types by screen. Any screen not
	/// listed returns null.
	/// </summary>
	public static CustomDialogConfig GetDialogConfig(
		HoldingPenDialogScreen screen,
		Func<string> getMessage,
		Func<string> getWarningMessage = null,
		Func<string> getPositiveButtonText = null,
		Action positiveButtonAction = null,
		Func<string> getNegativeButtonText = null,
		Action negativeButtonAction = null
	)
	{
		// These defaults are overwritten by every listed case, since the default case returns
		// null.
		var getStyle = () => DialogStyle.Success;
		Func<ButtonType> positiveButtonType = () => ButtonType.Positive;
		Func<ButtonType> negativeButtonType = () => ButtonType.Cancel;

		switch (screen)
		{
			case HoldingPenDialogScreen.DeleteConfirm:
				getStyle = () => DialogStyle.Error;
				positiveButtonType = () => ButtonType.Destructive;
				negativeButtonType = () => ButtonType.Cancel;
				break;

			case HoldingPenDialogScreen.ApproveConfirm:
				getStyle = () => DialogStyle.Success;
				positiveButtonType = () => ButtonType.Positive;
				negativeButtonType = () => ButtonType.Cancel;
				break;

            case HoldingPenDialogScreen.DeleteWorking:
				getStyle = () => DialogStyle.Wait;
				// Working screens get null button types. Their configs also get no text or
				// actions, so they never show buttons.
				positiveButtonType = null;
				negativeButtonType = null;
                break;

			case HoldingPenDialogScreen.ApproveWorking:
				getStyle = () => DialogStyle.Wait;
				positiveButtonType = null;
				negativeButtonType = null;
				break;

			case HoldingPenDialogScreen.EditWorking:
				getStyle = () => DialogStyle.Wait;
				positiveButtonType = null;
				negativeButtonType = null;
				break;

			case HoldingPenDialogScreen.DeleteSuccess:
				getStyle = () => DialogStyle.Success;
				positiveButtonType = () => ButtonType.Neutral;
				negativeButtonType = null;
				break;
			
			case HoldingPenDialogScreen.ApproveSuccess:
				getStyle = () => DialogStyle.Success;
				positiveButtonType = () => ButtonType.Neutral;
				negativeButtonType = null;
				break;

			case HoldingPenDialogScreen.EditSuccess:
				getStyle = () => DialogStyle.Success;
				positiveButtonType = () => ButtonType.Neutral;
				negativeButtonType = null;
				break;

			case HoldingPenDialogScreen.DeleteFail:
				getStyle = () => DialogStyle.Error;
				// Retry buttons on the fail screens use the Destructive type, the same as Delete
				// on the confirm screen.
				positiveButtonType = () => ButtonType.Destructive;
				negativeButtonType = () => ButtonType.Cancel;
				break;

			case HoldingPenDialogScreen.ApproveFail:
				getStyle = () => DialogStyle.Error;
				positiveButtonType = () => ButtonType.Destructive;
				negativeButtonType = () => ButtonType.Cancel;
				break;

			case HoldingPenDialogScreen.EditFail:
				getStyle = () => DialogStyle.Error;
				positiveButtonType = () => ButtonType.Destructive;
				negativeButtonType = () => ButtonType.Cancel;
				break;

			case HoldingPenDialogScreen.ApproveFailInvalidState:
				getStyle = () => DialogStyle.Warning;
				positiveButtonType = () => ButtonType.Neutral;
				negativeButtonType = null;
				break;

			case HoldingPenDialogScreen.DeleteFailInvalidState:
				getStyle = () => DialogStyle.Warning;
				positiveButtonType = () => ButtonType.Neutral;
				negativeButtonType = null;
				break;

			case HoldingPenDialogScreen.EditFailInvalidState:
				getStyle = () => DialogStyle.Warning;
				positiveButtonType = () => ButtonType.Neutral;
				negativeButtonType = null;
				break;

			default:
				return null;
		}

		// A missing warning becomes a lambda returning null, so GetSubMessage itself is never
		// null. The buttons default to lambdas that return null.
		var config = new CustomDialogConfig {
			Id = screen,
			GetMessage = getMessage,
			GetSubMessage = getWarningMessage ?? (() => null),
			GetStyle = getStyle,
			GetPositiveButton = () => null,
			GetNegativeButton = () => null,
		};

		// A button appears only if both its text and its action are given. For example,
		// DeleteWorking passes neither, so its positive button stays null.
		if (getPositiveButtonText != null && positiveButtonAction != null) {
			// A new ButtonConfig is built on each call, using the button type chosen in the
			// switch.
			config.GetPositiveButton = () => new ButtonConfig {
				GetText = getPositiveButtonText,
				GetButtonType = positiveButtonType,
				OnClick = positiveButtonAction
			};
		}

		// Only the confirm and retryable fail screens pass both negative arguments.
		if (getNegativeButtonText != null && negativeButtonAction != null) {
			config.GetNegativeButton = () => new ButtonConfig {
				GetText = getNegativeButtonText,
				GetButtonType = negativeButtonType,
				OnClick = negativeButtonAction
			};
		}

		return config;
	}
}
