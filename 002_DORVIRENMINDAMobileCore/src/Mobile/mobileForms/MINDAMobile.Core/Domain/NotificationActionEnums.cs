namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>What a notification's button does.</summary>
    public enum ActionType
    {
        None,
        Open,
        Share
    }

    /// <summary>How urgent a banner notification is.</summary>
    public enum AlertLevel
    {
        Info,
        Warning,
        Error
    }

    /// <summary>The home-screen card an app tile notification counts on; numbered as <see cref="HomeCardOrderings"/>.</summary>
    public enum AppTile
    {
        TreatmentsDueAdministration = (int)HomeCardOrderings.TreatmentsDueAdministration,
        HeatAlerts = (int)HomeCardOrderings.HeatAlerts,
    }

    /// <summary>
    /// The home-screen cards that carry a badge, numbered as the section each opens (the home screen passes the
    /// tapped section's number as the tile).
    /// </summary>
    public enum HomeCardOrderings
    {
        TreatmentsDueAdministration = (int)ViewModels.MindaSection.Health,
        HeatAlerts = (int)ViewModels.MindaSection.Heat,
        Conditions = (int)ViewModels.MindaSection.HoldingPen
    }
}
