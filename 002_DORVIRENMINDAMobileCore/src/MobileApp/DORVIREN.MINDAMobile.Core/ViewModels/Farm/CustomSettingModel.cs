/*
 * Pairs a herd name with a checked flag. Both can be changed after construction.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class CustomSettingModel
{
    public bool Checked { get; set; } = false;
    public string HerdName { get; set; }
    public CustomSettingModel(string herdName, bool isChecked = false)
    {
        HerdName = herdName;
        Checked = isChecked;
    }
}
