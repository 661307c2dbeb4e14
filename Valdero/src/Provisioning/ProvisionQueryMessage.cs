using System;
using System.Collections.Generic;

namespace Valdero.Provisioning
{
    /// <summary>
    /// This message class is employed for querying the provisioning service
    /// about information on resources. Information can be related to pools, resources
    /// or provisioning requests.
    /// </summary>
    [Serializable]
    public class ProvisionQueryMessage : ProvisionMessage
    {
        #region Properties
        
        /// <summary>
        /// Gets the list of item identifiers subject of the query (pool names, resources ids, request ids)
        /// </summary>
        public string[] Identifiers
        {
            get { return ids; }
        }

        /// <summary>
        /// Gets the value of the method this query is for.
        /// </summary>
        public ProvisionQueryMethod Method
        {
            get { return method; }
        }
        
        #endregion

        /// <summary>
        /// Initializes a new instace of this message class.
        /// </summary>
        /// <param name="method">designates if the query is for: pools, resources, provisioning requests</param>
        /// <param name="identifiers">a list of pool names, resource identifiers or provisioning request identifiers</param>
        public ProvisionQueryMessage(ProvisionQueryMethod method, IEnumerable<String> identifiers)
        {
            // The method decides how the identifiers are read: as pool names, resource ids or
            // request ids.
            this.method = method;

            // create a list if the parameter is not null
            ids = this.GetArray(identifiers);
        }

        /// <summary>
        /// Converts the specified IEnumerated instance to an array of string. It handles
        /// some specific cases in order to avoid copies of data.
        /// </summary>
        /// <param name="identifiers">an instance of IEnumerated interface </param>
        /// <returns>the resulting array of string or null of the specified parameter is null</returns>
        private string[] GetArray(IEnumerable<string> identifiers)
        {
            string[] ids = null;

            if (identifiers != null)
            {
                // An array is shared rather than copied, so later changes to the caller's array
                // are visible through Identifiers.
                if (identifiers is string[])
                {
                    ids = identifiers as string[];
                }
                else if (identifiers is System.Collections.Generic.ICollection<string>)
                {
                    // we cache the cast for efficiency
                    ICollection<string> collection = identifiers as ICollection<string>;

                    // create the array
                    ids = new string[collection.Count];

                    // copy the collection in the array
                    collection.CopyTo(ids, 0);
                }
                else
                {
                    // Plain enumerables are buffered first because their length is unknown; for
                    // example a lazy sequence of three ids becomes a three-element array.
                    List<string> idlist = new List<string>();

                    // copy all values in a list
                    foreach (string identifier in identifiers)
                    {
                        idlist.Add(identifier);
                    }

                    ids = idlist.ToArray();
                }
            }

            // Null input yields null, not an empty array; for the Pool method that distinguishes
            // listing pools from querying pools.
            return ids;
        }

        private string[] ids;
        protected ProvisionQueryMethod method;
    }
}
