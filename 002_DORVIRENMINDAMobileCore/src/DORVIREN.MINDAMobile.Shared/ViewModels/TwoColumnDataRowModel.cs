/*
 * Labelled row extended with a second value and its own Derived2 flag.
 */
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class TwoColumnDataRowModel : LabelledDataRowModel
	{
		public string Value2 { get; set; }
		public bool Derived2 { get; set; }
	}
}
