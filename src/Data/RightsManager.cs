namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// Holds the environment of the signed-in user; sign-in is the caller's, which sets it.
    /// </summary>
    public static class RightsManager
    {
        public static CurrentUserEnvironment UserEnvironment { get; set; }
    }
}
