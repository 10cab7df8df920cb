/*
 * Wraps a BackgroundWorker as a named job listed by JobManager. The constructor hooks the worker's
 * progress and completion events and forwards each one to the manager by job name. Any real change
 * of Status also asks the manager to post a grid update, as long as a manager is still held.
 * CancelJob and FinishJob request cancellation and set a final status. Dispose unhooks the events
 * and drops the manager, so status changes made after it send nothing.
 */
using Gartetix.GartetixX.Data;
using System;
using System.ComponentModel;

namespace Gartetix.GartetixX.JobManager
{
    public class Job : IDisposable
    {
        public string JobName { get; set; }

        private JobStatus _jobStatus;

        public JobStatus Status
        {
            get { return _jobStatus; }
            set { SetJobStatus(value); }
        }

        public BackgroundWorker ActiveWorker
        {
            get { return _backgroundWorker; }
        }

        private BackgroundWorker _backgroundWorker;
        private JobManager _jobManager;

        public int ProgressBarValue { get; set; }

        private bool _disposed = false;

        public Job(JobManager aJobManager, string aJobName, BackgroundWorker aBackgroundWorker)
        {
            _backgroundWorker = aBackgroundWorker;
            _jobManager = aJobManager;
            _backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(WorkerProgressChanged);
            _backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorkerRunWorkerCompleted);
            // Both flags must be set before ReportProgress or CancelAsync is called on the worker;
            // without them those calls throw InvalidOperationException.
            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.WorkerSupportsCancellation = true;
            // JobName is assigned before Status so that a notification raised by the status setter
            // already carries the name.
            JobName = aJobName;
            Status = JobStatus.Scheduled;
            ProgressBarValue = 0;
        }

        private void SetJobStatus(JobStatus value)
        {
            // Assigning the current value again is ignored, so repeated assignments send no
            // duplicate grid notification.
            if (value != _jobStatus)
            {
                _jobStatus = value;
                if (_jobManager != null)
                {
                    _jobManager.SetFinishedStatus(JobName);
                }
            }
        }

        public void StartJob()
        {
            // RunWorkerAsync throws InvalidOperationException while the worker is still busy.
            _backgroundWorker.RunWorkerAsync();
        }

        public void CancelJob()
        {
            _backgroundWorker.CancelAsync();
            Status = JobStatus.Aborted;
        }

        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _jobManager.UpdateJobProgressAndState(JobName, e.ProgressPercentage);
        }

        private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _jobManager.SetFinishedStatus(JobName);
        }

        public void FinishJob()
        {
            _backgroundWorker.CancelAsync();
            Status = JobStatus.Done;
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

            _backgroundWorker.ProgressChanged -= new ProgressChangedEventHandler(WorkerProgressChanged);
            _backgroundWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(WorkerRunWorkerCompleted);
            _jobManager = null;

            if (disposing)
            {
                _backgroundWorker.Dispose();
            }
            _disposed = true;
        }

        ~Job()
        {
            Dispose(false);
        }

    }
}
