/*
 * Carries the resource ids an algorithm asks to release; the caller's list is stored, not copied,
 * so later changes show through Resources.
 */
using System;
using System.Collections.Generic;

namespace Valdero.Scheduling.Event
{
    public class ReleaseResourcesArgs : EventArgs 
    {

        private List<string> resourceIds = new List<string>();

        public List<string> Resources
        {
            get { return resourceIds; }
        }
        public ReleaseResourcesArgs(List<string> resourceIds)
        {
            this.resourceIds = resourceIds;
        }
    }
}
