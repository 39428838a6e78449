/*
 * Labelled row that may point at an animal; when AnimalKey has a value, the shown value gets a
 * trailing magnifier glyph, while the setter stores the bare text.
 */
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class LabelledAnimalDataRowModel : LabelledDataRowModel
    {
        public int? AnimalKey { get; set; }
        public override string Value { get => base.Value + (AnimalKey.HasValue ? " 🔍" : ""); set { base.Value = value; } }

        public LabelledAnimalDataRowModel() : base()
        {
        }

    }
}
