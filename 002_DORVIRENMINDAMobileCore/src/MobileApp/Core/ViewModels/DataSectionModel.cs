/*
 * Plain data holders for a displayed section: a header, a header padding flag, text rows carrying
 * display flags, and optional pill strings.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class DataRowModel
	{
		public virtual string Value { get; set; }
		public bool Derived { get; set; }
		public bool Deemphasised { get; set; }
		public string HighlightText { get; set; }
	}

	public class DataSectionModel
	{
		public DataSectionModel()
		{
			// Rows starts as an empty list rather than null, so rows can be added straight after
			// construction.
			Rows = new System.Collections.Generic.List<DataRowModel>();
		}

		public string Header { get; set; }
		public bool HeaderBottomPadded { get; set; } = true;
		public System.Collections.Generic.List<DataRowModel> Rows { get; set; }
		public System.Collections.Generic.List<string> Pills { get; set; }
	}
}
