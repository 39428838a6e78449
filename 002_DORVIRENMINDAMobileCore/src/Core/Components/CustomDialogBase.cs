/*
 * Keeps one config per screen id and the id of the screen on show. ChangeScreen picks a screen and
 * either shows the dialog or asks the platform to redraw it, and the platform's button handlers
 * send clicks to the current config. Setup must run before ChangeScreen, with a config for every
 * id that is later shown.
 */
using System;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.Components
{
    /// <summary>
    /// A dialog that moves through a set of screens (one config per screen) without closing;
    /// each platform draws it
    /// </summary>
    public abstract class CustomDialogBase
    {
        /// <summary>
        /// Keyed by each config's Id; the button handlers look the current screen up here, so an id
        /// with no config makes a click throw.
        /// </summary>
        protected Dictionary<Enum, CustomDialogConfig> Configs { get; } = new Dictionary<Enum, CustomDialogConfig>();

        protected Enum CurrentConfig { get; private set; }

        public abstract bool IsShowing { get; }

        public abstract void Show();

        public abstract void Dismiss();

        public abstract void UpdateDialog();

        public void Setup(params CustomDialogConfig[] configs)
        {
            // Replaces all configs: null entries are skipped, and a later config with the same Id
            // overwrites an earlier one.
            Configs.Clear();

            foreach (var config in configs)
            {
                if (config != null)
                {
                    Configs[config.Id] = config;
                }
            }
        }

        public void ChangeScreen(Enum screen)
        {
            // Set before Show or UpdateDialog, so the platform draws the new screen's config.
            CurrentConfig = screen;

            if (IsShowing)
            {
                UpdateDialog();
            }
            else
            {
                Show();
            }
        }

        protected void PositiveButton_Click(object sender, EventArgs e)
        {
            Configs[CurrentConfig].GetPositiveButton()?.OnClick?.Invoke();
        }

        protected void NegativeButton_Click(object sender, EventArgs e)
        {
            Configs[CurrentConfig].GetNegativeButton()?.OnClick?.Invoke();
        }
    }

    public class CustomDialogConfig
    {
        public Enum Id { get; set; }
        public Func<string> GetMessage { get; set; }
        public Func<string> GetSubMessage { get; set; }
        public Func<DialogStyle> GetStyle { get; set; }
        public Func<ButtonConfig> GetPositiveButton { get; set; }
        public Func<ButtonConfig> GetNegativeButton { get; set; }
    }

    public class ButtonConfig
    {
        public Func<string> GetText { get; set; }
        public Func<ButtonType> GetButtonType { get; set; }
        public Action OnClick { get; set; }
    }

    public enum DialogStyle
    {
        Information,
        Success,
        Warning,
        Error,
        Wait,
        Processing
    }

    public enum ButtonType
    {
        Positive,
        Negative,
        Neutral,
        Cancel,
        Destructive,
        Primary,
        Tertiary
    }
}
