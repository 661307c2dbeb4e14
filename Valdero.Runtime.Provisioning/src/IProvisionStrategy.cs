using System;
using System.Collections.Generic;

using Valdero.Provisioning;

namespace Valdero.Runtime.Provisioning
{
    /// <summary>
    /// Defines an interface for creating provisioning strategies.
    /// </summary>
    public interface IProvisionStrategy
    {
        /// <summary>
        /// Initializes the strategy.
        /// </summary>
        /// <param name="properties">The initialization properties.</param>
        void Init(IDictionary<String, String> properties);

        /// <summary>
        /// Shotdowns the strategy.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Selects a pool suitable for fullfilling the provision request.
        /// </summary>
        /// <param name="pools">A list of pools.</param>
        /// <param name="request">The provision request.</param>
        /// <returns>The selected pool.</returns>
        IResourcePool Select(IList<IResourcePool> pools, ProvisionRequest request);

        /// <summary>
        /// Updates the strategy's statistics and data by using the response.
        /// </summary>
        /// <param name="response">A provision response.</param>
        void Update(ProvisionResponse response);
    }
}
