/*
 * Group animal checks as bit flags from 1 to 64, so ContractCow | IsDry is 2 + 64 = 66.
 */
using System;
using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    [Flags]
    public enum GroupAnimalValidationResult
    {
        None = 0,
        /// <summary>
        /// IsMale and DuplicateEvent carry no Description label; the rest do.
        /// </summary>
        IsMale = 1,
        [Description("DORVIREN contract cow")]
        ContractCow = 2,
        [Description("DORVIREN ET recipient cow")]
        ETRecipient = 4,
        [Description("DORVIREN SR contract cow")]
        SRContractCow = 8,
        DuplicateEvent = 16,
        [Description("Not calved")]
        NotInMilk = 32,
        [Description("Already dry")]
        IsDry = 64
    }
}
