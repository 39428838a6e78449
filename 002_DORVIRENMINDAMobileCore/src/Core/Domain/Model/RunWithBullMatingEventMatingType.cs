/*
 * Start or end of a run with a bull, labelled "Start run" and "End run", with values 0 and 1.
 */
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain.Model
{
    public enum RunWithBullMatingEventMatingType
    {
        [Description("Start run")]
        StartRunWithBull,

        [Description("End run")]
        FinishRunWithBull,
    }
}
