using System;

namespace Valdero.Entity
{
    /// <summary>
    /// Event data carrying one work unit. The constraint keeps W a WorkUnit, so handlers get the
    /// concrete type without casting.
    /// </summary>
    public class WorkUnitEventArgs<W> : EventArgs where W : WorkUnit
    {
        protected W workUnit;

        public W WorkUnit
        {
            get
            {
                return workUnit;
            }
        }

        public WorkUnitEventArgs(W workUnit)
        {
            this.workUnit = workUnit;
        }
    }

    /// <summary>
    /// This class is used as event argument for events triggered by a change of 
    /// execution state.
    /// </summary>
    public class WorkUnitStateEventArgs<W> : WorkUnitEventArgs<W>
        where W : WorkUnit
    {
        /// <summary>
        /// This holds the state passed to the constructor. It can differ from the unit's own State
        /// if the unit changes later.
        /// </summary>
        protected WorkUnitState state;

        public WorkUnitState State
        {
            get
            {
                return state;
            }
        }

        public WorkUnitStateEventArgs(W unit, WorkUnitState state) : base(unit)
        {
            this.state = state;
        }
    }
}
