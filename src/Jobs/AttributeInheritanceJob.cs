/*
 * Reapplies attribute inheritance over a set of projects as a background job shown by JobManager.
 * The constructor builds a worker whose DoWork is Job_AttributeInheritance, wraps it in a Job and
 * registers that job. It starts the job at once only when no TaskCompletionSource is given. The
 * work method counts the report collections, reports and report items in scope as the progress
 * total, then processes the projects one by one, checking for cancellation before the loop and
 * after each project. Its finally block publishes the status to Job and completes the
 * TaskCompletionSource, and the worker's completion then disposes this object.
 */
using Gartetix.GartetixX.Data;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.Generic;
using Gartetix.GartetixX.Log;

namespace Gartetix.GartetixX.JobManager.Jobs
{
    public class AttributeInheritanceJob
    {
        private CurrentUserEnvironment _environment;
        private TaskCompletionSource<bool> _taskCompletion;
        /// <summary>
        /// Null or empty means every project in the entity set; otherwise only these project IDs
        /// are processed.
        /// </summary>
        private int[]? _projectIdConstraint;
        private bool _disposed;

        public Job? Job { get; set; }

        /// <summary>
        /// Holds the outcome while the worker runs and is copied to Job.Status only in the finally
        /// block, so the manager is notified once, at the end.
        /// </summary>
        private JobStatus _jobStatus = JobStatus.Scheduled;

        public AttributeInheritanceJob(CurrentUserEnvironment aEnvironment, string aJobName, TaskCompletionSource<bool> aTaskCompletion, int[]? aProjectIdConstraint)
        {
            _environment = aEnvironment;
            _taskCompletion = aTaskCompletion;
            _projectIdConstraint = aProjectIdConstraint;
            BackgroundWorker l_Worker = new BackgroundWorker();
            l_Worker.DoWork += Job_AttributeInheritance;
            Job = new Job(JobManager.Instance, aJobName, l_Worker);
            // Disposed once the worker's completion has run, after the progress it posted before.
            l_Worker.RunWorkerCompleted += (s, e) => Dispose();

            Job.Status = JobStatus.Scheduled;
            JobManager.Instance.AddNewJob(Job);
            // With a TaskCompletionSource the job is only registered, not started; the caller must
            // start it, for example through Job.StartJob, before the result can arrive.
            if (_taskCompletion == null)
            {
                Job.StartJob();
            }
        }

