/*
 * Data row carrying left and right column labels, each with its own flag for whether that header
 * is highlighted.
 */
using System.Runtime.InteropServices.ObjectiveC;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class TwoColumnHeaderRowModel : DataRowModel
	{
		public string LeftColumnLabel { get; set; }
		public string RightColumnLabel { get; set; }
		public bool HighlightLeftHeader { get; set; }
		public bool HighlightRightHeader { get; set; }
	}
}
