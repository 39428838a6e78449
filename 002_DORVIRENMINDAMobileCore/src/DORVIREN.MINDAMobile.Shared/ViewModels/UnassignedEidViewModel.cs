/*
 * Wraps an unassigned EID record for display, reading the EID and birth ID from it on every
 * access. The NAIT-only subclass adds a selection flag that defaults to false.
 */
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class UnassignedEidViewModel
    {
        public UnassignedEidWithReplacement Model { get; }
        
        public string EidText => Model.Eid;
        
        public string BirthIdText => Model.BirthId;

        /// <summary>
        /// For EID "A1" with birth ID "B2" the label reads "A1 (B2)". With no birth ID it is just
        /// "A1".
        /// </summary>
        public string LabelText => string.IsNullOrEmpty(BirthIdText) ? EidText : $"{EidText} ({BirthIdText})";

        public UnassignedEidViewModel(UnassignedEidWithReplacement model)
        {
            Model = model;
        }
    }

    public class NaitOnlyUnassignedEidViewModel : UnassignedEidViewModel
    {
        public bool Selected { get; set; }

        /// <summary>
        /// A call with only the model binds here rather than to the optional-parameter constructor,
        /// and either way Selected stays false.
        /// </summary>
        public NaitOnlyUnassignedEidViewModel(NaitOnlyUnassignedEidWithReplacement model) : base(model)
        {
        }

        public NaitOnlyUnassignedEidViewModel(NaitOnlyUnassignedEidWithReplacement model, bool selected = false) : base(model)
        {
            Selected = selected;
        }
    }
}
