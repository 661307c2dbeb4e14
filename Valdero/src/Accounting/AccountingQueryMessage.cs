using System;
using Valdero.Entity;

namespace Valdero.Accounting
{
    /// <summary>
    /// This class encapsulates all the necessary informoation for querying
    /// the persistent storage for some information about apps or workunits by
    /// providing a request object.
    /// </summary>
    [Serializable]
    public abstract class AccountingQueryMessage : Message
    {
        private AccountingQueryRequest request;

        /// <summary>
        /// Gets the accounting request.
        /// </summary>
        public AccountingQueryRequest QueryRequest
        {
            get
            {
                return request;
            }
        }

        /// <summary>
        /// Addresses the service named "AccountingService" by default. The overload below lets the
        /// processor pass the configured service name.
        /// </summary>
        public AccountingQueryMessage(AccountingQueryRequest request)
            : base("AccountingService")
        {
            this.request = request;
        }

        public AccountingQueryMessage(string targetService, AccountingQueryRequest request)
            : base(targetService)
        {
            this.request = request;
        }

    }

    /// <summary>
    /// This class represents a query message targeted to application accounting service.
    /// </summary>
    [Serializable]
    public sealed class QueryApplicationMessage : AccountingQueryMessage
    {
        public QueryApplicationMessage(AccountingQueryRequest request)
            : base(request)
        {
        }

        public QueryApplicationMessage(string targetService, AccountingQueryRequest request)
            : base(targetService, request)
        {
        }
    }

    /// <summary>
    /// This class represents a query message targeted to work unit accounting service.
    /// </summary>
    [Serializable]
    public sealed class QueryWorkUnitMessage : AccountingQueryMessage
    {
        public QueryWorkUnitMessage(AccountingQueryRequest request)
            : base(request)
        {
        }

        public QueryWorkUnitMessage(string targetService, AccountingQueryRequest request)
            : base(targetService, request)
        {
        }
    }

    /// <summary>
    /// This class represents a query message targeted to resource accounting service.
    /// </summary>
    [Serializable]
    public sealed class QueryResourceMessage : AccountingQueryMessage
    {
        public QueryResourceMessage(AccountingQueryRequest request)
            : base(request)
        {
        }

        public QueryResourceMessage(string targetService, AccountingQueryRequest request)
            : base(targetService, request)
        {
        }
    }
}
