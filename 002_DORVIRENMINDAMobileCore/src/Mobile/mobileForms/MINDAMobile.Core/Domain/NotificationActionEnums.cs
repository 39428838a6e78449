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

    /// <summary>The home-screen card an app tile badge belongs to; values are the card's HomeCardOrderings value.</summary>
    public enum AppTile
    {
        TreatmentsDueAdministration = 10,
        HeatAlerts = 11
    }
}
