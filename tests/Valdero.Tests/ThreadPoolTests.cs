/*
 * Tests CustomThreadPool as a caller sees it: queued tasks get their parameters and never run more
 * than the limit at once, and a throwing task reports through its error handler while later tasks
 * still run. A task stopped before it starts must never run. Each Queue call takes a completion
 * handler and an error handler, and None is a typed null for the one a test does not use.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xunit;

namespace Valdero.Tests
{
    public class ThreadPoolTests
    {
        private static readonly EventHandler<ThreadTaskEventArgs> None = null;

        [Fact]
        public void Queue_RunsEveryTaskWithParameters_NeverAboveMaxThreads()
        {
            var pool = new CustomThreadPool(0, 2);
            var done = new CountdownEvent(6);
            var seen = new ConcurrentBag<int>();
            // The running counter rises and falls as bodies enter and leave. The peak is updated
            // under a lock because Math.Max followed by the store is not atomic.
            int running = 0, peak = 0;
            for (int i = 0; i < 6; i++)
                pool.Queue(p =>
                {
                    int now = Interlocked.Increment(ref running);
                    lock (seen) peak = Math.Max(peak, now);
                    // The 40 ms sleep keeps tasks overlapping, so a pool that ran a third task at
                    // once would push peak to 3.
                    Thread.Sleep(40);
                    seen.Add((int)p[0]);
                    Interlocked.Decrement(ref running);
                }, (s, e) => done.Signal(), None, i);
            Assert.True(done.Wait(10000));
            Assert.Equal(Enumerable.Range(0, 6), seen.OrderBy(x => x));
            Assert.InRange(peak, 1, 2);
        }

        [Fact]
        public void FailingTaskReportsError_StoppedPendingTaskNeverRuns()
        {
            // With the limit at one, the first task blocks on the gate and the other two stay
            // pending.
            var pool = new CustomThreadPool(0, 1);
            var gate = new ManualResetEvent(false);
            var last = new ManualResetEvent(false);
            Exception caught = null;
            int stoppedRan = 0;
            pool.Queue(p => { gate.WaitOne(); throw new InvalidOperationException("boom"); }, None, (s, e) => caught = e.Exception);
            ThreadTask stopped = pool.Queue(p => Interlocked.Increment(ref stoppedRan), None, None);
            pool.Queue(p => { }, (s, e) => last.Set(), None);
            // While the first task is blocked, CurrentThreads counts all three queued tasks,
            // including the pending ones.
            Assert.Equal(3, pool.CurrentThreads);
            pool.Stop(t => t.Id == stopped.Id);
            Assert.Equal(2, pool.CurrentThreads);
            // Opening the gate lets the first task throw. The last task's completion then shows
            // the pool went on serving.
            gate.Set();
            Assert.True(last.WaitOne(10000));           // pool kept serving after the failure
            // The error handler sets caught on a pool thread, so the test waits for it instead of
            // reading it once.
            Assert.True(SpinWait.SpinUntil(() => caught != null, 10000));
            Assert.Equal("boom", caught.Message);
            Assert.Equal(0, stoppedRan);
        }
    }
}
