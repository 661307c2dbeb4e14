/*
 * Runs the provisioning service inside containers started by ContainerTest and drives it in two
 * ways. One is directly, through an IProvisioningClient; the other is by running tasks under a
 * provisioning scheduler algorithm that Algorithm writes into the master's services file. Outcome
 * and RunTasks poll, because provisioning and task execution finish asynchronously.
 * DeadlineProvisioningTests runs the deadline algorithms without containers: its Context records
 * the algorithm's provision requests, releases and task assignments, while each test answers
 * requests and finishes or aborts tasks by hand, so every reaction can be asserted in turn.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Valdero.Entity;
using Valdero.Persistence;
using Valdero.Provisioning;
using Valdero.Scheduling;
using Valdero.Scheduling.Algorithms.Independent;
using Valdero.Scheduling.Runtime;
using Valdero.Tasks;
using Valdero.Tasks.BaseTasks;
using Xunit;
using Task = Valdero.Scheduling.Entity.Task;
using Resource = Valdero.Scheduling.Entity.Resource;

namespace Valdero.Tests
{
    /// <summary>
    /// The resource provisioning service hosted on the master (its default services file: a mock
    /// pool of 1), used by a client through ProvisioningClient and by the provisioning algorithms.
    /// </summary>
    public class ProvisioningServiceTests : ContainerTest
    {
        /// <summary>The master's services file with the schedulers' algorithm set by a nested group.</summary>
        private static Func<string, string> Algorithm(string type, string settings)
        {
            // Replaces the FIFO SchedulerAlgorithm property with a group whose Type names the
            // given class in the same namespace and assembly, followed by that algorithm's own
            // property elements. If the services file lacks that exact property text, Replace
            // leaves the file unchanged.
            const string Prefix = "<Property name=\"Type\" value=\"Valdero.Scheduling.Algorithms.Independent.";
            return services => services.Replace("<Property name=\"SchedulerAlgorithm\" value=\"Valdero.Scheduling.Algorithms.Independent.FIFOSchedulingAlgorithm, Valdero.Scheduling\" />",
                "<Group name=\"SchedulerAlgorithm\">" + Prefix + type + ", Valdero.Scheduling\" />" + settings + "</Group>");
        }

        /// <summary>
        /// Polls QueryRequest up to 100 times, 100 ms apart (about 10 s), while the request is
        /// still Pending, and returns the last response whatever its status.
        /// </summary>
        private static ProvisionResponse Outcome(IProvisioningClient client, string requestId)
        {
            ProvisionResponse response = client.QueryRequest(requestId);
            for (int i = 0; i < 100 && response.Status == ProvisionRequestStatus.Pending; i++)
            {
                Thread.Sleep(100);
                response = client.QueryRequest(requestId);
            }
            return response;
        }

        /// <summary>Runs n short tasks and gives the number that finished.</summary>
        private int RunTasks(Configuration configuration, int n)
        {
            // Finishes are counted with Interlocked because WorkUnitFinished may be raised on
            // other threads. After up to 600 polls of 100 ms (about a minute) the application is
            // stopped and the count is returned, so the caller compares it with n.
            ValderoApplication<ValderoTask, TaskManager> app = new ValderoApplication<ValderoTask, TaskManager>("provisioned", configuration);
            int finished = 0;
            app.WorkUnitFinished += delegate { Interlocked.Increment(ref finished); };
            for (int i = 0; i < n; i++)
            {
                // Each WaitTask has a fixed 300 ms delay, so every task has a short, known run
                // time.
                app.ExecuteWorkUnit(new ValderoTask(new WaitTask { Delay = TimeSpan.FromMilliseconds(300) }));
            }
            for (int i = 0; i < 600 && finished < n; i++)
            {
                Thread.Sleep(100);
            }
            app.StopExecution();
            return finished;
        }

        [Fact]
        public void ClientProvisionsQueriesAndReleasesFromThePoolOfTheMaster()
        {
            try
            {
                IProvisioningClient client = ProvisioningClient.GetClient(StartContainersForClient());
                ResourcePoolView pool = Assert.Single(client.ListPools());
                // The default pool is named mock, has a capacity of 1 and has nothing allocated
                // yet.
                Assert.Equal(new object[] { "mock", 1, 0 }, new object[] { pool.Name, pool.Capacity, pool.Allocated });

                ProvisionRequest request = new ProvisionRequest();
                request.Resources = 1;
                // Provision answers at once with Pending, and Outcome then polls for the final
                // result.
                Assert.Equal(ProvisionRequestStatus.Pending, client.Provision(request).Status);
                ProvisionResponse granted = Outcome(client, request.RequestId);
                Assert.Equal(ProvisionRequestStatus.Succeeded, granted.Status);
                string id = Assert.Single(granted.Resources);
                Assert.StartsWith("localhost-", id);
                // The granted resource shows up both in the overall query and under its pool, and
                // the pool counts it as allocated.
                Assert.Equal(id, Assert.Single(client.QueryResources(null)).Id);
                Assert.Equal(id, Assert.Single(client.QueryPool("mock")).Id);
                Assert.Equal(1, client.ListPools()[0].Allocated);

                // Release gives null here, and the resource then leaves both the query results and
                // the allocation count.
                Assert.Null(client.Release(id));
                Assert.Empty(client.QueryResources(null));
                Assert.Equal(0, client.ListPools()[0].Allocated);

                ProvisionRequest tooMany = new ProvisionRequest();
                // Three resources from a pool of capacity 1 must end in a QuotaExceeded failure
                // instead of staying pending.
                tooMany.Resources = 3;
                client.Provision(tooMany);
                Assert.Equal(ProvisionFailure.QuotaExceeded, Outcome(client, tooMany.RequestId).Failure);
                Assert.DoesNotContain("Error sending message", MasterOut.ToString());  // no reply sent to the client's bare address
            }
            finally
            {
                StopContainers();
            }
        }

        [Fact]
        public void FixedQueueProvisionsTheWorkerPastItsThresholdAndReleasesItWhenTheQueueEmpties()
        {
            WorkerId = "localhost-9093";  // the Id the mock pool gives first
            try
            {
                // Both thresholds are 1, so three tasks are enough for the queue to pass the
                // growth threshold, and all three tasks must still finish.
                Configuration configuration = StartContainersForClient(Algorithm("FixedQueueProvisioningAlgorithm",
                    "<Property name=\"GrowthThreshold\" value=\"1\" /><Property name=\"ShrinkThreshold\" value=\"1\" />"));
                Assert.Equal(3, RunTasks(configuration, 3));

                IProvisioningClient client = ProvisioningClient.GetClient(configuration);
                // Some request in the history must have succeeded with that worker as its first
                // resource.
                Assert.Contains(client.QueryRequests(null), r => r.Status == ProvisionRequestStatus.Succeeded && r.Resources[0] == WorkerId);
                // The release is asynchronous, so this polls up to 50 times, 100 ms apart, until
                // the service no longer knows the worker.
                for (int i = 0; i < 50 && client.QueryResource(WorkerId) != null; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Null(client.QueryResource(WorkerId));
            }
            finally
            {
                StopContainers();
            }
        }

        [Fact]
        public void TasksRunWhenProvisioningFailsAtOnce()
        {
            try
            {
                Func<string, string> queue = Algorithm("FixedQueueProvisioningAlgorithm", "<Property name=\"GrowthThreshold\" value=\"0\" />");
                // The regex cuts out the ResourcePools group: it matches non-greedily up to three
                // closing Group tags, and Singleline lets the dot span newlines. With the pool
                // removed and a growth threshold of 0, every task must still finish, and the
                // master's log must report the missing pool.
                Func<string, string> noPool = services => Regex.Replace(queue(services),
                    "<Group name=\"ResourcePools\">.*?</Group>\\s*</Group>\\s*</Group>", "", RegexOptions.Singleline);
                Assert.Equal(3, RunTasks(StartContainersForClient(noPool), 3));
                Assert.True(Logged(MasterOut, "There is no resource pool"), MasterOut.ToString());
            }
            finally
            {
                StopContainers();
            }
        }
    }

    /// <summary>
    /// The deadline provisioning algorithm driven as the scheduler service drives it.
    /// </summary>
    public class DeadlineProvisioningTests
    {
        /// <summary>
        /// Wires the algorithm into a scheduler context and records what it asks for: provision
        /// requests, released resource ids, and task assignments written as task@resource. Assigned
        /// is locked because TaskAssigned is raised from the algorithm's thread.
        /// </summary>
        private sealed class Context : SchedulerContextBase
        {
            public readonly List<ProvisionRequest> Requested = new List<ProvisionRequest>();
            public readonly List<string> Released = new List<string>(), Assigned = new List<string>();

            public Context(ISchedulingAlgorithm algorithm, ISchedulingHandler handler)
            {
                SchedulingHandler = handler;
                ResourceProvisionRequested += (s, e) => Requested.Add(e.ProvisionRequest);
                ResourceReleaseRequested += (s, e) => Released.AddRange(e.Resources);
                TaskAssigned += (s, e) => { lock (Assigned) { Assigned.Add(e.ScheduledTask.Id + "@" + e.Resource.Id); } };
                SchedulerAlgorithm = algorithm;
                // Started last, once the handlers and SchedulerAlgorithm are in place, so no event
                // it raises goes unrecorded. As a background thread it does not keep the test
                // process alive.
                new Thread(algorithm.Start) { IsBackground = true }.Start();
            }

            /// <summary>Answers the request with the resource, or refuses it when the id is null.</summary>
            public void Grant(ProvisionRequest request, string id)
            {
                // A null id gives a QuotaExceeded failure with no resources; any other id gives a
                // response naming that single resource.
                FireResourceProvisionProcessed(new ProvisionEventArgs(request, id == null
                    ? new ProvisionResponse(request.RequestId, ProvisionFailure.QuotaExceeded, null) : new ProvisionResponse(request.RequestId, new[] { id })));
            }

            public void Finish(string resource, string task) { FireTaskFinished(resource, task); }
            /// <summary>
            /// Abort passes a null resource.
            /// </summary>
            public void Abort(string task) { FireTaskAborted(null, task); }

            /// <summary>
            /// Polls up to 100 times, 50 ms apart (about 5 s), until there are n assignments, then
            /// returns a copy taken under the lock so later assignments do not change the caller's
            /// list.
            /// </summary>
            public List<string> Await(int n)
            {
                for (int i = 0; i < 100 && Assigned.Count < n; i++)
                {
                    Thread.Sleep(50);
                }
                lock (Assigned)
                {
                    return new List<string>(Assigned);
                }
            }
        }

        /// <summary>
        /// Every task belongs to application app, whose QoS the fake store returns.
        /// </summary>
        private static Task NewTask(string id)
        {
            return new Task(id) { ApplicationId = "app" };
        }

        private static Context Start(ISchedulingAlgorithm algorithm, QoS qos)
        {
            // The fake store answers GetQoS with the given QoS and every other call with null, and
            // the fake handler gives that store from its ApplicationStore getter.
            IApplicationStore store = SchedulingTests.Fake<IApplicationStore>.Create((method, args) => method == "GetQoS" ? qos : null);
            return new Context(algorithm, SchedulingTests.Fake<ISchedulingHandler>.Create((method, args) => method == "get_ApplicationStore" ? store : null));
        }

        [Fact]
        public void ApplicationMissingItsDeadlineGetsNodesAndKeepsThemWhileWorkRemains()
        {
            QoS qos = new QoS(DateTime.Now.AddMinutes(10), 0, 3);
            DeadlinePriorityProvisioningAlgorithm deadline = new DeadlinePriorityProvisioningAlgorithm();
            Context context = Start(deadline, qos);
            try
            {
                // An hour a task (the estimate before any has run) misses the deadline: one node
                // per unscheduled task is asked for.
                deadline.AddTasks(NewTask("t1"), NewTask("t2"), NewTask("t3"));
                Assert.Equal(2, context.Requested.Count);
                // Granting both requests and adding the resources lets the algorithm place t1 and
                // t2 in order, one per node.
                context.Grant(context.Requested[0], "p1");
                context.Grant(context.Requested[1], "p2");
                deadline.AddResources(new Resource("p1"), new Resource("p2"));
                Assert.Equal(new[] { "t1@p1", "t2@p2" }, context.Await(2));

                // Past the deadline both nodes are still needed: t3 runs on the node t1 leaves,
                // and a task aborted while queued releases nothing.
                qos.Deadline = DateTime.Now;
                context.Finish("p1", "t1");
                Assert.Equal("t3@p1", context.Await(3)[2]);
                deadline.AddTasks(NewTask("t4"));
                context.Abort("t4");
                Assert.Empty(context.Released);

                // Once no work remains, each node is released as its last task finishes: p2 first,
                // then p1.
                context.Finish("p2", "t2");
                context.Finish("p1", "t3");
                Assert.Equal(new[] { "p2", "p1" }, context.Released);
            }
            finally
            {
                deadline.Stop();
            }
        }

        [Fact]
        public void EnhancedDeadlineKeepsALoneNodeWhileWorkRemains()
        {
            EnhancedDeadlineAwareProvisioningAlgorithm enhanced = new EnhancedDeadlineAwareProvisioningAlgorithm();
            Context context = Start(enhanced, new QoS(DateTime.Now.AddMinutes(10), 0, 2));
            try
            {
                enhanced.AddTasks(NewTask("t1"), NewTask("t2"));
                Assert.Equal(2, context.Requested.Count);
                context.Grant(context.Requested[0], "p1");
                // The second request is refused, so only p1 exists, and t2 must wait for it.
                context.Grant(context.Requested[1], null);
                enhanced.AddResources(new Resource("p1"));
                Assert.Equal(new[] { "t1@p1" }, context.Await(1));

                context.Finish("p1", "t1");
                Assert.Equal("t2@p1", context.Await(2)[1]);
                // p1 is kept between its two tasks and released only after t2 finishes.
                Assert.Empty(context.Released);
                context.Finish("p1", "t2");
                Assert.Equal(new[] { "p1" }, context.Released);
            }
            finally
            {
                enhanced.Stop();
            }
        }
    }
}
