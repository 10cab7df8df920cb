/*
 * Tests the attribute inheritance job and Project.ReapplyAttributeInheritance on a new temporary
 * SQLite file per test. CreateDatabase resets the static connection string and the signed-in user,
 * so it must run before a job is built. Job tests either call the DoWork handler on the test
 * thread through RunDoWork, or start the job under a queuing synchronization context and run what
 * it posted once the worker is done. Describe renders a project's collection, report and item
 * attributes as text, which is compared against the two expected strings. The checks cover
 * progress, status, the completion result, the work log, and reruns after changes at the top.
 */
using Gartetix.GartetixX.Data;
using Gartetix.GartetixX.JobManager.Jobs;
using Gartetix.GartetixX.Notify;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Gartetix.GartetixX.JobManager.Tests
{
    /// <summary>
    /// The attribute inheritance job and the inheritance rules it runs, each on a SQLite file of
    /// its own.
    /// </summary>
    public class AttributeInheritanceJobTests
    {
        // A project's collection, report and item attributes; * marks an inherited one.
        private const string Untouched = "Size=M |  | Color=Blue";
        /// <summary>
        /// Traced from CreateDatabase: the collection keeps its own Size=M and inherits only
        /// Color=Red, because it sets Size itself. The report, which has none, inherits Color=Red
        /// and Size=M from the collection. The item keeps Color=Blue and inherits Size=M. Untouched
        /// is the same data before any run, where the report's section is empty.
        /// </summary>
        private const string Inherited = "Color=Red*,Size=M | Color=Red*,Size=M* | Color=Blue,Size=M*";

        /// <summary>
        /// Two projects (Color=Red, Size=L), each with a collection (Size=M), a report and an item
        /// (Color=Blue), and a third with a bare collection; returns their ids.
        /// </summary>
        private static int[] CreateDatabase()
        {
            // ConnectionString is static, so a file named by a new Guid keeps each test's data
            // apart from every other test's data.
            CurrentState.ConnectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            // The 7s expected among the work log ReferenceIDs in the first test match this user
            // id.
            RightsManager.UserEnvironment = new CurrentUserEnvironment { CurrentUser = new User { UserID = 7 } };
            using (Entities l_Entities = CurrentState.GetDefaultEntities())
            {
                l_Entities.Database.EnsureCreated();
                for (int i = 0; i < 2; i++)
                {
                    l_Entities.Projects.Add(new Project
                    {
                        Attributes = { new AttributeValue { Name = "Color", Value = "Red" }, new AttributeValue { Name = "Size", Value = "L" } },
                        Folders = { new Folder { ReportCollections = { new ReportCollection
                        {
                            Attributes = { new AttributeValue { Name = "Size", Value = "M" } },
                            Reports = { new Report { ReportItems = { new ReportItem { Attributes = { new AttributeValue { Name = "Color", Value = "Blue" } } } } } }
                        } } } }
                    });
                }
                // The third project has no attributes and a collection with no reports, so it adds
                // one unit to the total. Two projects of three units each plus this one give the 7
                // the progress checks divide by.
                l_Entities.Projects.Add(new Project { Folders = { new Folder { ReportCollections = { new ReportCollection() } } } });
                l_Entities.SaveChanges();
                // Ordered by id, so l_Ids[2] is the bare third project.
                return l_Entities.Projects.OrderBy(p => p.ProjectID).Select(p => p.ProjectID).ToArray();
            }
        }

        /// <summary>
        /// Opens its own context, so it reads what was saved rather than entities tracked
        /// elsewhere. Each section is sorted by name, and an empty one gives an empty string
        /// between the separators.
        /// </summary>
        private static string Describe(int aProjectId)
        {
            using (Entities l_Entities = CurrentState.GetDefaultEntities())
            {
                string Format(IQueryable<AttributeValue> aAttributes) => string.Join(",", aAttributes.OrderBy(a => a.Name).AsEnumerable().Select(a => a.Name + "=" + a.Value + (a.IsInherited ? "*" : "")));
                return Format(l_Entities.ReportCollections.Where(c => c.Folder.ProjectID == aProjectId).SelectMany(c => c.Attributes))
                    + " | " + Format(l_Entities.Reports.Where(r => r.ReportCollection.Folder.ProjectID == aProjectId).SelectMany(r => r.Attributes))
                    + " | " + Format(l_Entities.ReportItems.Where(i => i.Report.ReportCollection.Folder.ProjectID == aProjectId).SelectMany(i => i.Attributes));
            }
        }

        /// <summary>
        /// Queues what is posted to it until the test runs it.
        /// </summary>
        private sealed class QueuedContext : SynchronizationContext
        {
            /// <summary>
            /// A concurrent queue, because Post runs on the worker thread while the test thread
            /// polls Count.
            /// </summary>
            public readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> Posted = new();

            public override void Post(SendOrPostCallback aCallback, object aState)
            {
                Posted.Enqueue((aCallback, aState));
            }
        }

        /// <summary>
        /// Reads RightsManager.UserEnvironment, so it must come after CreateDatabase has set it.
        /// </summary>
        private static AttributeInheritanceJob CreateJob(string aJobName, TaskCompletionSource<bool> aTaskCompletion, int[] aProjectIds)
        {
            return new AttributeInheritanceJob(RightsManager.UserEnvironment, aJobName, aTaskCompletion, aProjectIds);
        }

        /// <summary>
        /// Calls the handler synchronously, with the job's worker as sender: no thread is started,
        /// and any exception reaches the test directly.
        /// </summary>
        private static void RunDoWork(AttributeInheritanceJob aJob)
        {
            aJob.Job_AttributeInheritance(aJob.Job.ActiveWorker, new DoWorkEventArgs(null));
        }

        [Fact]
        public async Task ReappliesOverAllProjectsWithProgressAndWorkLog()
        {
            int[] l_Ids = CreateDatabase();
            List<int> l_Progress = new();
            // The observer stays registered in the static NotificationCenter after this test, so
            // it filters on this job's name.
            NotificationCenter.AddObserver("NotificationUpdateJobGrid", n =>
            {
                if ((string)n.Data == "inherit-all")
                {
                    l_Progress.Add(JobManager.Instance.GetJobByName("inherit-all").ProgressBarValue);
                }
            });
            TaskCompletionSource<bool> l_Completion = new();
            // Null ids reach all three projects, as the work log check below shows.
            AttributeInheritanceJob l_Job = CreateJob("inherit-all", l_Completion, null);

            // Progress is round(100 × count / 7): 1 gives 14, 2 gives 28.57 and so 29, and 6 gives
            // 85.7 and so 86. ReapplyAttributeInheritance reports only values below 100, so the
            // final 100 comes from outside it.
            RunDoWork(l_Job);

            Assert.Equal(Inherited, Describe(l_Ids[0]));
            Assert.Equal(Inherited, Describe(l_Ids[1]));
            // Seven collections, reports and items in all: each counts one seventh.
            Assert.Equal(new[] { 14, 29, 43, 57, 71, 86, 100 }, l_Progress.Distinct());
            Assert.Equal(JobStatus.Done, l_Job.Job.Status);
            // WaitAsync with a zero timeout faults with TimeoutException unless the task has
            // already completed, so this also checks that completion happened inside RunDoWork.
            Assert.True(await l_Completion.Task.WaitAsync(TimeSpan.Zero));
            using (Entities l_Entities = CurrentState.GetDefaultEntities())
            {
                Assert.Equal(new[] { 7, l_Ids[0], l_Ids[1], l_Ids[2], 7 }, l_Entities.WorkLogs.OrderBy(w => w.WorkLogID).Select(w => w.ReferenceID));
            }
        }

        [Fact]
        public async Task ReappliesOverChosenProjectsOnly()
        {
            int[] l_Ids = CreateDatabase();
            TaskCompletionSource<bool> l_Completion = new();
            AttributeInheritanceJob l_Job = CreateJob("inherit-chosen", l_Completion, new[] { l_Ids[1] });
            // Kept so the test thread's own context is restored right after StartJob, leaving only
            // the job's posts in the queue.
            SynchronizationContext l_Previous = SynchronizationContext.Current;
            QueuedContext l_Context = new();

            // The worker posts its three progress reports and its completion, as to the program's
            // UI thread, which runs them here once the work is over.
            SynchronizationContext.SetSynchronizationContext(l_Context);
            l_Job.Job.StartJob();
            SynchronizationContext.SetSynchronizationContext(l_Previous);
            // SpinUntil returns false once the 30 seconds pass, which fails the test instead of
            // letting it hang.
            Assert.True(SpinWait.SpinUntil(() => l_Context.Posted.Count == 4, 30000));
            while (l_Context.Posted.TryDequeue(out (SendOrPostCallback Callback, object State) l_Post))
            {
                // Runs the callbacks in the order they were posted, on the test thread, so the
                // completion runs last and sets the result and the final progress.
                l_Post.Callback(l_Post.State);
            }

            Assert.True(await l_Completion.Task.WaitAsync(TimeSpan.Zero));
            Assert.Equal(100, l_Job.Job.ProgressBarValue);
            Assert.Equal(Untouched, Describe(l_Ids[0]));
            Assert.Equal(Inherited, Describe(l_Ids[1]));
        }

        [Fact]
        public async Task CancelledJobStopsBeforeAnyProject()
        {
            int[] l_Ids = CreateDatabase();
            TaskCompletionSource<bool> l_Completion = new();
            AttributeInheritanceJob l_Job = CreateJob("inherit-cancel", l_Completion, null);

            // Cancelling before any work gives the job the Aborted status first; the handler then
            // touches no project and completes with false.
            JobManager.Instance.CancelJob("inherit-cancel");
            RunDoWork(l_Job);

            Assert.Equal(Untouched, Describe(l_Ids[0]));
            Assert.Equal(JobStatus.Aborted, l_Job.Job.Status);
            Assert.False(await l_Completion.Task.WaitAsync(TimeSpan.Zero));
        }

        [Fact]
        public async Task MissingProjectEndsInError()
        {
            CreateDatabase();
            TaskCompletionSource<bool> l_Completion = new();
            AttributeInheritanceJob l_Job = CreateJob("inherit-missing", l_Completion, new[] { -1 });

            // No project has id -1, so Single throws inside ReapplyAttributeInheritance. Because
            // RunDoWork calls the handler directly, the exception reaches here, after the status
            // and the completion result are set.
            Assert.Throws<InvalidOperationException>(() => RunDoWork(l_Job));

            Assert.Equal(JobStatus.Error, l_Job.Job.Status);
            Assert.False(await l_Completion.Task.WaitAsync(TimeSpan.Zero));
        }

        [Fact]
        public void ReapplyIsStableAndFollowsChangesAtTheTop()
        {
            int[] l_Ids = CreateDatabase();
            using (Entities l_Entities = CurrentState.GetDefaultEntities())
            {
                // The first project is reapplied twice: the second run counts the same and changes nothing.
                foreach (int l_Id in new[] { l_Ids[0], l_Ids[0], l_Ids[1] })
                {
                    // The count starts at 2, and each of these projects has one collection, report
                    // and item, so every run returns 2 + 3 = 5. A rerun drops the inherited copies
                    // and makes them again, so the text stays the same.
                    Assert.Equal(5, Project.ReapplyAttributeInheritance(RightsManager.UserEnvironment, l_Entities, l_Id, Tuple.Create(2, 7), null));
                }
            }
            Assert.Equal(Inherited, Describe(l_Ids[0]));

            using (Entities l_Entities = CurrentState.GetDefaultEntities())
            {
                // The projects' own Color: the first project's changes, the second project's goes.
                List<AttributeValue> l_Colors = l_Entities.AttributeValues.Where(a => a.Value == "Red" && !a.IsInherited).OrderBy(a => a.AttributeValueID).ToList();
                // Ordered by id, index 0 is the first project's own Color and index 1 the
                // second's.
                l_Colors[0].Value = "Green";
                l_Entities.AttributeValues.Remove(l_Colors[1]);
                l_Entities.SaveChanges();
                Project.ReapplyAttributeInheritance(RightsManager.UserEnvironment, l_Entities, l_Ids[0], Tuple.Create(0, 7), null);
                Project.ReapplyAttributeInheritance(RightsManager.UserEnvironment, l_Entities, l_Ids[1], Tuple.Create(0, 7), null);
            }
            Assert.Equal("Color=Green*,Size=M | Color=Green*,Size=M* | Color=Blue,Size=M*", Describe(l_Ids[0]));
            // With no Color left at the top, the collection and report lose their inherited Color,
            // while the item keeps its own Blue.
            Assert.Equal("Size=M | Size=M* | Color=Blue,Size=M*", Describe(l_Ids[1]));
        }
    }
}
