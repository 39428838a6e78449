/*
 * Holds the text for a modal dialog with an image and supplies three fixed sets of it: a prompt
 * for when system notifications are off, a first-run request to enable notifications, and a prompt
 * for when storage access is off. Only text is held here; showing the dialog and acting on its
 * buttons is left to the caller.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class GenericModalWithImageModel
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string SubMessage { get; set; }
        public string PositiveButtonLabel { get; set; }
        public string NegativeButtonLabel { get; set; }
    }

    public class GenericModalWithImageViewModel
    {
        public GenericModalWithImageModel SystemNotificationSettingsOffViewModel
        {
            get
            {
                // Each access builds a new instance, so a caller can change its copy without
                // affecting later reads.
                return new GenericModalWithImageModel
                {
                    Title = "Notifications deactivated!",
                    Message = "Please go to the system settings and turn on notifications for the MINDA app.",
                    PositiveButtonLabel = "Go to settings",
                    NegativeButtonLabel = "Dismiss",
                    SubMessage = ""
                };
            }
        }
        public GenericModalWithImageModel NotificationOnboardViewModel
        {
            get
            {
                // Only this prompt gives a sub-message with its own text, telling the user that
                // dismissing still leaves the settings available.
                return new GenericModalWithImageModel
                {
                    Title = "Enable notifications",
                    Message = "We would like to send you notifications for animal events and upcoming outages. You can configure these in settings.",
                    SubMessage = "If you dismiss, you can configure later in settings",
                    PositiveButtonLabel = "Configure notifications",
                    NegativeButtonLabel = "Dismiss"
                };
            }
        }

        public GenericModalWithImageModel SystemStorageSettingsOffViewModel
        {
            get
            {
                return new GenericModalWithImageModel
                {
                    Title = "Storage settings off!",
                    Message = "Please go to the system settings and allow storage access for the MINDA app.",
                    PositiveButtonLabel = "Go to settings",
                    NegativeButtonLabel = "Dismiss",
                    SubMessage = ""
                };
            }
        }
    }
}
