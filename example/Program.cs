/*
 * Fills a fresh SQLite database with two projects, runs one attribute inheritance job over the
 * project ids given as arguments, and prints what changed. Each project has Colour and Owner=Ann,
 * and a single report chain whose report sets its own Owner=Bob and whose second item sets
 * Colour=Blue. A grid notification observer prints each job's status and progress while it runs.
 * Main awaits the completion source the job was given, then prints the job table rows, every
 * item's attributes and the work log. Last, it deletes the job through a GridView bound to that
 * same table.
 */
using DevExpress.XtraGrid.Views.Grid;
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.JobManager.Jobs;
using Gartetix.GartetixX.Notify;
using Microsoft.EntityFrameworkCore;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Gartetix.GartetixX.JobManager.Example
{
    /// <summary>
    /// Does the caller's part: signs a user in, fills a database, runs an attribute inheritance
    /// job over the project ids given (all projects when none are), shows the job grid's rows and
    /// the result, and deletes the job through the grid.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The job's key in the job table: the observer looks the job up by it from the
        /// notification data, and the deletion at the end finds its row by it.
        /// </summary>
        private const string JobName = "Reapply attribute inheritance";

        public static async Task Main(string[] aArgs)
        {
            // WorkLogger takes the user id from this environment, so the work log rows below carry
            // user 1.
            RightsManager.UserEnvironment = new CurrentUserEnvironment { CurrentUser = new User { UserID = 1 } };
            // Each Entities reads ConnectionString when it is built, so every context made after
            // this line opens this file.
            CurrentState.ConnectionString = "Data Source=example.db";
            using (Entities l_Entities = CurrentState.GetDefaultEntities())
            {
                // Deleting before creating starts every run from an empty schema, so reruns do not
                // pile up projects.
                l_Entities.Database.EnsureDeleted();
                l_Entities.Database.EnsureCreated();
                foreach (string l_Colour in new[] { "Red", "Green" })
                {
                    l_Entities.Projects.Add(new Project
                    {
                        Attributes = { new AttributeValue { Name = "Colour", Value = l_Colour }, new AttributeValue { Name = "Owner", Value = "Ann" } },
                        Folders = { new Folder { ReportCollections = { new ReportCollection { Reports = { new Report
                        {
                            // Inherit skips parent names the child sets itself, and runs top down
                            // in one pass. So the report keeps Owner=Bob and inherits only
                            // Colour=Red. Its first item then inherits Colour=Red and Owner=Bob,
                            // and the second keeps Colour=Blue and inherits Owner=Bob.
                            Attributes = { new AttributeValue { Name = "Owner", Value = "Bob" } },
                            ReportItems = { new ReportItem(), new ReportItem { Attributes = { new AttributeValue { Name = "Colour", Value = "Blue" } } } }
                        } } } } } }
                    });
                }
                l_Entities.SaveChanges();
            }

            NotificationCenter.AddObserver("NotificationUpdateJobGrid", n =>
            {
                // GetJobByName returns null for a name not in the table, hence the
                // null-conditional reads.
                Job l_Job = JobManager.Instance.GetJobByName((string)n.Data);
                Console.WriteLine($"grid: {n.Data}, {l_Job?.Status}, {l_Job?.ProgressBarValue}%");
            });
            // CurrentUserEnvironment.Log writes through Trace, so this listener puts the debug
            // lines on the console.
            Trace.Listeners.Add(new ConsoleTraceListener());

            // With this option, the code after the await is queued rather than run inline inside
            // the call that sets the result.
            TaskCompletionSource<bool> l_Completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
            // A non-numeric argument makes int.Parse throw here, before any job exists; no
            // arguments gives an empty array.
            AttributeInheritanceJob l_Inheritance = new AttributeInheritanceJob(RightsManager.UserEnvironment, JobName, l_Completion, aArgs.Select(int.Parse).ToArray());
            l_Inheritance.Job.StartJob();
            Console.WriteLine($"job ended Done: {await l_Completion.Task}");

            foreach (DataRow l_Row in JobManager.Instance.GetDataSource().Rows)
            {
                // Column 0 is the job name, 2 the status text and 3 the Job itself; column 1 is
                // not printed.
                Console.WriteLine($"job row: {l_Row[0]}, {l_Row[2]}, {((Job)l_Row[3]).Status}");
            }
            using (Entities l_Entities = CurrentState.GetDefaultEntities())
            {
                // No lazy loading is configured, so without these Includes the Attributes would be
                // empty and Report would be null when Folder.ProjectID is read.
                foreach (ReportItem l_Item in l_Entities.ReportItems.Include(i => i.Attributes).Include(i => i.Report.ReportCollection.Folder))
                {
                    Console.WriteLine($"item {l_Item.ReportItemID} of project {l_Item.Report.ReportCollection.Folder.ProjectID}: "
                        + string.Join(", ", l_Item.Attributes.OrderBy(a => a.Name).Select(a => a.Name + "=" + a.Value + (a.IsInherited ? " (inherited)" : ""))));
                }
                foreach (WorkLog l_Log in l_Entities.WorkLogs)
                {
                    Console.WriteLine($"work log: user {l_Log.UserID}, {l_Log.Module}, {l_Log.Method}, {l_Log.ReferenceID}: {l_Log.Message}");
                }
            }

            // The view must be bound to the job table itself, since the row index below is looked
            // up in that table.
            GridView l_View = new GridView { DataSource = JobManager.Instance.GetDataSource() };
            JobManager.Instance.DeleteJob(JobName, l_View, JobManager.Instance.GetRowIndexByJobName(JobName));
            Console.WriteLine($"job table rows left: {JobManager.Instance.GetDataSource().Rows.Count}");
        }
    }
}
