namespace Gartetix.GartetixX.Log
{
    /// <summary>
    /// The parts of the program that write the work log.
    /// </summary>
    public enum WorkLogModule
    {
        Project,
        AttributeInheritanceJob
    }
}
