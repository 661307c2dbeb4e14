/*
 * Keeps a pool of connected resources that still have free slots, ordered with the fastest CPU
 * clock rate first, and hands that ordered pool with the next queued task to the base scheduling
 * step. Every change to the pool and every scheduling pass runs under synchLock, bracketed by the
 * DebugUtil lock token calls.
 */
using System;
using System.Collections.Generic;

using Valdero.Scheduling;
using Valdero.Scheduling.Entity;

namespace Valdero.Scheduling.Algorithms.Independent
{
    public class ClockRatePriority : AlgorithmBase
    {
        /// <summary>
        /// Re-sorted by CPUclockRate, highest first, after each add, so the head of the list is the
        /// fastest free resource.
        /// </summary>
        private List<Resource> _freeResources = new List<Resource>();

        protected override void AddFreeResource(Resource r)
        {
            lock (synchLock)
            {
                int lockToken = DebugUtil.EnterLock();
                if (r.IsConnected && r.FreeSlots > 0)
                {
                    // Removing before adding keeps a resource listed only once, even when it is
                    // reported free twice.
                    _freeResources.Remove(r);
                    _freeResources.Add(r);
                    // List.Sort is not stable, so resources with equal clock rates may swap places
                    // on any add.
                    _freeResources.Sort(new Comparison<Resource>(ResourceCompare));
                } 
                DebugUtil.ExitLock(lockToken);
            }
        }

        protected override void RemoveFreeResource(Resource r)
        {
            lock (synchLock)
            {
                int lockToken = DebugUtil.EnterLock();
                _freeResources.Remove(r);
                DebugUtil.ExitLock(lockToken);
            }
        }

        protected override bool HaveFreeResources()
        {
            return (_freeResources.Count > 0);
        }

        protected override void Schedule()
        {
            lock (synchLock)
            {
                int lockToken = DebugUtil.EnterLock();
                if (_freeResources.Count > 0 && TasksInQueue > 0)
                {
                    StartScheduleTask(_freeResources.AsReadOnly(), GetNextTask());
                }
                else
                {
                    // When either the pool or the task queue is empty, canSchedule is reset
                    // instead of starting a task.
                    canSchedule.Reset();
                }
                DebugUtil.ExitLock(lockToken);
            }
        }

        /// <summary>
        /// Reverses the usual ordering so that faster resources sort first: rates of 3000 and 2000
        /// give -1, which puts the 3000 resource ahead, and equal rates give 0.
        /// </summary>
        private int ResourceCompare(Resource first, Resource second)
        {
            if (first.CPUclockRate > second.CPUclockRate)
                return -1;
            else if (first.CPUclockRate < second.CPUclockRate)
                return 1;
            else
                return 0;
        }
    }
}
