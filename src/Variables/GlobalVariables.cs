namespace Soldenix.Tools.SelleTra.Variables
{
    /// <summary>
    /// Values shared across the program. App.CheckIfLinkLiveServer fills them; WebOps and
    /// DemoVersionInfo read them.
    /// </summary>
    public static class GlobalVariables
    {
        /// <summary>
        /// The catalogue address that the server check reached.
        /// </summary>
        public static string DemosJsonLink;
        public static string ProxyUri;
        public static string DomainUser;
        public static string DomainUserPassword;
    }
}
