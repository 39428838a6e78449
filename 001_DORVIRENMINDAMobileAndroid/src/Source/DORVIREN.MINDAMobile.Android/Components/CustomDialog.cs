/*
 * Shows a non-cancellable alert dialog whose icon, message, sub-message and two buttons are driven
 * by the current entry of the inherited Configs collection. Show inflates the dialog_content
 * layout into a new AlertDialog on the UI thread. Once Android reports the dialog as shown, the
 * show listener wires the button clicks and calls UpdateDialog to fill the views. UpdateDialog can
 * be called again later to switch the content in place, for example from a processing spinner to a
 * success tick after CurrentConfig changes. The view properties look their views up on each
 * access, so they are only usable once _dialog exists and has been shown.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Components;
using DORVIREN.MINDAMobile.Android.Fragments;
using DORVIREN.MINDAMobile.Core.Components;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Android;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Components
{
    public class CustomDialog : CustomDialogBase
    {
        /// <summary>
        /// Replaced by a new instance on every Show and null until Show has run on the UI thread,
        /// which is why IsShowing falls back to false.
        /// </summary>
        private AlertDialog _dialog;

        private MindaMobileApplication MindaApplication => (MindaMobileApplication)Application.Context;

        /// <summary>
        /// Each of these properties calls FindViewById on every read rather than caching, so they
        /// always refer to the views of the dialog currently held in _dialog.
        /// </summary>
        private ImageView _icon => _dialog.FindViewById<ImageView>(Resource.Id.dialog_icon);
        private TextView _message => _dialog.FindViewById<TextView>(Resource.Id.dialog_text);
        private TextView _warningMessage => _dialog.FindViewById<TextView>(Resource.Id.dialog_warningText);
        private View _separator => _dialog.FindViewById(Resource.Id.separator);
        private View _buttonContainer => _dialog.FindViewById(Resource.Id.llButtonContainer);
        private Button _positiveButton => _dialog.FindViewById<Button>(Resource.Id.dialog_ok_button);
        private Button _negativeButton => _dialog.FindViewById<Button>(Resource.Id.dialog_cancel_button);

        public override bool IsShowing => _dialog?.IsShowing ?? false;

        public CustomDialog()
        {
        }

        // Create and display dialog
        public override void Show()
        {
            // Building and showing happen together on the UI thread, because Android views may
            // only be created and touched there.
            ThreadHelper.RunOnUiThread(() =>
            {
                _dialog = BuildWithView(Resource.Layout.dialog_content, DialogShowOperation);
                // Cancellation is disabled for both the back button and outside touches, so the
                // dialog only goes away through Dismiss.
                _dialog.SetCancelable(false);
                _dialog.SetCanceledOnTouchOutside(false);
                _dialog.Show();
            });

            // Runs from the show listener, by which point the layout's views exist in the dialog.
            // Each Show creates a new dialog with new buttons, so the click handlers are not
            // stacked onto old buttons.
            void DialogShowOperation()
            {
                _positiveButton.Click += PositiveButton_Click;
                _negativeButton.Click += NegativeButton_Click;
                UpdateDialog();
            }
        }

        // Dismiss the dialog
        public override void Dismiss()
        {
            // Expects Show to have run first, since _dialog is dereferenced directly.
            ThreadHelper.RunOnUiThread(() =>
            {
                _dialog.Dismiss();
            });
        }
        
        /// <summary>
        /// Maps a ButtonType to a background drawable and a text colour state list. Positive and
        /// any unlisted type share the default look, and Negative uses the same text colours as
        /// Positive with a different background.
        /// </summary>
        private void ApplyButtonStyle(Button button, ButtonType type)
        {
            int backgroundResourceId;
            int textColourResourceId;

            switch (type)
            {
                case ButtonType.Negative:
                    backgroundResourceId = Resource.Drawable.button_negative;
                    textColourResourceId = Resource.Drawable.button_text;
                    break;
                case ButtonType.Primary:
                    backgroundResourceId = Resource.Drawable.button_primary;
                    textColourResourceId = Resource.Drawable.button_text_primary;
                    break;
                case ButtonType.Tertiary:
                    backgroundResourceId = Resource.Drawable.button_tertiary;
                    textColourResourceId = Resource.Drawable.button_text_tertiary;
                    break;
                case ButtonType.Positive:
                default:
                    backgroundResourceId = Resource.Drawable.button_positive;
                    textColourResourceId = Resource.Drawable.button_text;
                    break;
            }

            button.SetBackgroundResource(backgroundResourceId);

            // The theme-aware GetColorStateList overload exists only from API 23, so older
            // versions use the overload without a theme.
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                button.SetTextColor(MindaApplication.Resources.GetColorStateList(textColourResourceId, Application.Context.Theme));
            }
            else
            {
                button.SetTextColor(MindaApplication.Resources.GetColorStateList(textColourResourceId));
            }
        }

        private void UpdateIconForStyle(DialogStyle style)
        {
            // Clearing first stops a spin left over from an earlier Processing style when the same
            // dialog is updated to another style.
            _icon.ClearAnimation();
            _icon.SetScaleType(ImageView.ScaleType.FitCenter);

            // A style not listed here leaves the previous image and colour filter in place.
            switch (style)
            {
                case DialogStyle.Information:
                    _icon.SetColorFilter(Application.Context.Resources.GetColor(Resource.Color.blue_secondary));
                    _icon.SetImageResource(Resource.Drawable.right);
                    break;
                case DialogStyle.Warning:
                    _icon.SetColorFilter(Application.Context.Resources.GetColor(Resource.Color.yellow_secondary));
                    _icon.SetImageResource(Resource.Drawable.warning);
                    break;
                case DialogStyle.Processing:
                    _icon.SetImageResource(Resource.Drawable.icn_refresh);
                    _icon.SetColorFilter(Application.Context.Resources.GetColor(Resource.Color.accent));
                    // Rotates from 0 to 350 degrees every 700 ms, repeating forever at constant
                    // speed. The pivot is 70 density-independent units converted to pixels, for
                    // example 140 px on a density-2 screen.
                    var _rotate = new RotateAnimation(0, 350, 70 * Application.Context.Resources.DisplayMetrics.Density, 70 * Application.Context.Resources.DisplayMetrics.Density)
                    {
                        Interpolator = new LinearInterpolator(),
                        RepeatCount = -1,
                        Duration = 700
                    };
                    _icon.StartAnimation(_rotate);
                    break;
                case DialogStyle.Success:
                    _icon.SetColorFilter(Application.Context.Resources.GetColor(Resource.Color.green_secondary));
                    _icon.SetImageResource(Resource.Drawable.tick_large);
                    break;
            }
        }

        public override void UpdateDialog()
        {
            // implemented because the view logic was so tied into Show {}
            // couldn't find a way to get message, config, etc without instantiating another dialog instance (or nesting like this)
            ThreadHelper.RunOnUiThread(() =>
            {
                // Calls made before the dialog is shown, or after it is dismissed, do nothing. The
                // first real update comes from the show listener in Show.
                if (!IsShowing)
                    return;

                // Configs is indexed by CurrentConfig, so changing CurrentConfig and calling
                // UpdateDialog swaps the whole dialog content.
                var currentConfigValue = Configs[CurrentConfig];

                _icon.Visibility = ViewStates.Visible;
                UpdateIconForStyle(currentConfigValue.GetStyle());
                
                // A null or empty message hides the view instead of showing a blank line, and the
                // sub-message below follows the same rule.
                var message = currentConfigValue.GetMessage();
                if(!string.IsNullOrEmpty(message))
                {
                    _message.Visibility = ViewStates.Visible;
                    _message.Text = message;
                }
                else
                {
                    _message.Visibility = ViewStates.Gone;
                }

                var submessage = currentConfigValue.GetSubMessage();
                if (!string.IsNullOrEmpty(submessage))
                {
                    _warningMessage.Visibility = ViewStates.Visible;
                    _warningMessage.Text = submessage;
                }
                else
                {
                    _warningMessage.Visibility = ViewStates.Gone;
                }

                var posButtonProps = currentConfigValue.GetPositiveButton();
                var negButtonProps = currentConfigValue.GetNegativeButton();

                // With neither button configured, the separator and the button row are removed.
                // Otherwise each button is shown or hidden on its own.
                if (posButtonProps == null && negButtonProps == null)
                {
                    _separator.Visibility = ViewStates.Gone;
                    _buttonContainer.Visibility = ViewStates.Gone;
                }
                else
                {
                    _separator.Visibility = ViewStates.Visible;
                    _buttonContainer.Visibility = ViewStates.Visible;

                    if (posButtonProps != null)
                    {
                        _positiveButton.Visibility = ViewStates.Visible;
                        _positiveButton.Text = posButtonProps.GetText();
                        ApplyButtonStyle(_positiveButton, posButtonProps.GetButtonType());
                    }
                    else
                    {
                        _positiveButton.Visibility = ViewStates.Gone;
                    }

                    if (negButtonProps != null)
                    {
                        _negativeButton.Visibility = ViewStates.Visible;
                        _negativeButton.Text = negButtonProps.GetText();
                        ApplyButtonStyle(_negativeButton, negButtonProps.GetButtonType());
                    }
                    else
                    {
                        _negativeButton.Visibility = ViewStates.Gone;
                    }
                }                
            });
        }

        /// <summary>
        /// The show action is deferred to the OnShowListener so it runs only after the dialog's
        /// content views exist. The dialog is attached to the application's current activity.
        /// </summary>
        private AlertDialog BuildWithView(int contentResourceId, Action showAction = null)
        {
            var builder = new AlertDialog.Builder(MindaApplication.CurrentActivity);

            // Inflated with a null parent because the AlertDialog supplies its own container
            // through SetView.
            builder.SetView(LayoutInflater.From(MindaApplication.CurrentActivity).Inflate(contentResourceId, null));

            var dialog = builder.Create();
            dialog.SetOnShowListener(new OnShowListener(() =>
            {
                showAction?.Invoke();
            }));

            return dialog;
        }
    }
}
