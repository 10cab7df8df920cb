using Gartetix.GartetixX.Log;
using System;

namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// One row of the work log that WorkLogger writes.
    /// </summary>
    public class WorkLog
    {
        public int WorkLogID { get; set; }

        public DateTime Time { get; set; }

        public int UserID { get; set; }

        public WorkLogModule Module { get; set; }

        public WorkLogMethod Method { get; set; }

        public string Message { get; set; }

        public int ReferenceID { get; set; }
    }
}
