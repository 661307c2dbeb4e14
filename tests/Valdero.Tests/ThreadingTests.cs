using System;
using System.Threading;
using Valdero.Entity;
using Valdero.Threading;
using Xunit;

namespace Valdero.Tests
{
    public class ThreadingTests
    {
        [Serializable]
        private class Work
        {
            public int Result;

            public void Run()
            {
                Result = 42;
            }
        }

        [Fact]
        public void UnstartedThread_IsNotAlive_AndStartGoesToTheScheduler()
        {
            Configuration configuration = new Configuration();
            // Nothing listens there, so the submission itself fails.
            configuration.SchedulerUri = new Uri("tcp://127.0.0.1:1/Valdero");
            ValderoApplication<ValderoThread, ThreadManager> app =
                new ValderoApplication<ValderoThread, ThreadManager>("threads", configuration);
            ValderoThread thread = new ValderoThread(new Work().Run, app);

            Assert.False(thread.IsAlive);
            Assert.Throws<ThreadStateException>(() => thread.Join());

            Exception error = Record.Exception(() => thread.Start());

            Assert.IsType<CommunicationException>(error);
            Assert.False(thread.IsAlive);
        }
    }
}
