namespace Gartetix.GartetixX.Log
{
    /// <summary>
    /// What a work log row records being done.
    /// </summary>
    public enum WorkLogMethod
    {
        Execute
    }
}
