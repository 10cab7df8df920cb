using Gartetix.GartetixX.Data;
using System;

namespace Gartetix.GartetixX.Log
{
    /// <summary>
    /// Writes the work log into the database.
    /// </summary>
    public class WorkLogger
    {
        /// <summary>
        /// The process-wide work logger.
        /// </summary>
        public static WorkLogger Instance { get; } = new WorkLogger();

        private WorkLogger()
        {
        }

        /// <summary>
        /// Adds a WorkLog row with the environment's user id to aEntities and saves it.
        /// </summary>
        public void Log(CurrentUserEnvironment aEnvironment, Entities aEntities, WorkLogModule aModule, WorkLogMethod aMethod, string aMessage, int aReferenceId)
        {
            aEntities.WorkLogs.Add(new WorkLog { Time = DateTime.Now, UserID = aEnvironment.CurrentUser.UserID, Module = aModule, Method = aMethod, Message = aMessage, ReferenceID = aReferenceId });
            aEntities.SaveChanges();
        }
    }
}
