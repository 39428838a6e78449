/*
 * Shows a non-cancellable dialog with an optional image, title, message, sub-message and up to two
 * buttons, all taken from a GenericModalWithImageModel. Create builds the dialog on the UI thread
 * and, once it is shown, wires the buttons and fills the views through UpdateDialog. Each button
 * runs its optional caller handler and then dismisses the dialog. Dismissal triggers the optional
 * completion action through the dismiss listener.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Android.Components;
using DORVIREN.MINDASuite.Core.Android;

namespace DORVIREN.MINDAMobile.Android.Components
{
    public class GenericModalViewWithImageDialog
    {
        private AlertDialog _dialog;
        private MindaMobileApplication MindaApplication => (MindaMobileApplication)Application.Context;

        private TextView _title => _dialog.FindViewById<TextView>(Resource.Id.dialog_title);
        private ImageView _icon => _dialog.FindViewById<ImageView>(Resource.Id.dialog_icon);
        private TextView _message => _dialog.FindViewById<TextView>(Resource.Id.dialog_text);
        private TextView _subMessage => _dialog.FindViewById<TextView>(Resource.Id.dialog_warningText);
        private View _buttonContainer => _dialog.FindViewById(Resource.Id.llButtonContainer);
        private Button _positiveButton => _dialog.FindViewById<Button>(Resource.Id.dialog_ok_button);
        private Button _negativeButton => _dialog.FindViewById<Button>(Resource.Id.dialog_cancel_button);

        public bool IsShowing => _dialog?.IsShowing ?? false;

        // Create and display dialog
        public void Create(int imageResource, GenericModalWithImageModel model, EventHandler positiveButtonHandler = null, EventHandler negativeButtonHandler = null, Action completionAction = null)
        {
            ThreadHelper.RunOnUiThread(() =>
            {
                _dialog = BuildWithView(Resource.Layout.dialog_content_generic_image, completionAction, () =>
                {
                    // The caller's handler runs before Dismiss, so it still sees the dialog as
                    // showing. A null handler still dismisses.
                    _positiveButton.Click += (s, e) => { positiveButtonHandler?.Invoke(s, e); this.Dismiss(s, e); };
                    _negativeButton.Click += (s, e) => { negativeButtonHandler?.Invoke(s, e); this.Dismiss(s, e); };
                    UpdateDialog(imageResource, model);
                });
                _dialog.SetCancelable(false);
                _dialog.SetCanceledOnTouchOutside(false);
                _dialog.Show();
            });
        }

        // Dismiss the dialog
        public void Dismiss(object sender, EventArgs e)
        {
            // The sender and event arguments are not read here. The signature matches EventHandler
            // so the button lambdas can pass their own arguments straight through.
            ThreadHelper.RunOnUiThread(() =>
            {
                _dialog.Dismiss();
            });
        }

        public void UpdateDialog(int imageResource, GenericModalWithImageModel model)
        {
            ThreadHelper.RunOnUiThread(() =>
            {
                // Does nothing unless the dialog is currently shown, so the first effective call
                // is the one made from the show listener.
                if (!IsShowing)
                    return;

                // Only a positive resource id shows the icon. A value of 0 or below hides it.
                if(imageResource > 0)
                {
                    _icon.Visibility = ViewStates.Visible;
                    _icon.SetImageResource(imageResource);
                }
                else
                {
                    _icon.Visibility = ViewStates.Gone;
                }

                ShowViewAndText(_title, model.Title);
                ShowViewAndText(_message, model.Message);
                ShowViewAndText(_subMessage, model.SubMessage);
                // Buttons are TextView subclasses, so the same helper hides a button whose label
                // is null or empty.
                ShowViewAndText(_positiveButton, model.PositiveButtonLabel);
                ShowViewAndText(_negativeButton, model.NegativeButtonLabel);

                // The button row is removed only when both labels are null or empty. If either
                // label is present, the row stays and only the empty button is hidden.
                if (string.IsNullOrEmpty(model.PositiveButtonLabel) && string.IsNullOrEmpty(model.NegativeButtonLabel))
                    _buttonContainer.Visibility = ViewStates.Gone;
                else
                    _buttonContainer.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Shows the view with the text when the text is non-empty. Otherwise the view is set to
        /// Gone, so it takes no space in the layout.
        /// </summary>
        private void ShowViewAndText(TextView view, string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                view.Visibility = ViewStates.Visible;
                view.Text = text;
            }
            else
            {
                view.Visibility = ViewStates.Gone;
            }
        }

        private AlertDialog BuildWithView(int contentResourceId, Action completionAction = null, Action showAction = null)
        {
            var builder = new AlertDialog.Builder(MindaApplication.CurrentActivity);

            builder.SetView(LayoutInflater.From(MindaApplication.CurrentActivity).Inflate(contentResourceId, null));

            var dialog = builder.Create();
            dialog.SetOnShowListener(new OnShowListener(() =>
            {
                showAction?.Invoke();
            }));
            // The completion action fires on any dismissal, including the button-driven Dismiss
            // calls wired in Create.
            dialog.SetOnDismissListener(new OnDismissListener(() =>
            {
                completionAction?.Invoke();
            }));

            return dialog;
        }
    }
}
