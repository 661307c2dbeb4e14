using System;
using System.Collections.Generic;
using System.Linq;

using Valdero.Provisioning;

namespace Valdero.Runtime.Provisioning
{
    /// <summary>
    /// Picks the pool with the lowest numeric Order among those reporting Available(); unavailable
    /// pools are dropped and the search repeats on the rest.
    /// </summary>
    public class OrderProvisionStrategy : ProvisionStrategyBase
    {

        protected override IResourcePool DoSelect(IList<IResourcePool> pools, ProvisionRequest request)
        {
            IResourcePool smallest = null;
            IList<IResourcePool> selected_pools = new List<IResourcePool>(pools);
            string avMsg = "";
            // An empty list makes SmallOrder throw on pools[0]. When every pool is unavailable,
            // the last one dropped is returned, and its own Provision answers the request
            // (QuotaExceeded when it is full).
            while (smallest == null || selected_pools.Count > 0)
            {
                smallest = SmallOrder(selected_pools);
                avMsg += "small:" + smallest.Name + ":available:" + smallest.Available();
                if (smallest.Available())
                    return smallest;
                else
                    selected_pools.Remove(smallest);
            }
            if (smallest == null)
                throw new Exception("No pools availables:" + avMsg);
            return smallest;
        }


        IResourcePool SmallOrder(IList<IResourcePool> pools)
        {
            IResourcePool smallest = pools[0];
            foreach (IResourcePool ip in pools)
            {
                // Order is parsed as an integer, so a non-numeric Order throws here; with "<="
                // ties go to the pool listed last.
                if (Convert.ToInt32(ip.Order) <= Convert.ToInt32(smallest.Order))
                    smallest = ip;
            }
            return smallest;
        }
    }
}
