/*
 * Tests the process-wide JobManager table by registering bare Job objects around
 * BackgroundWorkers. The checks cover lookup by name and index, progress and status notifications,
 * cancelling, finishing and deleting. The table is shared and never cleared, so each test uses job
 * names of its own and counts only those names among the notifications. One observer, registered
 * in the static constructor, collects the job name of every grid notification.
 */
using DevExpress.XtraGrid.Views.Grid;
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.Notify;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using Xunit;

// JobManager is a process-wide singleton over one static table, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Gartetix.GartetixX.JobManager.Tests
{
    /// <summary>
    /// The job grid's side: registering, running, cancelling, finishing and deleting jobs.
    /// </summary>
    public class JobManagerTests
    {
        /// <summary>
        /// A concurrent queue, because notifications are sent on whatever thread raises them,
        /// worker threads included.
        /// </summary>
        private static readonly ConcurrentQueue<string> _notified = new();

        /// <summary>
        /// AddObserver adds to a delegate chain, so registering once per test instead would record
        /// each notification several times and throw the counts off.
        /// </summary>
        static JobManagerTests()
        {
            NotificationCenter.AddObserver("NotificationUpdateJobGrid", n => _notified.Enqueue((string)n.Data));
        }

        private static int Notified(string aJobName)
        {
            return _notified.Count(n => n == aJobName);
        }

        private static Job AddJob(string aJobName, BackgroundWorker aWorker = null)
        {
            // Without a worker given, the job gets one that does nothing.
            Job l_Job = new Job(JobManager.Instance, aJobName, aWorker ?? new BackgroundWorker());
            JobManager.Instance.AddNewJob(l_Job);
            return l_Job;
        }

        [Fact]
        public void RegisteredJobIsFoundByNameAndIndex()
        {
            AddJob("register-first");
            Job l_Job = AddJob("register-second");

            DataRow l_Row = JobManager.Instance.GetRowByName("register-second");
            int l_Index = JobManager.Instance.GetRowIndexByJobName("register-second");

            Assert.Equal(new object[] { "register-second", "In progress", l_Job }, new[] { l_Row[0], l_Row[2], l_Row[3] });
            Assert.Same(l_Job, JobManager.Instance.GetJobByName("register-second"));
            Assert.Same(l_Row, JobManager.Instance.GetDataSource().Rows[l_Index]);
            Assert.Same(l_Job, JobManager.Instance.GetJobByIndex(l_Index));
            Assert.Null(JobManager.Instance.GetRowByName("register-none"));
            Assert.Null(JobManager.Instance.GetJobByName("register-none"));
            // A missing name gives -1 from the index lookup, and an index one past the last row
            // gives null.
            Assert.Equal(-1, JobManager.Instance.GetRowIndexByJobName("register-none"));
            Assert.Null(JobManager.Instance.GetJobByIndex(JobManager.Instance.GetDataSource().Rows.Count));
        }

        [Fact]
        public void RunningJobReportsProgressAndStatusToTheGrid()
        {
            BackgroundWorker l_Worker = new BackgroundWorker();
            l_Worker.DoWork += (s, e) => ((BackgroundWorker)s).ReportProgress(40);
            Job l_Job = AddJob("run", l_Worker);

            // The worker reports 40, then completes, and each of these sends one notification for
            // this name.
            l_Job.StartJob();

            // One notification for the progress, one for the worker's completion.
            Assert.True(SpinWait.SpinUntil(() => l_Job.ProgressBarValue == 40 && Notified("run") == 2, 10000));
            l_Job.Status = JobStatus.Error;
            l_Job.Status = JobStatus.Error;
            // Two assignments of the same status add only one notification in all, raising the
            // count from 2 to 3.
            Assert.Equal(3, Notified("run"));
        }

        [Fact]
        public void CancelStopsOnlyUnfinishedJobsAndFinishMarksDone()
        {
            Job l_Scheduled = AddJob("cancel-scheduled");
            Job l_Finished = AddJob("cancel-finished");
            l_Finished.FinishJob();

            Assert.Same(l_Scheduled, JobManager.Instance.CancelJob("cancel-scheduled"));
            // Cancelling a finished job leaves its status at Done, as checked below.
            JobManager.Instance.CancelJob("cancel-finished");

            Assert.Equal(JobStatus.Aborted, l_Scheduled.Status);
            Assert.True(l_Scheduled.ActiveWorker.CancellationPending);
            Assert.Equal(JobStatus.Done, l_Finished.Status);
        }

        [Fact]
        public void DeleteJobRemovesTheRowDirectlyOrThroughTheGrid()
        {
            Job l_Direct = AddJob("delete-direct");
            Job l_ThroughGrid = AddJob("delete-grid");
            AddJob("delete-kept");
            GridView l_View = new GridView { DataSource = JobManager.Instance.GetDataSource() };

            JobManager.Instance.DeleteJob("delete-direct");
            // The row index is taken from the same table the view is bound to, and the view
            // removes the row at that index.
            JobManager.Instance.DeleteJob("delete-grid", l_View, JobManager.Instance.GetRowIndexByJobName("delete-grid"));

            Assert.Null(JobManager.Instance.GetRowByName("delete-direct"));
            Assert.Null(JobManager.Instance.GetRowByName("delete-grid"));
            Assert.NotNull(JobManager.Instance.GetRowByName("delete-kept"));
            Assert.True(l_ThroughGrid.ActiveWorker.CancellationPending);
            // Deleting through the grid sets CancellationPending on the worker, but the status
            // still ends at Done.
            Assert.Equal(JobStatus.Done, l_ThroughGrid.Status);
            int l_Before = Notified("delete-direct");
            // Once its row is gone, a status change on the deleted job sends no notification.
            l_Direct.Status = JobStatus.Error;
            Assert.Equal(l_Before, Notified("delete-direct"));
        }
    }
}
