/*
 * Tests the independent scheduling algorithms with no network. FIFO order and slot reuse are
 * checked, along with requeueing after a failure and waiting out a disconnection, clock-rate
 * ordering, and fixed priorities with and without immediate preemption. A QoS budget that limits
 * which resources an application may use is checked as well. Fake<T> builds interface proxies from
 * a callback on the method name, so the QoS algorithm can reach an application store. Await
 * snapshots the assignments as "task@resource", with "!task" added for a displaced one. Tests
 * check that no extra assignment arrives by sleeping and then counting again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Valdero.Entity;
using Valdero.Persistence;
using Valdero.Scheduling;
using Valdero.Scheduling.Algorithms.Independent;
using Valdero.Scheduling.Entity;
using Valdero.Scheduling.Event;
using Valdero.Scheduling.Runtime;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// Scheduling algorithms driven as the scheduler service drives them: bound to a
    /// SchedulerContextBase, fed resources and tasks, their loop on its own thread, assignments
    /// read from the context's TaskAssigned event and outcomes reported through its Fire methods.
    /// </summary>
    public class SchedulingTests
    {
        /// <summary>
        /// The scheduler side of the test: records assignments and, like the scheduler service,
        /// reports a preempted task as failed (preempted) when an assignment names one.
        /// </summary>
        private sealed class Scheduler : SchedulerContextBase, IDisposable
        {
            /// <summary>
            /// Assignment strings in the order they were raised; also the monitor Await waits on.
            /// </summary>
            private readonly List<string> assigned = new List<string>();
            private readonly ISchedulingAlgorithm algorithm;

            public Scheduler(ISchedulingAlgorithm algorithm, ISchedulingHandler handler = null)
            {
                this.SchedulingHandler = handler;
                this.TaskAssigned += OnAssigned;
                this.algorithm = algorithm;
                this.SchedulerAlgorithm = algorithm;
                new Thread(algorithm.Start) { IsBackground = true }.Start();
            }

            private void OnAssigned(object sender, SchedulingEventArgs e)
            {
                // The displaced task is reported failed as preempted before the assignment is
                // recorded, so the algorithm can queue it again.
                if (e.PreemptableTask != null)
                {
                    FireTaskFailed(e.Resource.Id, e.PreemptableTask, true);
                }
                lock (assigned)
                {
                    assigned.Add(e.ScheduledTask.Id + "@" + e.Resource.Id + (e.PreemptableTask != null ? "!" + e.PreemptableTask : ""));
                    Monitor.PulseAll(assigned);
                }
            }

            /// <summary>Waits until n assignments are seen and returns them in order.</summary>
            public List<string> Await(int n)
            {
                lock (assigned)
                {
                    // Waits in 100 ms slices for at most 10 s in total, so it returns even without
                    // a pulse; the result may hold fewer than n.
                    DateTime end = DateTime.Now.AddSeconds(10);
                    while (assigned.Count < n && DateTime.Now < end)
                    {
                        Monitor.Wait(assigned, 100);
                    }
                    return new List<string>(assigned);
                }
            }

            public void Finish(string resource, string task) { FireTaskFinished(resource, task); }
            public void Fail(string resource, string task) { FireTaskFailed(resource, task); }
            public void Disconnect(string resource) { FireResourceDisconnected(resource); }
            public void Reconnect(string resource) { FireResourceReConnected(resource); }
            /// <summary>
            /// Stops the algorithm's background loop at the end of each using block.
            /// </summary>
            public void Dispose() { algorithm.Stop(); }
        }

        /// <summary>
        /// Answers the interface calls the QoS algorithm makes: the handler's ApplicationStore
        /// and the store's GetQoS/UpdateQoS.
        /// </summary>
        internal sealed class Fake<T> : RealProxy
        {
            private readonly Func<string, object[], object> answer;

            /// <summary>
            /// Passing typeof(T) makes the transparent proxy implement interface T.
            /// </summary>
            private Fake(Func<string, object[], object> answer) : base(typeof(T)) { this.answer = answer; }

            public static T Create(Func<string, object[], object> answer) { return (T)new Fake<T>(answer).GetTransparentProxy(); }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                // Every call, including property getters named get_X, goes to answer with its name
                // and arguments; the value returned becomes the call's result, with no out
                // arguments.
                return new ReturnMessage(answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }

        private static Task NewTask(string id, Priority priority = Priority.Normal, bool preemptable = false, string app = "app")
        {
            return new Task(id) { ApplicationId = app, Priority = priority, Preemptable = preemptable };
        }

        [Fact]
        public void FifoAssignsInArrivalOrderAndReusesTheSlotFreedByAFinishedTask()
        {
            FIFOSchedulingAlgorithm fifo = new FIFOSchedulingAlgorithm();
            using (Scheduler s = new Scheduler(fifo))
            {
                fifo.AddResources(new Resource("n1"));
                fifo.AddTasks(NewTask("a"), NewTask("b"), NewTask("c"));
                // Only a runs at first; the 100 ms pause and the single entry show that b and c
                // wait for n1.
                Assert.Equal(new[] { "a@n1" }, s.Await(1));
                Thread.Sleep(100);
                Assert.Single(s.Await(1));

                s.Finish("n1", "a");
                // Finishing a frees n1, and b takes it, then c after b.
                Assert.Equal("b@n1", s.Await(2)[1]);
                s.Finish("n1", "b");
                Assert.Equal("c@n1", s.Await(3)[2]);
            }
        }

        [Fact]
        public void FailedTaskIsQueuedAgainAndDisconnectedResourceWaitsForReconnection()
        {
            FIFOSchedulingAlgorithm fifo = new FIFOSchedulingAlgorithm();
            using (Scheduler s = new Scheduler(fifo))
            {
                fifo.AddResources(new Resource("n1"));
                fifo.AddTasks(NewTask("a"));
                s.Await(1);

                s.Disconnect("n1");
                // a fails while n1 is disconnected, so it is queued again but not assigned until
                // n1 reconnects.
                s.Fail("n1", "a");
                Thread.Sleep(200);
                Assert.Single(s.Await(1));

                s.Reconnect("n1");
                // The requeued a goes back to n1 after reconnection, giving two assignments of a.
                Assert.Equal(new[] { "a@n1", "a@n1" }, s.Await(2));
            }
        }

        [Fact]
        public void ClockRatePriorityOffersTheFastestFreeResourceFirst()
        {
            ClockRatePriority clock = new ClockRatePriority();
            using (Scheduler s = new Scheduler(clock))
            {
                // Resources rank by their second constructor value, 3000, then 2000, then 1000,
                // and tasks take them in that order.
                clock.AddResources(new Resource("slow", 1000), new Resource("fast", 3000), new Resource("mid", 2000));
                clock.AddTasks(NewTask("t1"), NewTask("t2"), NewTask("t3"));
                Assert.Equal(new[] { "t1@fast", "t2@mid", "t3@slow" }, s.Await(3));
            }
        }

        [Fact]
        public void FixedPriorityRunsHigherPrioritiesFirst()
        {
            FixedPriorityPreemptionAlgorithm fixedPriority = new FixedPriorityPreemptionAlgorithm();
            using (Scheduler s = new Scheduler(fixedPriority))
            {
                fixedPriority.AddResources(new Resource("n1"));
                // first occupies n1, so the three later tasks queue together and are ranked by
                // priority.
                fixedPriority.AddTasks(NewTask("first"));
                s.Await(1);
                fixedPriority.AddTasks(NewTask("low", Priority.Low), NewTask("critical", Priority.Critical), NewTask("normal", Priority.Normal));

                s.Finish("n1", "first");
                Assert.Equal("critical@n1", s.Await(2)[1]);
                s.Finish("n1", "critical");
                Assert.Equal("normal@n1", s.Await(3)[2]);
                s.Finish("n1", "normal");
                Assert.Equal("low@n1", s.Await(4)[3]);
            }
        }

        [Fact]
        public void ImmediatePreemptionDisplacesALowerPreemptableTaskWhichRunsAgainLater()
        {
            FixedPriorityPreemptionAlgorithm fixedPriority = new FixedPriorityPreemptionAlgorithm();
            fixedPriority.PreemptionStrategy = PreemptionPolicy.Immediate;
            using (Scheduler s = new Scheduler(fixedPriority))
            {
                fixedPriority.AddResources(new Resource("n1"));
                fixedPriority.AddTasks(NewTask("low", Priority.Low, preemptable: true));
                s.Await(1);

                fixedPriority.AddTasks(NewTask("critical", Priority.Critical));
                // The "!low" suffix shows that critical displaced the preemptable low task.
                Assert.Equal("critical@n1!low", s.Await(2)[1]);
                Thread.Sleep(100);
                // No further assignment follows within 100 ms: low waits while critical runs.
                Assert.Equal(2, s.Await(2).Count);

                s.Finish("n1", "critical");
                // low was queued again after its preemption and runs once critical finishes.
                Assert.Equal("low@n1", s.Await(3)[2]);
            }
        }

        [Fact]
        public void QoSBasedKeepsAnApplicationOnResourcesItsBudgetAffords()
        {
            // Budget 10 for 4 units: once the first has run, about 3.3 per unit is left for the
            // other 3, so only the resource costing 1 an hour is affordable; the one costing 5
            // stays unused even when free.
            QoS qos = new QoS(DateTime.Now.AddHours(1), 10, 4);
            qos.OptimizationStrategy = OptimizationStrategy.OptimizeCost;
            IApplicationStore store = Fake<IApplicationStore>.Create(delegate(string method, object[] args)
            {
                if (method == "UpdateQoS")
                {
                    // UpdateQoS replaces qos with the value the algorithm passes, so the next
                    // GetQoS sees its update.
                    qos = (QoS)args[1];
                }
                return method == "GetQoS" ? qos : null;
            });
            ISchedulingHandler handler = Fake<ISchedulingHandler>.Create(delegate(string method, object[] args)
            {
                return method == "get_ApplicationStore" ? store : null;
            });

            QoSBasedSchedulingAlgorithm qosBased = new QoSBasedSchedulingAlgorithm();
            using (Scheduler s = new Scheduler(qosBased, handler))
            {
                Resource dear = new Resource("dear") { CostPerHour = 5 };
                Resource cheap = new Resource("cheap") { CostPerHour = 1 };
                qosBased.AddResources(dear, cheap);
                qosBased.AddTasks(NewTask("u1"), NewTask("u2"));
                // u1 goes to cheap although dear is free too, and u2 waits for cheap.
                Assert.Equal(new[] { "u1@cheap" }, s.Await(1));
                Thread.Sleep(50);
                s.Finish("cheap", "u1");

                Assert.Equal("u2@cheap", s.Await(2)[1]);
                qosBased.AddTasks(NewTask("u3"));
                Thread.Sleep(200);
                // u3 is not sent to dear even though dear is free while u2 runs on cheap.
                Assert.Equal(2, s.Await(2).Count);

                s.Finish("cheap", "u2");
                // u3 runs only once cheap is freed.
                Assert.Equal("u3@cheap", s.Await(3)[2]);
            }
        }
    }
}
