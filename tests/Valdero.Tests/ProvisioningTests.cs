/*
 * Tests ResourcePoolManager against a mock pool, without the provisioning service around it. The
 * nested Manager builds a manager with one pool and initializes it with fixed container
 * properties. It turns the asynchronous ProvisionCompleted and ProvisionFailed events into a
 * blocking Provision call by collecting responses under a monitor. PushPool makes the mock pool
 * claim push mode and fail its second ping, so a test can watch when resources are reported
 * active, and one further test checks InstallMachines with no pool.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Valdero.PAL.Management.Model;
using Valdero.Provisioning;
using Valdero.Runtime.Provisioning;
using Valdero.Runtime.Provisioning.Mock;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// The resource pool manager serving provision and release requests from a mock pool, as the
    /// provisioning service uses it.
    /// </summary>
    public class ProvisioningTests
    {
        private sealed class Manager : IDisposable
        {
            private readonly List<ProvisionResponse> responses = new List<ProvisionResponse>();

            public Manager(int maximumSize, bool pushMode = false)
            {
                MockResourcePoolConfiguration configuration = new MockResourcePoolConfiguration();
                configuration.Name = "mock";
                configuration.MaximumSize = maximumSize;
                this.Pool = pushMode ? new PushPool(configuration) : new MockResourcePool(configuration);
                this.PoolManager = new ResourcePoolManager();
                this.PoolManager.ResourcePools.Add(this.Pool);
                this.PoolManager.Init(this.Properties);
                // Success and failure go to one handler, so responses holds every answer in the
                // order it arrived.
                this.PoolManager.ProvisionCompleted += this.OnResponse;
                this.PoolManager.ProvisionFailed += this.OnResponse;
            }

            /// <summary>
            /// Kept as a field so a test can call Init again with the same values.
            /// </summary>
            public readonly Dictionary<string, string> Properties = new Dictionary<string, string>
            {
                { "IndexServerUri", "tcp://127.0.0.1:9090/Valdero" }, { "ContainerIP", "127.0.0.1" }, { "ContainerPort", "9090" }
            };

            public MockResourcePool Pool { get; private set; }

            public int Responses
            {
                get { lock (responses) return responses.Count; }
            }

            public ResourcePoolManager PoolManager { get; private set; }

            private void OnResponse(object sender, ProvisionEventArgs e)
            {
                lock (responses)
                {
                    responses.Add(e.Response);
                    // PulseAll wakes a Provision call waiting on the same lock.
                    Monitor.PulseAll(responses);
                }
            }

            /// <summary>Asks for resources and waits for the asynchronous answer.</summary>
            public ProvisionResponse Provision(int resources)
            {
                ProvisionRequest request = new ProvisionRequest();
                request.Resources = resources;
                lock (responses)
                {
                    // The count is read and the request is sent while the lock is held, so a
                    // response raised before Wait is entered has to wait for the lock and cannot
                    // be missed. Monitor.Wait releases the lock while it waits, each wait lasts at
                    // most 10 s, and the first new response must belong to this request.
                    int seen = responses.Count;
                    PoolManager.Provision(request);
                    while (responses.Count == seen)
                    {
                        Assert.True(Monitor.Wait(responses, 10000), "no provision response");
                    }
                    Assert.Equal(request.RequestId, responses[seen].RequestId);
                    return responses[seen];
                }
            }

            public void Dispose()
            {
                PoolManager.Shutdown();
            }
        }

        /// <summary>A pool in push mode whose second resource answers from the second ping pass on.</summary>
        private sealed class PushPool : MockResourcePool
        {
            /// <summary>
            /// Counts pings across all resources with Interlocked, since pings may come from
            /// several threads; only the call that brings the count to 2 returns null.
            /// </summary>
            private int pings;

            public PushPool(MockResourcePoolConfiguration configuration) : base(configuration) { }

            public override bool SupportPushMode
            {
                get { return true; }
            }

            public override string PingResource(string resource)
            {
                return Interlocked.Increment(ref pings) == 2 ? null : base.PingResource(resource);
            }
        }

        /// <summary>
        /// Ids of the items the pool lists, in the order List gives them.
        /// </summary>
        private static List<string> ActiveIds(MockResourcePool pool)
        {
            return new List<ResourcePoolItem>(pool.List()).ConvertAll(delegate(ResourcePoolItem i) { return i.Id; });
        }

        [Fact]
        public void ManagerGrantsFromThePoolAndReleasedResourcesAreGrantedAgain()
        {
            using (Manager m = new Manager(3))
            {
                ProvisionResponse granted = m.Provision(2);
                Assert.Equal(ProvisionRequestStatus.Succeeded, granted.Status);
                Assert.Equal(2, granted.Resources.Length);
                Assert.Equal(granted.Resources, ActiveIds(m.Pool));

                // Releasing the first granted resource removes it from the pool's list, and the
                // next single request is granted that same id again.
                m.PoolManager.Release(new[] { granted.Resources[0] });
                Assert.Equal(new[] { granted.Resources[1] }, ActiveIds(m.Pool));

                ProvisionResponse again = m.Provision(1);
                Assert.Equal(ProvisionRequestStatus.Succeeded, again.Status);
                Assert.Equal(new[] { granted.Resources[0] }, again.Resources);
                Assert.Equal(2, ActiveIds(m.Pool).Count);

                // Started again, as the service does on a restart: one answer per request.
                m.PoolManager.Shutdown();
                m.PoolManager.Init(m.Properties);
                int seen = m.Responses;
                Assert.Equal(ProvisionRequestStatus.Succeeded, m.Provision(1).Status);
                // The pause gives any further response time to arrive before the count is checked,
                // and exactly one new response is expected.
                Thread.Sleep(300);
                Assert.Equal(seen + 1, m.Responses);
            }
        }

        [Fact]
        public void PushModeResourcesAreEachReportedActiveOnce()
        {
            using (Manager m = new Manager(2, true))
            {
                List<string> active = new List<string>();
                // The handler is attached before provisioning so no activation is missed, and a
                // lock guards the list because the event may come from other threads.
                m.PoolManager.ResourceActive += delegate(object sender, ResourceActiveEventArgs e)
                {
                    lock (active) active.Add(e.ResourceUri);
                };
                Assert.Equal(ProvisionRequestStatus.Succeeded, m.Provision(2).Status);
                int answered = 0;
                for (int i = 0; i < 450 && answered < 2; i++)
                {
                    Thread.Sleep(100);  // the second resource answers on the pass 30 s after the first
                    lock (active) answered = new HashSet<string>(active).Count;
                }
                // The number of distinct ids must be 2, and the raw count must also be 2, so
                // neither resource was reported twice.
                Assert.Equal(2, answered);
                Assert.Equal(2, active.Count);
            }
        }

        [Fact]
        public void InstallWithoutAPoolStillWritesTheMachinesDaemonSettings()
        {
            ConfigurationBase config = new ConfigurationBase();
            Machine machine = new Machine("127.0.0.1") { DaemonUri = "tcp://127.0.0.1:9000/daemon", IPMaster = "127.0.0.1" };

            ProvisionMachine.InstallMachines(new List<Machine> { machine }, null, config, "repository");

            Assert.Equal("tcp://127.0.0.1:9000/daemon", config.GetProperty("Daemon.IP"));
            Assert.Equal("127.0.0.1", config.GetProperty("Daemon.PublicIP"));
        }

        [Fact]
        public void RequestBeyondThePoolSizeFailsWithQuotaExceededAndThePoolStaysAvailable()
        {
            using (Manager m = new Manager(1))
            {
                // Two resources from a pool of one fails with QuotaExceeded and allocates nothing.
                ProvisionResponse refused = m.Provision(2);
                Assert.Equal(ProvisionRequestStatus.Failed, refused.Status);
                Assert.Equal(ProvisionFailure.QuotaExceeded, refused.Failure);
                // Polls up to 100 times, 10 ms apart, until the pool is available again.
                for (int i = 0; i < 100 && !m.Pool.Available(); i++)
                {
                    Thread.Sleep(10);  // the pool is busy until the handlers of its event return
                }
                Assert.True(m.Pool.Available());

                // One resource is granted, which fills the pool, so it is no longer available.
                Assert.Equal(ProvisionRequestStatus.Succeeded, m.Provision(1).Status);
                Assert.False(m.Pool.Available());
            }
        }
    }
}
