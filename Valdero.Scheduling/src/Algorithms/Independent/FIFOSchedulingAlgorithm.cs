/*
 * Keeps connected resources with free slots in the order they last became free, and passes that
 * list with the next queued task to the base scheduling step. When either the list or the queue is
 * empty, it resets canSchedule instead. List changes and scheduling passes share synchLock.
 */
using System.Collections.Generic;

using Valdero.Scheduling;
using Valdero.Scheduling.Entity;

namespace Valdero.Scheduling.Algorithms.Independent
{
    public class FIFOSchedulingAlgorithm : AlgorithmBase
    {
        private List<Resource> _freeList = new List<Resource>();

        protected override void AddFreeResource(Resource r)
        {
            lock (synchLock)
            {
                int lockToken = DebugUtil.EnterLock();
                // A disconnected or full resource is ignored here, but if it is already listed it
                // stays in the list.
                if (r.IsConnected && r.FreeSlots > 0)
                {
                    // Remove and then Add moves an already listed resource to the tail instead of
                    // listing it twice.
                    _freeList.Remove(r);
                    _freeList.Add(r);
                    
                }
                DebugUtil.ExitLock(lockToken);
            }
            
        }

        protected override void RemoveFreeResource(Resource r)
        {
            lock (synchLock)
            {
                int lockToken = DebugUtil.EnterLock();
                _freeList.Remove(r);
                DebugUtil.ExitLock(lockToken);
            }
        }

        protected override bool HaveFreeResources()
        {
            return (_freeList.Count > 0);
        }

        protected override void Schedule()
        {

            lock (synchLock)
            {
                int lockToken = DebugUtil.EnterLock();
                if (_freeList.Count > 0 && TasksInQueue > 0)
                {
                    // The list goes out as a read-only wrapper, so the base step sees the current
                    // order but cannot change it.
                    StartScheduleTask(_freeList.AsReadOnly(),GetNextTask());
                }
                else
                {
                    canSchedule.Reset();
                }
                DebugUtil.ExitLock(lockToken);
            }
        }
    }
}
