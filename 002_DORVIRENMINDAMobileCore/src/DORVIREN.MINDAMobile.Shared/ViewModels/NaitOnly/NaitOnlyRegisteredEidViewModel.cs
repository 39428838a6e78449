/*
 * Row model for one NAIT-only registered EID in a selectable list. The EID and visual ID are fixed
 * when the row is built, and only Selected changes later. The string-only constructor leaves the
 * visual ID null, so the label shows just the EID.
 */
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class NaitOnlyRegisteredEidViewModel
    {
        public string EidText { get; }

        public string VisualIdText { get; }

        public bool Selected { get; set; }

        /// <summary>
        /// For EID "A1" with visual ID "7" the label reads "A1 (7)". With a null or empty visual ID
        /// it is just "A1".
        /// </summary>
        public string LabelText => string.IsNullOrEmpty(VisualIdText) ? EidText : $"{EidText} ({VisualIdText})";
        
        public NaitOnlyRegisteredEidViewModel(NaitOnlyAnimalWithSelection model)
        {
            EidText = model.EId;
            VisualIdText = model.VisualId;
        }
        
        public NaitOnlyRegisteredEidViewModel(string eid, bool selected)
        {
            EidText = eid;
            Selected = selected;
        }

        public NaitOnlyRegisteredEidViewModel(NaitOnlyAnimalWithSelection model, bool selected)
        {
            EidText = model.EId;
            VisualIdText = model.VisualId;
            Selected = selected;
        }
    }
}
