namespace DORVIREN.MINDAMobile.Core.Domain
{
    // The values of the MINDA enums a new install starts with (MindaEnum rows of each MindaEnumType);
    // a herd sync replaces them with those MINDA sends.

    /// <summary>How a dead animal was disposed of.</summary>
    public enum AnimalDisposalMethod
    {
        HomeKill,
        DisposedAtFarm,
        MeatProcessorForHuman,
        MeatProcessorForPet,
        AnimalRendering
    }

    /// <summary>Whether a dead animal was slaughtered; numbered as <see cref="DiedType"/>, which disposal methods are filtered by.</summary>
    public enum AnimalBreedingStatus
    {
        NonSlaughtered,
        Slaughtered
    }

    /// <summary>Whether an animal that died was slaughtered (sent to NAIT as such).</summary>
    public enum DiedType
    {
        NotSlaughtered,
        Slaughtered
    }

    /// <summary>Why an animal's EID is replaced.</summary>
    public enum EidReplacementReason
    {
        TagLost,
        TagDamaged
    }

    /// <summary>What an animal is farmed for (NAIT production type).</summary>
    public enum ProductionType
    {
        Dairy,
        Beef
    }
}
