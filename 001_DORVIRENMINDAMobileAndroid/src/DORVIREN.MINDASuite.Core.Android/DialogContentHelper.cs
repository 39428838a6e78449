using System;
using Android.App;
using Android.Content;
using Android.Views;

namespace DORVIREN.MINDASuite.Core.Android
{
    /// <summary>
    /// Builds an alert dialog from a view model's <see cref="DialogContent"/>: its title, message and the buttons
    /// the content names, each calling its callback.
    /// </summary>
    public static class DialogContentHelper
    {
        /// <param name="onDismiss">Called when the dialog goes away, whichever way it is closed.</param>
        /// <param name="onShow">Called when the dialog is shown.</param>
        public static AlertDialog Build(
            DialogContent content,
            Context context,
            EventHandler<DialogClickEventArgs> positiveButtonCallback = null,
            EventHandler<DialogClickEventArgs> negativeButtonCallback = null,
            Action onDismiss = null,
            Action onShow = null)
        {
            var builder = new AlertDialog.Builder(context)
                .SetTitle(content.Title)
                .SetMessage(content.Message);

            return Create(builder, content, positiveButtonCallback, negativeButtonCallback, onDismiss, onShow);
        }

        /// <summary>Builds the dialog around the layout <paramref name="layoutResourceId"/>, under the content's title.</summary>
        public static AlertDialog BuildWithView(
            DialogContent content,
            int layoutResourceId,
            Context context,
            EventHandler<DialogClickEventArgs> positiveButtonCallback = null,
            EventHandler<DialogClickEventArgs> negativeButtonCallback = null,
            Action onDismiss = null)
        {
            var builder = new AlertDialog.Builder(context)
                .SetTitle(content.Title)
                .SetView(LayoutInflater.From(context).Inflate(layoutResourceId, null));

            return Create(builder, content, positiveButtonCallback, negativeButtonCallback, onDismiss, null);
        }

        private static AlertDialog Create(
            AlertDialog.Builder builder,
            DialogContent content,
            EventHandler<DialogClickEventArgs> positiveButtonCallback,
            EventHandler<DialogClickEventArgs> negativeButtonCallback,
            Action onDismiss,
            Action onShow)
        {
            if (!string.IsNullOrEmpty(content.PositiveButtonText))
            {
                builder.SetPositiveButton(content.PositiveButtonText, positiveButtonCallback);
            }

            if (!string.IsNullOrEmpty(content.NegativeButtonText))
            {
                builder.SetNegativeButton(content.NegativeButtonText, negativeButtonCallback);
            }

            var dialog = builder.Create();
            dialog.SetOnDismissListener(new OnDismissListener(onDismiss));
            dialog.SetOnShowListener(new OnShowListener(onShow));

            return dialog;
        }
    }

    /// <summary>
    /// <see cref="DialogContentHelper.Build"/> called on the content itself; a class of its own, as a
    /// <c>using static DialogContentHelper</c> imports extension methods only as extensions.
    /// </summary>
    public static class DialogContentExtensions
    {
        public static AlertDialog Build(
            this DialogContent content,
            Context context,
            EventHandler<DialogClickEventArgs> positiveButtonCallback = null,
            EventHandler<DialogClickEventArgs> negativeButtonCallback = null,
            Action onDismiss = null,
            Action onShow = null)
        {
            return DialogContentHelper.Build(content, context, positiveButtonCallback, negativeButtonCallback, onDismiss, onShow);
        }
    }
}
