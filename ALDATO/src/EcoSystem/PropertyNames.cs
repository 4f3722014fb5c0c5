namespace ALDATO.EcoSystem
{
    /// <summary>
    /// Property names used for change notifications, and method names for the log.
    /// </summary>
    public static class PropertyNames
    {
        public const string ItemsAll = "ItemsAll";
        public const string ItemsDone = "ItemsDone";
        public const string SecondsToGo = "SecondsToGo";
        public const string Progress = "Progress";
        public const string IsActive = "IsActive";
        public const string method_DecrementSecondsToGo = "DecrementSecondsToGo";
    }
}
