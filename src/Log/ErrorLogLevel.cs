namespace Gartetix.GartetixX.Log
{
    /// <summary>
    /// The levels of the debug log.
    /// </summary>
    public enum ErrorLogLevel
    {
        Debug,
        MustDebug
    }
}
