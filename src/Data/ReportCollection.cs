using System.Collections.Generic;

namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// A report collection in a folder; it inherits the attributes of the folder's project.
    /// </summary>
    public class ReportCollection
    {
        public int ReportCollectionID { get; set; }

        public Folder Folder { get; set; }

        public List<Report> Reports { get; set; } = new();

        public List<AttributeValue> Attributes { get; set; } = new();
    }
}
