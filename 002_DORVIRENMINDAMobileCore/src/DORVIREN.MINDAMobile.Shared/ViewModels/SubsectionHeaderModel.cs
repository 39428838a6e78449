/*
 * Header row type that adds no members beyond those of DataRowModel.
 */
using System.Runtime.InteropServices.ObjectiveC;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class SubsectionHeaderModel: DataRowModel
	{
	}
}
