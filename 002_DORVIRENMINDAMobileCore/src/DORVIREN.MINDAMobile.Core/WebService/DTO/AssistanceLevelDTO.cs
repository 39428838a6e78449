/*
 * Assistance levels, each carrying a Description attribute with readable display text.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum AssistanceLevelDTO
{
    [Description("No assistance")]
    None,
    [Description("Minor assistance")]
    Minor,
    [Description("Major assistance")]
    Major,
}
