using System;
using System.Collections.Generic;
using Valdero.Entity;

namespace Valdero.Accounting
{
    /// <summary>
    /// This class represents a query message targeted to application accounting service.
    /// </summary>
    [Serializable]
    public sealed class QueryActiveApplicationMessage : Message
    {
        private string user;

        public string User
        {
            get
            {
                return user;
            }
        }

        /// <summary>
        /// The user comes before the target service in the parameter list, which is the reverse of
        /// the other messages here.
        /// </summary>
        public QueryActiveApplicationMessage(string user, string targetService)
            : base(targetService)
        {
            this.user = user;
        }
    }

    /// <summary>
    /// This class represents the response to an active application query.
    /// </summary>
    [Serializable]
    public sealed class QueryActiveApplicationResponseMessage : Message
    {
        /// <summary>
        /// This is replaced by the constructor argument, so Applications returns whatever the
        /// sender passed.
        /// </summary>
        private List<IAccountable> apps = new List<IAccountable>();

        public List<IAccountable> Applications
        {
            get
            {
                return apps;
            }
        }
                
        public QueryActiveApplicationResponseMessage(List<IAccountable> activeApplications)
        {
            apps = activeApplications;
        }
    }
}
