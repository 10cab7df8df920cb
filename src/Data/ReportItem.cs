using System.Collections.Generic;

namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// An item of a report, whose attributes it inherits.
    /// </summary>
    public class ReportItem
    {
        public int ReportItemID { get; set; }

        public Report Report { get; set; }

        public List<AttributeValue> Attributes { get; set; } = new();
    }
}
