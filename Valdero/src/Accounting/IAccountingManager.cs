using System;

using System.Collections.Generic;
using Valdero.Entity;
using Valdero.Security;

namespace Valdero.Accounting
{
    /// <summary>
    /// This interface represents the accounting manager. It allows to publish and
    /// query accountable entities. <see cref="Valdero.Accounting.QueryMode"/>
    /// </summary>
    public interface IAccountingManager
    {
        ServiceAddress ServiceAddress
        {
            get;
        }

        /// <summary>
        /// Entities whose type has no processor are ignored.
        /// </summary>
        void Record(UserCredentials userCredentials, IAccountable accountableEntity);

        /// <summary>
        /// Returns an empty list when the type has no processor or the reply is not a query
        /// response.
        /// </summary>
        List<IAccountable> Query(UserCredentials userCredentials, Type accountableEntityType, AccountingQueryRequest request);

        void Remove(UserCredentials credentials, string id, Type accountableEntityType);

        void Remove(UserCredentials credentials, List<string> ids, Type accountableEntityType);

        void ClearAccountingData(UserCredentials credentials);
    }
}
