/*
 * Tests reservations end to end. ContainerTest starts a master and a worker with a queue of 2, and
 * Reserve books slots on the worker through the reservation client. Run submits Nap units, tagged
 * with reservation ids, in two batches and collects each unit's outcome with the Nap it ran. Each
 * Nap records its own start and end times, which the tests compare to check that units sharing a
 * reservation did not overlap. One test loads stub services files for both nodes; the other adds
 * the reservation and allocation services to the default files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Valdero.Entity;
using Valdero.Reservation;
using Valdero.Tasks;
using Xunit;

namespace Valdero.Tests
{
    /// <summary>
    /// Units submitted with a reservation made through the client of the master's reservation
    /// service, against containers whose worker has two slots and an allocation service.
    /// </summary>
    public class ReservationTests : ContainerTest
    {
        /// <summary>
        /// Serializable so the unit can be sent to the worker; the times it sets are read back from
        /// the finished unit's UserTask.
        /// </summary>
        [Serializable]
        public class Nap : ITask
        {
            public int Millis;
            public DateTime Start, End;

            public void Execute()
            {
                Start = DateTime.Now;
                Thread.Sleep(Millis);
                End = DateTime.Now;
            }
        }

        private static ValderoTask Unit(string reservationId, int millis)
        {
            ValderoTask task = new ValderoTask(new Nap { Millis = millis });
            task.ReservationId = reservationId;
            return task;
        }

        /// <summary>
        /// Reserves slots of the given lengths on the worker from now, once the worker has joined.
        /// </summary>
        private static string[] Reserve(Configuration configuration, params int[] seconds)
        {
            // Getting the client or reserving may throw until the worker has joined. Each slot is
            // retried every 500 ms, and i counts attempts across all slots. Exceptions are
            // swallowed only while i < 60, so later ones propagate, and a slot still null at i >=
            // 60 is skipped. For example, if the worker joins on the fourth attempt, ids[0] is
            // filled at i = 3.
            IReservationClient client = null;
            string[] ids = new string[seconds.Length];
            for (int i = 0, n = 0; n < ids.Length; i++)
            {
                try
                {
                    // Once a client is made, it is reused for later attempts and slots.
                    client = client ?? ReservationClient.GetClient(configuration);
                    // Each slot starts now on the node named "worker" and lasts the given number
                    // of seconds.
                    ids[n] = client.Reserve(new VirtualSlot("worker", new TimeSlot(DateTime.Now, TimeSpan.FromSeconds(seconds[n])))).ReservationId;
                }
                catch (Exception) when (i < 60)
                {
                }
                if (ids[n] != null || i >= 60)
                {
                    n++;
                }
                else
                {
                    Thread.Sleep(500);
                }
            }
            return ids;
        }

        /// <summary>
        /// Submits the first units, the others 1.5 s later, and gives each unit's outcome and
        /// task once all have ended.
        /// </summary>
        private static Dictionary<string, Tuple<string, Nap>> Run(Configuration configuration, ValderoTask[] first, params ValderoTask[] later)
        {
            ValderoApplication<ValderoTask, TaskManager> app = new ValderoApplication<ValderoTask, TaskManager>("reservations", configuration);
            Dictionary<string, Tuple<string, Nap>> outcomes = new Dictionary<string, Tuple<string, Nap>>();
            // Outcomes are keyed by unit id and written under a lock because the events may come
            // from other threads; UserTask as Nap gives null for any other task type.
            Action<string, ValderoTask> end = (outcome, task) => { lock (outcomes) { outcomes[task.Id] = Tuple.Create(outcome, task.UserTask as Nap); } };
            app.WorkUnitFinished += (s, e) => end("finished", e.WorkUnit);
            app.WorkUnitFailed += (s, e) => end("failed", e.WorkUnit);
            app.WorkUnitAborted += (s, e) => end("aborted", e.WorkUnit);
            Array.ForEach(first, app.ExecuteWorkUnit);
            // The 1.5 s pause lets the first batch start before the later units arrive.
            Thread.Sleep(1500);
            Array.ForEach(later, app.ExecuteWorkUnit);
            // Waits up to 1200 × 100 ms, about 120 s, for every unit to end in any outcome.
            for (int i = 0; i < 1200 && outcomes.Count < first.Length + later.Length; i++)
            {
                Thread.Sleep(100);
            }
            app.StopExecution();
            return outcomes;
        }

        private static string Reservations(string node)
        {
            // Root comes from ContainerTest; the file for each node is read from the stubs tree.
            return File.ReadAllText(Path.Combine(Root, "stubs", "ValderoHost", "reservations", node + ".services.xml"));
        }

        [Fact]
        public void ReservationAwareAlgorithmRunsReservedUnitsInTurnFailsThemAfterTheWindowAndBackfillsOthers()
        {
            try
            {
                // The lambdas ignore the default services text s and return the stub file whole
                // for the master and the worker.
                Configuration configuration = StartContainersForClient(s => Reservations("master"), s => Reservations("worker"), "<Queue>2</Queue>");
                // The 60 s reservation stays open through the test, while the 1 s one has closed
                // by the time the later units arrive 1.5 s on.
                string[] ids = Reserve(configuration, 60, 1);
                string open = ids[0], closing = ids[1];
                // first holds the open reservation for 3 s, so second, which shares it and arrives
                // 1.5 s later, must wait; free carries no reservation and can use the worker's
                // other slot.
                ValderoTask first = Unit(open, 3000), second = Unit(open, 500), late = Unit(closing, 500), free = Unit(null, 500);

                Dictionary<string, Tuple<string, Nap>> outcomes = Run(configuration, new[] { first }, second, late, free);

                string log = String.Join(", ", outcomes.Values) + "\n" + MasterOut + WorkerOut;
                Assert.True(outcomes.Count == 4, log);
                Assert.Equal("finished", outcomes[first.Id].Item1);
                Assert.Equal("finished", outcomes[second.Id].Item1);
                Assert.Equal("finished", outcomes[free.Id].Item1);
                // late names the reservation whose 1 s window has passed, so it fails rather than
                // runs.
                Assert.Equal("failed", outcomes[late.Id].Item1);
                // Units sharing a reservation run in turn: second starts only after first ends.
                Assert.True(outcomes[second.Id].Item2.Start >= outcomes[first.Id].Item2.End, log);
            }
            finally
            {
                StopContainers();
            }
        }

        /// <summary>
        /// The first-in-first-out algorithm sends both units at once: the worker refuses the one
        /// that finds the reserved slot taken, and the scheduler sends it again until it runs.
        /// </summary>
        [Fact]
        public void WorkerRefusesAReservedUnitWhileItsSlotIsTakenAndTheSchedulerSendsItAgain()
        {
            // Inserts a service group of the named type, from the Valdero.Reservation assembly,
            // right after the opening tag of the Services group.
            Func<string, string, string> host = (services, name) => services.Replace("<Group name=\"Services\">", "<Group name=\"Services\">"
                + "<Group name=\"" + name + "\"><Property name=\"Type\" value=\"Valdero.Reservation." + name + ", Valdero.Reservation\" /></Group>");
            try
            {
                // The master hosts ReservationService and the worker hosts AllocationService,
                // while the scheduler keeps its default algorithm.
                Configuration configuration = StartContainersForClient(s => host(s, "ReservationService"), s => host(s, "AllocationService"), "<Queue>2</Queue>");
                string open = Reserve(configuration, 60)[0];
                ValderoTask first = Unit(open, 2000), second = Unit(open, 500);

                // Both units go in the first batch; the later batch is empty.
                Dictionary<string, Tuple<string, Nap>> outcomes = Run(configuration, new[] { first, second });

                Assert.True(outcomes.Count == 2 && outcomes[first.Id].Item1 == "finished" && outcomes[second.Id].Item1 == "finished",
                    String.Join(", ", outcomes.Values) + "\n" + MasterOut + WorkerOut);
                Nap one = outcomes[first.Id].Item2, two = outcomes[second.Id].Item2;
                // Either may run first, but their run times must not overlap.
                Assert.True(two.Start >= one.End || one.Start >= two.End);
            }
            finally
            {
                StopContainers();
            }
        }
    }
}
