/*
 * A NaitOnlyAnimal with a Selected flag for picking animals from a list.
 */
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
public class NaitOnlyAnimalWithSelection : NaitOnlyAnimal
{
    public NaitOnlyAnimalWithSelection() : base() { }

    /// <summary>
    /// Copies only EId, AnimalGroupBPNumber and VisualId; Selected starts false.
    /// </summary>
    public NaitOnlyAnimalWithSelection(NaitOnlyAnimal x)
    {
        EId = x.EId;
        AnimalGroupBPNumber = x.AnimalGroupBPNumber;
        VisualId = x.VisualId;
    }

    public bool Selected { get; set; }
}
