namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The home tiles that carry a badge, by the MindaSection value the home screen passes for its tile.</summary>
    public enum HomeCardOrderings
    {
        TreatmentsDueAdministration = (int)MindaSection.Health,
        HeatAlerts = (int)MindaSection.Heat,
        Conditions = (int)MindaSection.HoldingPen
    }
}
