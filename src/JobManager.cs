/*
 * Keeps one process-wide table of jobs, one row per job, with the columns JobName, Progress,
 * Status and the Job object, read by position 0 to 3. Lookups scan the rows in order and match the
 * first row whose name text equals the given name. Jobs call back through
 * UpdateJobProgressAndState and SetFinishedStatus, and both post an update notification carrying
 * the job name. The grid bound to GetDataSource can then refresh.
 */
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.Localization;
using Gartetix.GartetixX.Notify;
using System;
using System.Data;

namespace Gartetix.GartetixX.JobManager
{
    public class JobManager
    {
        #region Singleton pattern

        static JobManager _instance = null;
        /// <summary>
        /// The table is static and gets its columns in the private constructor, which Instance
        /// calls only while _instance is null.
        /// </summary>
        static DataTable _table = new();

        /// <summary>
        /// Don't call this constructor, call Instance()
        /// </summary>
        private JobManager()
        {
            _table.Columns.Add("JobName", typeof(string));
            _table.Columns.Add("Progress", typeof(int));
            _table.Columns.Add("Status", typeof(string));
            _table.Columns.Add("Job", typeof(Job));
        }

        /// <summary>
        /// Instance
        /// </summary>
        public static JobManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new JobManager();
                }
                return _instance;
            }
        }
        #endregion

        public DataTable GetDataSource()
        {
            return _table;
        }

        public void AddNewJob(Job job)
        {
            DataRow r = _table.NewRow();
            // Progress (index 1) is left unset; progress is kept on Job.ProgressBarValue instead,
            // and the Status cell holds localized text rather than a JobStatus value.
            r[0] = job.JobName;
            r[2] = ProLocalization.resMan.GetString("InProgress");
            r[3] = job;
            _table.Rows.Add(r);
        }

        /// <summary>
        /// UpdateJobProgressAndState
        /// </summary>
        public void UpdateJobProgressAndState(string aJobName, int aPercent)
        {
            DataRow r = GetRowByName(aJobName);
            if (r != null)
            {
                if (r[3] is Job l_Job)
                {
                    l_Job.ProgressBarValue = aPercent;
                }
            }
            // The notification is sent even when no row matches the name.
            NotificationCenter.SendNotification("NotificationUpdateJobGrid", new Notification(this, aJobName));

        }

        /// <summary>
        /// SetFinishedStatus
        /// </summary>
        public void SetFinishedStatus(string aJobName)
        {
            NotificationCenter.SendNotification("NotificationUpdateJobGrid", new Notification(this, aJobName));
        }

        /// <summary>
        /// CancelJob
        /// </summary>
        /// <param name="aJobName"></param>
        public Job CancelJob(string aJobName)
        {
            DataRow row = GetRowByName(aJobName);
            Job job = row[3] as Job;
            // Jobs already in a final state (Done, Aborted, Error or Invalid) are returned
            // untouched, so they are not cancelled again or switched to Aborted.
            if (job != null && job.Status != JobStatus.Done && job.Status != JobStatus.Aborted && job.Status != JobStatus.Error && job.Status != JobStatus.Invalid)
            {
                job.CancelJob();
            }
            return job;
        }

        /// <summary>
        /// GetRowByName
        /// </summary>
        public DataRow GetRowByName(string aJobName)
        {
            DataRow findRow = null;
            foreach (DataRow row in _table.Rows)
            {
                // findRow is reset on every row and the loop stops at the first match, so with
                // duplicate names the earliest row wins, and null means no match.
                findRow = (row[0].ToString() == aJobName) ? row : null;
                if (findRow != null) break;
            }
            return findRow;
        }

        /// <summary>
        /// Gets Job by Name
        /// </summary>
        public Job GetJobByName(string aJobName)
        {
            DataRow row = GetRowByName(aJobName);
            if (row != null)
            {
                return row[3] as Job;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns -1 if Job Name isn't found
        /// </summary>
        /// <param name="aJobName"></param>
        /// <returns></returns>
        public int GetRowIndexByJobName(string aJobName)
        {
            int counter = 0;

            foreach (DataRow r in _table.Rows)
            {
                if (r[0].ToString() == aJobName)
                {
                    // The index is the zero-based position in Rows: with rows A and B, looking up
                    // B returns 1.
                    return counter;
                }
                counter++;
            }
            return -1;
        }

        /// <summary>
        /// GetJobByIndex
        /// </summary>
        public Job GetJobByIndex(int rowIndex)
        {
            DataRow r = null;

            // Out-of-range indexes, negatives included, give null, as does a cell that holds no
            // Job.
            if (_table.Rows != null && rowIndex >= 0 && _table.Rows.Count > rowIndex)
            {
                r = _table.Rows[rowIndex];
            }
            return r?[3] as Job;

        }

        /// <summary>
        /// DeleteJob
        /// </summary>
        public void DeleteJob(string aJobName, DevExpress.XtraGrid.Views.Grid.GridView aGrid, int aRowHandle)
        {
            CancelJob(aJobName);
            Job l_Job = GetRowByName(aJobName)[3] as Job;
            // Status is set while the job still holds the manager, because Dispose below clears
            // that reference and later changes would send no notification. This overload removes
            // the row only through the grid view.
            l_Job.Status = JobStatus.Done;
            aGrid.DeleteRow(aRowHandle);
            l_Job.Dispose();
        }

        /// <summary>
        /// DeleteJob
        /// </summary>
        /// <param name="aJobName"></param>
        public void DeleteJob(string aJobName)
        {
            Job l_Job = CancelJob(aJobName);
            DataRow l_Row = GetRowByName(aJobName);
            // Unlike the other overload, this one removes the row straight from the shared table,
            // and disposes the job only after its cancellation request.
            _table.Rows.Remove(l_Row);
            if (l_Job != null) l_Job.Dispose();
        }
    }
}
