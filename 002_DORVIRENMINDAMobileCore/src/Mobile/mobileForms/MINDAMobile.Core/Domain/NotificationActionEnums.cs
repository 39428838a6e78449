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

    /// <summary>The home-screen card an app tile notification counts on; numbered as <see cref="ViewModels.HomeCardOrderings"/>.</summary>
    public enum AppTile
    {
        TreatmentsDueAdministration = (int)ViewModels.HomeCardOrderings.TreatmentsDueAdministration,
        HeatAlerts = (int)ViewModels.HomeCardOrderings.HeatAlerts,
    }
}
