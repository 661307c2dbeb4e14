using System;
using System.Collections;
using System.Collections.Generic;

namespace Valdero.Runtime.Provisioning
{
	using Valdero.Provisioning;

	/// <summary>
	/// This is a defualt provision strategy which applies a trivial policy.
	/// </summary>
	public class DefaultProvisionStrategy : ProvisionStrategyBase
	{
		#region Constructor(s)

		/// <summary>
		/// Creates a new instance of the <see cref="DefaultProvisionStrategy"/> class.
		/// </summary>
		public DefaultProvisionStrategy()
		{
		}

		#endregion

		#region ProvisionStrategyBase Members

		/// <summary>
		/// This method selects the pool upon which the provision request for resources should
		/// be executed. The selction is performed in the set of pools defined within the pool
		/// manager.
		/// </summary>
		/// <param name="pools">The list of pools upon which the request should be applied.</param>
		/// <param name="request">A <see cref="ProvisionRequest"/> for which the pool should be selected.</param>
		/// <returns>An <see cref="IResourcePool"/> upon which the provisioning request should be executed.</returns>
		protected override IResourcePool DoSelect(IList<IResourcePool> pools, ProvisionRequest request)
		{
			// With no pool named, the first pool is chosen, and an empty list throws here.
			if (string.IsNullOrEmpty(request.Pool))
			{
				return pools[0];
			}
			else
			{
				foreach (IResourcePool pool in pools)
				{
					// Matching is by exact, case-sensitive name. An unknown name returns null
					// rather than falling back to the first pool.
					if (pool.Name.Equals(request.Pool))
					{
						return pool;
					}
				}

				return null;
			}
		}

		#endregion
	}
}
