namespace DORVIREN.MINDASuite.Core
{
    /// <summary>
    /// The view model for a dialog.
    /// </summary>
    public class DialogContent
    {
        #region Properties

        #region Title

        /// <summary>
        /// Gets or sets the title of the dialog.
        /// </summary>
        public string Title { get; set; }

        #endregion

        #region Message

        /// <summary>
        /// Gets or sets the main text portion of the message contained within the dialog.
        /// </summary>
        public string Message { get; set; }

        #endregion

        #region PositiveButtonText

        /// <summary>
        /// Gets or sets the text for the positive button/interaction.
        /// </summary>
        public string PositiveButtonText { get; set; }

        #endregion

        #region NegativeButtonText

        /// <summary>
        /// Gets or sets the text for the negative button/interaction.
        /// </summary>
        public string NegativeButtonText { get; set; }

        #endregion

        #region Destructive

        /// <summary>
        /// Gets or sets whether the dialog should style the positive button/interaction as a destructive interaction.
        /// </summary>
        public bool Destructive { get; set; }

        #endregion

        #endregion
    }
}
