using System.Collections.Generic;

namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// A report in a report collection, whose attributes it inherits.
    /// </summary>
    public class Report
    {
        public int ReportID { get; set; }

        public ReportCollection ReportCollection { get; set; }

        public List<ReportItem> ReportItems { get; set; } = new();

        public List<AttributeValue> Attributes { get; set; } = new();
    }
}
