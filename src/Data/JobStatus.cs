namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// The states of a job; every job starts Scheduled.
    /// </summary>
    public enum JobStatus
    {
        Scheduled,
        Done,
        Aborted,
        Error,
        Invalid
    }
}
