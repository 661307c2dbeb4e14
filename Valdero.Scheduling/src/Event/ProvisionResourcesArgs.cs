/*
 * Carries the ProvisionRequest that an algorithm raises through ProvisionResources, which
 * SchedulerContextBase re-raises unchanged as ResourceProvisionRequested.
 */
using System;

using Valdero.Provisioning;
using Valdero.Scheduling.Entity;

namespace Valdero.Scheduling.Event
{
    public class ProvisionResourcesArgs : EventArgs
    {
        private ProvisionRequest request;
        public ProvisionRequest ProvisionRequest
        {
            get { return request; }
        }
        public ProvisionResourcesArgs( ProvisionRequest request)
        { 
            this.request = request;
        }    
    }
}
