namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// A user of the program.
    /// </summary>
    public class User
    {
        public int UserID { get; set; }
    }
}
