/*
 * Routes accounting operations to a processor chosen by an entity's Type and sends them to the one
 * ServiceAddress this manager holds. Processors live in a static table that the static constructor
 * fills with three defaults, so all manager instances share it and an override affects every
 * instance. A lookup that finds no processor turns the operation into a silent no-op, and Query
 * then returns an empty list.
 */
using System;
using System.Collections.Generic;

using Valdero.Entity;
using Valdero.Security;

namespace Valdero.Accounting
{
    /// <summary>
    /// This class provides quick access to the accounting service.
    /// It is used by an <see cref="Valdero.Entity.IApplicationManager"/>
    /// to publish accountable entities.
    /// </summary>
    public sealed class AccountingManager : IAccountingManager
    {
        #region fields
            
        /// <summary>
        /// Keyed by exact Type, so a subclass of a registered view type finds no processor.
        /// </summary>
        private static Dictionary<Type, IAccountableEntityProcessor> processors;
        private ServiceAddress address;

        #endregion

        #region constructors
        /// <summary>
        /// Runs once before the class is first used, so the defaults exist before any setter call
        /// or lookup.
        /// </summary>
        static AccountingManager()
        {
            processors = new Dictionary<Type, IAccountableEntityProcessor>();
            processors.Add(typeof(ApplicationView), new ApplicationViewProcessor());
            processors.Add(typeof(ResourceView), new ResourceViewProcessor());
            processors.Add(typeof(WorkUnitView), new WorkUnitViewProcessor());
        }

        /// <summary>
        /// Sets accountable entity processors.
        /// </summary>
        public Dictionary<Type, IAccountableEntityProcessor> AccountableEntityProcessors
        {
            set
            {
                // Keys that are not IAccountable types are skipped without error; the indexer
                // replaces an existing processor instead of throwing on a duplicate key as Add
                // would.
                foreach (Type type in value.Keys)
                {
                    if (typeof(IAccountable).IsAssignableFrom(type))
                    {
                        processors[type] = value[type];
                    }
                }
            }
        }
        /// <summary>
        /// A null address is accepted here; the processor methods reject it with ArgumentException
        /// once an operation reaches them.
        /// </summary>
        public AccountingManager(ServiceAddress address)
        {
            this.address = address;
        }
        #endregion 

        #region Public Methods
        public ServiceAddress ServiceAddress
        {
            get
            {
                return address;
            }
            // Read on every call, so changing it redirects later operations of this instance only.
            internal set
            {
                address = value;
            }
        }
        /// <summary>
        /// Stores accountingable entities to the accounting service.
        /// </summary>
        /// <param name="userCredentials">The credential object for security.</param>
        /// <param name="accountableEntity">The accounting entity.</param>
        public void Record(UserCredentials userCredentials, IAccountable accountableEntity)
        {
            // GetType yields the runtime type, so a null entity throws NullReferenceException here
            // before any processor is consulted.
            IAccountableEntityProcessor processor = GetProcessor(accountableEntity.GetType());
            if (processor != null)
            {
                processor.SaveOrUpdateEntity(userCredentials, ServiceAddress, accountableEntity);
            }
        }
        /// <summary>
        /// Queries accountable entities to the accounting service.
        /// </summary>
        /// <param name="userCredentials">The credential object for security.</param>
        /// <param name="accountableEntityType">The accounting entity type.</param>
        /// <param name="request">The query request.</param>
        /// <returns>The list of accountable entities.</returns>
        public List<IAccountable> Query(UserCredentials userCredentials, Type accountableEntityType, AccountingQueryRequest request)
        {
            // Returned as-is when no processor is registered for the type, so the caller gets an
            // empty list rather than null.
            List<IAccountable> records = new List<IAccountable>();

            IAccountableEntityProcessor processor = GetProcessor(accountableEntityType);
            if (processor != null)
            {
                records = processor.QueryEntities(userCredentials, ServiceAddress, request);
            }
            return records;
        }

        /// <summary>
        /// With the default table, removing ResourceView or WorkUnitView entries throws from their
        /// processors' delete factories.
        /// </summary>
        public void Remove(UserCredentials credentials, string id, Type accountableEntityType)
        {
            IAccountableEntityProcessor processor = GetProcessor(accountableEntityType);
            if (processor != null)
            {
                processor.DeleteEntry(credentials, ServiceAddress, id);
            }
        }
                
        public void Remove(UserCredentials credentials, List<string> ids, Type accountableEntityType)
        {
            IAccountableEntityProcessor processor = GetProcessor(accountableEntityType);
            if (processor != null)
            {
                processor.DeleteEntries(credentials, ServiceAddress, ids);
            }
        }

        public void ClearAccountingData(UserCredentials credentials)
        {
            // The clear request is the same for every entity type and the base class builds it
            // without a subclass factory, so the ApplicationView processor serves merely as a
            // registered entry point.
            IAccountableEntityProcessor processor = GetProcessor(typeof(ApplicationView));
            if (processor != null)
            {
                processor.ClearAccountingData(credentials, ServiceAddress);
            }
        }
        #endregion Public Methods

        #region Private methods
        private IAccountableEntityProcessor GetProcessor(Type entityType)
        {
            IAccountableEntityProcessor processor = null;
            // The null check comes first because Dictionary.ContainsKey throws
            // ArgumentNullException for a null key.
            if (entityType != null && processors.ContainsKey(entityType))
            {
                processor = processors[entityType];
            }
            return processor;
        }
        #endregion
    }
}
