/*
 * Implements the shared send path for accounting processors. Each public method checks its
 * arguments, asks the subclass for a service-specific message addressed to serviceAddress.Name,
 * stamps it with the caller's serialized credentials and dispatches it to serviceAddress.Uri.
 * Subclasses supply only the three message factories; clearing builds its own request and never
 * calls them. Error replies are logged as warnings rather than thrown, so callers see no
 * difference between a failed and a successful record or delete, and a failed query yields an
 * empty list.
 */
using System;
using System.Collections.Generic;

using Valdero.Entity;
using Valdero.Security;

namespace Valdero.Accounting
{
    /// <summary>
    /// This class provides basic funcitonality for accounting processors.
    /// </summary>
    public abstract class AccountableEntityProcessorBase : IAccountableEntityProcessor
    {
        /// <summary>
        /// Static, so warnings from every processor instance and subclass go through this one
        /// logger.
        /// </summary>
        private static Logger logger = new Logger();

        #region protected methods
        /// <summary>
        /// Subclass must implement this method to create an instance of sending the
        /// accountable entity.
        /// </summary>
        /// <param name="accountableEntity">accountable entity to be sent</param>
        /// <param name="targetService">target service name</param>
        protected abstract Message CreateRecordMessage(string targetService, IAccountable accountableEntity);

        /// <summary>
        /// Subclass must implement this method to create an instance of sending the
        /// query message.
        /// </summary>
        /// <param name="targetService">target service name</param>
        /// <param name="request">query request</param>
        /// <returns>the query message.</returns>
        protected abstract Message CreateQueryMessage(string targetService, AccountingQueryRequest request);

        /// <summary>
        /// Subclass must implement this method to create an instance of sending the
        /// delete request.
        /// </summary>
        /// <param name="targetService">target service name</param>
        /// <param name="ids">identifiers of the entries to delete</param>
        /// <returns>the delete message.</returns>
        protected abstract Message CreateDeleteMessage(string targetService, string[] ids);

        #endregion protected methods

        #region public methods

        public void SaveOrUpdateEntity(UserCredentials userCredentials, ServiceAddress serviceAddress, IAccountable accountableEntity)
        {
            if (userCredentials == null)
            {
                throw new ArgumentException("Provide a non null valid user credentials", "userCredentials");
            }
            // Both parts are required because Name becomes the message's target service and Uri
            // the dispatch endpoint.
            if (serviceAddress == null || String.IsNullOrEmpty(serviceAddress.Uri) || String.IsNullOrEmpty(serviceAddress.Name))
            {
                throw new ArgumentException("Provide a non null valid service address", "serviceAddress");
            }
            if (accountableEntity == null)
            {
                throw new ArgumentException("Provide a non null valid accountable entity", "accountableEntity");
            }

            // For ResourceViewProcessor and WorkUnitViewProcessor this factory throws, so
            // recording those types fails here after the argument checks pass.
            Message record = CreateRecordMessage(serviceAddress.Name, accountableEntity);
            // Credentials come from the caller, not the subclass, so the token is added after the
            // factory returns the message.
            record.SecurityToken = userCredentials.ToByte();
            // This path passes a Uri object, while the query, delete and clear paths pass the
            // source name "AccountingManager" and the raw URI string.
            Message result = MessageDispatcher.SendMessage(new Uri(serviceAddress.Uri), record);
            // Any reply that is not an ErrorMessage counts as success and is otherwise ignored.
            ErrorMessage error = result as ErrorMessage;
            if (error != null)
            {
                logger.Warn("Error record the accountable entity", error.Cause);
            }
        }

        public List<IAccountable> QueryEntities(UserCredentials userCredentials, ServiceAddress serviceAddress, AccountingQueryRequest request)
        {
            // Starts empty so that a reply of any other type, such as an ErrorMessage, returns
            // this empty list.
            List<IAccountable> result = new List<IAccountable>();
            
            if (userCredentials == null)
            {
                throw new ArgumentException("Provide a non null valid user credentials", "userCredentials");
            }
            if (serviceAddress == null || String.IsNullOrEmpty(serviceAddress.Uri) || String.IsNullOrEmpty(serviceAddress.Name))
            {
                throw new ArgumentException("Provide a non null valid service address", "serviceAddress");
            }
            if (request == null)
            {
                throw new ArgumentException("Provide a non null valid request", "request");
            }

            Message query = CreateQueryMessage(serviceAddress.Name, request);
            query.SecurityToken = userCredentials.ToByte();
            Message queryResult = MessageDispatcher.SendMessage("AccountingManager", serviceAddress.Uri, query);
            AccountingQueryResponseMessage qrm = queryResult as AccountingQueryResponseMessage;
            if (qrm != null)
            {
                // The response's own list object is returned, so the caller and the message share
                // it.
                result = qrm.DataList;
            }
            return result;
        }

        public void DeleteEntries(UserCredentials userCredentials, ServiceAddress serviceAddress, List<string> ids)
        {
            if (userCredentials == null)
            {
                throw new ArgumentException("Provide a non null valid user credentials", "userCredentials");
            }
            if (serviceAddress == null || String.IsNullOrEmpty(serviceAddress.Uri) || String.IsNullOrEmpty(serviceAddress.Name))
            {
                throw new ArgumentException("Provide a non null valid service address", "serviceAddress");
            }
            // Only the list itself is checked; an empty list or null entries are sent as given.
            if (ids == null)
            {
                throw new ArgumentException("Provide a non null id list", "ids");
            }

            // Copied to an array because the message factories take string[].
            Message removeMessage = CreateDeleteMessage(serviceAddress.Name, ids.ToArray());
            removeMessage.SecurityToken = userCredentials.ToByte();
            Message result = MessageDispatcher.SendMessage("AccountingManager", serviceAddress.Uri, removeMessage);
            ErrorMessage error = result as ErrorMessage;
            if (error != null)
            {
                logger.Warn("Failed to delete entries.", error.Cause);
            }
        }

        public void DeleteEntry(UserCredentials credentials, ServiceAddress serviceAddress, string id)
        {
            // Wraps the single id in a one-element list so it goes through the same checks and
            // message as DeleteEntries; a null id is not rejected.
            List<string> ids = new List<string>();
            ids.Add(id);
            DeleteEntries(credentials, serviceAddress, ids);
        }

        public void ClearAccountingData(UserCredentials credentials, ServiceAddress serviceAddress)
        {
            if (credentials == null)
            {
                throw new ArgumentException("The argument 'credentials' cannot be null");
            }
            if (serviceAddress == null)
            {
                throw new ArgumentException("The argument 'serviceAddress' cannot be null");
            }

            // Built directly instead of by a subclass factory, and its constructor fixes the
            // target service, so serviceAddress.Name plays no part and only nulls are checked
            // above.
            ClearAccountingDataRequestMessage clearMessage = new ClearAccountingDataRequestMessage();
            clearMessage.SecurityToken = credentials.ToByte();
            Message result = MessageDispatcher.SendMessage("AccountingManager", serviceAddress.Uri, clearMessage);
            ErrorMessage error = result as ErrorMessage;
            if (error != null)
            {
                logger.Warn("Failed to clear Accountint data.", error.Cause);
            }
        }
        #endregion public methods
    }
}
