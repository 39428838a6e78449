using System.ComponentModel;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>The mating scheme of a contract, as named by <see cref="Contract.ContractType"/>.</summary>
    public enum ContractMatingType
    {
        Standard,
        Shed,
        [Description("Embryo transfer")]
        EmbryoTransfer
    }
}
