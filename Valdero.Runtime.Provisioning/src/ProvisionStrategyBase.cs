using System.Collections.Generic;
using System.Linq;


using Valdero.Provisioning;

namespace Valdero.Runtime.Provisioning
{
    /// <summary>
    /// The <see cref="ProvisionStrategyBase" /> class defines base functionalities
    /// that are common in provisioning strategies.
    /// </summary>
    public abstract class ProvisionStrategyBase : IProvisionStrategy
    {
        #region Fields.

        /// <summary>
        /// Synchronization object for synchronizing contended operations.
        /// </summary>
        protected object synchLock = new object();

        #endregion

        #region IProvisionStrategy Members

        /// <summary>
        /// Initializes the strategy with the specified properties.
        /// </summary>
        /// <param name="properties">A properties for configuring the strategy.</param>
        public void Init(IDictionary<string, string> properties)
        {
            // Init, Shutdown, Select and Update share one lock, so subclasses see their Do* hooks
            // called one at a time and need no locking of their own.
            lock (synchLock)
            {
                this.DoInit(properties);
            }
        }

        /// <summary>
        /// Shutdowns the strategy.
        /// </summary>
        public void Shutdown()
        {
            lock (synchLock)
            {
                this.DoShutdown();
            }
        }

        /// <summary>
        /// Selects a pool to be used for fulfilling the specified <see cref="request" />.
        /// </summary>
        /// <param name="pools">A list of pools.</param>
        /// <param name="request">A request for provision.</param>
        /// <returns>The selected pool or <see langword="null" /> if none is
        /// found to be suitable.</returns>
        public IResourcePool Select(IList<IResourcePool> pools, ProvisionRequest request)
        {
            // Selection runs under the same lock as Update, so a strategy never chooses a pool
            // while its statistics are half updated.
            lock (synchLock)
            {
                return this.DoSelect(pools, request);
            }
        }

        /// <summary>
        /// Updates the strategy statistics and data by using the provision response.
        /// </summary>
        /// <param name="response">A response from provisioning.</param>
        public void Update(ProvisionResponse response)
        {
            lock (synchLock)
            {
                this.DoUpdate(response);
            }
        }

        #endregion

        #region Abstract and virtual members.

        /// <summary>
        /// Selects a pool suitable for the provision request.
        /// </summary>
        /// <param name="pools">A list of pools.</param>
        /// <param name="request">The provision request.</param>
        /// <returns>The selected pool or <see langword="null" /> if no suitable
        /// pool is found.</returns>
        protected abstract IResourcePool DoSelect(IList<IResourcePool> pools,
            ProvisionRequest request);

        /// <summary>
        /// Initializes the strategy.
        /// </summary>
        /// <param name="properties">The configuration for the strategy.</param>
        protected virtual void DoInit(IDictionary<string, string> properties)
        {
        }

        /// <summary>
        /// Shutdowns the strategy.
        /// </summary>
        protected virtual void DoShutdown()
        {
        }

        /// <summary>
        /// Updates the strategy internal statistics and data.
        /// </summary>
        /// <param name="response">A provision response.</param>
        protected virtual void DoUpdate(ProvisionResponse response)
        {
        }

        #endregion
    }
}
