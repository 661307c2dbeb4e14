/*
 * Builds a scheduler Resource from a NodeInfo by asking the node, through MessageDispatcher, how
 * many slots it has free; a null node gives null.
 */
using System;
using System.Collections.Generic;

using Valdero.Provisioning;
using Valdero.Runtime;
using Valdero.Scheduling.Entity;

namespace Valdero.Scheduling.Utils
{
    public static class SchedulingHelper
    {

        public static Resource CreateResource(NodeInfo node)
        {
            Resource r = null;
            if (node != null)
            {
                // The clock rate is MaxCpuSpeed times 1000, truncated to int; for example, 2.5
                // gives 2500.
                int mips = (int) (node.MaxCpuSpeed * 1000);
                ResourceQueryMessage qm = new ResourceQueryMessage(String.Empty);
                Message response = MessageDispatcher.SendMessage("localhost", node.Uri.ToString(), qm);
                // A ResourceReplyMessage supplies the free slots, with node.Queue as capacity; any
                // other reply, including null, sets both values to node.Queue.
                if (response is ResourceReplyMessage)
                {
                    ResourceReplyMessage r2 = (ResourceReplyMessage) response;
                    r = new Resource(node.Id, r2.Resources, node.Queue, mips);
                    // CostPerHour ignores negative costs and leaves the rate at 0.
                    r.CostPerHour = node.Cost;
                }
                else
                {
                    r = new Resource(node.Id, node.Queue, node.Queue, mips);
                    r.CostPerHour = node.Cost;
                }
                r.IsConnected = node.Connected;
                // The Groups setter ignores null, so the resource then keeps its empty group
                // array.
                r.Groups = node.Groups;
            }
            return r;
        }
    }
}
