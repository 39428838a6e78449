namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;

/// <summary>An animal's key and identifiers only, read without the rest of the animal.</summary>
public class AnimalWithIds
{
    public int AnimalKey { get; set; }

    /// <summary>The management (tag) number as text.</summary>
    public string PrimaryIdentifier { get; set; }

    public string BirthId { get; set; }

    public string EId { get; set; }

    public string AhbId { get; set; }

    public string SecondaryIdentifier => BirthId ?? AhbId ?? EId;
}

/// <summary>An animal's key and management (tag) number.</summary>
public class AnimalWithPrimaryIdentifier
{
    public AnimalWithPrimaryIdentifier()
    {
    }

    public AnimalWithPrimaryIdentifier(int animalKey, string primaryIdentifier)
    {
        AnimalKey = animalKey;
        PrimaryIdentifier = primaryIdentifier;
    }

    public int AnimalKey { get; set; }

    public string PrimaryIdentifier { get; set; }
}

public class AnimalWithOnlyAnimalKey
{
    public int AnimalKey { get; set; }
}

public class ManagementNumberOnly
{
    public int ManagementNumber { get; set; }
}
