using System.Collections.Generic;

namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// A folder of a project, holding report collections.
    /// </summary>
    public class Folder
    {
        public int FolderID { get; set; }

        public int ProjectID { get; set; }

        public List<ReportCollection> ReportCollections { get; set; } = new();
    }
}