        public void Job_AttributeInheritance(object sender, DoWorkEventArgs e)
        {
            // DoWork runs on a thread-pool thread, so everything here, the entity context
            // included, is used off the UI thread.
            RightsManager.UserEnvironment.Log(ErrorLogLevel.MustDebug, this, "Starting NormalizationJob");
            _jobStatus = JobStatus.Scheduled;
            var l_Bw = sender as BackgroundWorker;
            int count = 0;
            int numberCollections = 0;
            try
            {
                using (var l_Entities = CurrentState.GetDefaultEntities())
                {
                    WorkLogger.Instance.Log(_environment, l_Entities, WorkLogModule.AttributeInheritanceJob, WorkLogMethod.Execute,
                        string.Format("Starting reapplication of Attribute Inheritance Job in ProjectIds: {0}", _projectIdConstraint != null && _projectIdConstraint.Any() ? string.Join(",", _projectIdConstraint) : "All Projects"), RightsManager.UserEnvironment.CurrentUser.UserID);

                    var projectIds = new List<int>();
                    if (_projectIdConstraint != null && _projectIdConstraint.Any())
                    {
                        projectIds.AddRange(_projectIdConstraint);
                    }
                    else
                    {
                        projectIds = l_Entities.Projects.Select(s => s.ProjectID).ToList();
                    }

                    // The total adds three counts over the same project set: with 2 collections, 5
                    // reports and 20 items it is 27, and the running count returned by
                    // ReapplyAttributeInheritance is measured against it.
                    if (l_Entities.ReportCollections.Any(s => projectIds.Contains(s.Folder.ProjectID)))
                    {
                        numberCollections += l_Entities.ReportCollections.Where(s => projectIds.Contains(s.Folder.ProjectID)).Count();
                    }

                    if (l_Entities.Reports.Any(s => projectIds.Contains(s.ReportCollection.Folder.ProjectID)))
                    {
                        numberCollections += l_Entities.Reports.Where(s => projectIds.Contains(s.ReportCollection.Folder.ProjectID)).Count();
                    }
                    if (l_Entities.ReportItems.Any(s => projectIds.Contains(s.Report.ReportCollection.Folder.ProjectID)))
                    {
                        numberCollections += l_Entities.ReportItems.Where(s => projectIds.Contains(s.Report.ReportCollection.Folder.ProjectID)).Count();
                    }

                    if (l_Bw != null)
                    {
                        // Cancellation is checked once before any project is processed; e.Cancel
                        // makes the worker's completion report the run as cancelled.
                        if (l_Bw.CancellationPending == true)
                        {
                            e.Cancel = true;
                            _jobStatus = JobStatus.Aborted;
                            return;
                        }
                    }

                    // With no project IDs the loop is skipped, and the run still ends Done with
                    // progress 100.
                    foreach (int id in projectIds)
                    {
                        WorkLogger.Instance.Log(RightsManager.UserEnvironment, l_Entities, WorkLogModule.Project, WorkLogMethod.Execute, "Reapplying AttributeInheritance", id);
                        // The running count and the total go in as a tuple and the updated count
                        // comes back, so progress adds up across projects.
                        count = Project.ReapplyAttributeInheritance(RightsManager.UserEnvironment, l_Entities, id, new Tuple<int, int>(count, numberCollections), l_Bw);

                        if (l_Bw != null)
                        {
                            if (l_Bw.CancellationPending == true)
                            {
                                e.Cancel = true;
                                _jobStatus = JobStatus.Aborted;
                                return;
                            }
                        }
                        // A zero total gives 0 rather than dividing by zero; the quotient is
                        // rounded: count 27 of 53 gives 50.94, so 51.
                        int percentComplete = numberCollections > 0 ? (int)Math.Round(100d * count / numberCollections) : 0;
                        // A value of 100 is held back inside the loop, so 100 is reported only
                        // once, after the status has become Done.
                        if (percentComplete != 100)
                        {
                            l_Bw?.ReportProgress(percentComplete);
                        }
                        RightsManager.UserEnvironment.Log(ErrorLogLevel.Debug, this, $"Running Reapply AttributeInheritance Job for ProjectId {id}: {percentComplete}% done");
                    }
                    _jobStatus = JobStatus.Done;
                    WorkLogger.Instance.Log(_environment, l_Entities, WorkLogModule.AttributeInheritanceJob, WorkLogMethod.Execute,
                     "Reapplying AttributeInheritance Job Done", RightsManager.UserEnvironment.CurrentUser.UserID);

                    l_Bw?.ReportProgress(100);
                }
                return;
            }
            catch (Exception)
            {
                RightsManager.UserEnvironment.Log(ErrorLogLevel.Debug, this, "Error running Reapplying AttriubteInheritance Job");
                _jobStatus = JobStatus.Error;
                // Rethrowing lets BackgroundWorker hand the exception to RunWorkerCompleted
                // through e.Error once the finally block has run.
                throw;
            }
            finally
            {
                // Assigning the status here triggers Job's grid notification when it differs from
                // the current one.
                Job.Status = _jobStatus;
                if (Job.Status == JobStatus.Done)
                {
                    RightsManager.UserEnvironment.Log(ErrorLogLevel.Debug, this, "Reapplying AttriubteInheritance Job done");
                }
                else if (Job.Status == JobStatus.Aborted)
                {
                    RightsManager.UserEnvironment.Log(ErrorLogLevel.Debug, this, "Reapplying AttriubteInheritance Job was aborted by User");
                }
                else if (Job.Status == JobStatus.Error)
                {
                    RightsManager.UserEnvironment.Log(ErrorLogLevel.Debug, this, "Reapplying AttriubteInheritance Job failed");
                }
                // A caller that awaits the TaskCompletionSource learns whether the job ended Done.
                _taskCompletion?.TrySetResult(Job.Status == JobStatus.Done);
            }
        }

        // Implement IDisposable.
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (Job != null && Job.ActiveWorker != null)
            {
                // Unhooks the work method from the worker; Job.Dispose below then unhooks its own
                // handlers and disposes the worker itself.
                Job.ActiveWorker.DoWork -= Job_AttributeInheritance;
            }

            if (disposing)
            {
                Job.Dispose();
            }

            _environment = null;
            _taskCompletion = null;
            _projectIdConstraint = null;
            _disposed = true;
        }
    }
}
