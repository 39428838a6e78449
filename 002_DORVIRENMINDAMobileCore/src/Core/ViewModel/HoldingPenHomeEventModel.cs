/*
 * Wraps a HoldingPenEventTypeSummary for the holding pen home list. It adds only an IsChecked
 * flag, which the home view model uses to track which rows are selected.
 */
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HoldingPenHomeEventModel : HoldingPenEventTypeSummary
    {
        #region Public Constructors

        public HoldingPenHomeEventModel()
        {
        }

        public HoldingPenHomeEventModel(HoldingPenEventTypeSummary original) : base(original)
        {
        }

        #endregion Public Constructors

        #region Public Properties

        public bool IsChecked { get; set; }

        #endregion Public Properties
    }
}
