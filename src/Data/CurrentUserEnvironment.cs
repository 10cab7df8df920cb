using Gartetix.GartetixX.Log;
using System;
using System.Diagnostics;

namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// The signed-in user and the debug log.
    /// </summary>
    public class CurrentUserEnvironment
    {
        public User CurrentUser { get; set; }

        /// <summary>
        /// Writes one line (time, level, the sender's type, message) through Trace.
        /// </summary>
        public void Log(ErrorLogLevel aLevel, object aSender, string aMessage)
        {
            Trace.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {aLevel} {aSender.GetType().Name}: {aMessage}");
        }
    }
}
