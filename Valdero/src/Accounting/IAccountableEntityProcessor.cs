using System.Collections.Generic;

using Valdero.Entity;
using Valdero.Security;

namespace Valdero.Accounting
{
    /// <summary>
    /// This interface defines the operations a processor offers to record,
    /// query and delete accountable entities on the accounting service.
    /// </summary>
    public interface IAccountableEntityProcessor
    {
        /// <summary>
        /// Implementations in this library validate their arguments and log remote errors instead
        /// of throwing them.
        /// </summary>
        void SaveOrUpdateEntity(UserCredentials userCredentials, ServiceAddress serviceAddress, IAccountable accountableEntity);
        void ClearAccountingData(UserCredentials credentials, ServiceAddress serviceAddress);
        List<IAccountable> QueryEntities(UserCredentials userCredentials, ServiceAddress serviceAddress, AccountingQueryRequest request);
        void DeleteEntry(UserCredentials credentials, ServiceAddress serviceAddress, string id);
        void DeleteEntries(UserCredentials credentials, ServiceAddress serviceAddress, List<string> ids);
    }
}
