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
}
