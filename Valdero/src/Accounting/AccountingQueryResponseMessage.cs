using System;
using System.Collections.Generic;
using Valdero.Entity;

namespace Valdero.Accounting
{
    /// <summary>
    /// This class encapsulates the result of a query request.
    /// </summary>
    [Serializable]
    public class AccountingQueryResponseMessage : Message
    {
        /// <summary>
        /// The result collection.
        /// </summary>
        private List<IAccountable> data = new List<IAccountable>();

        /// <summary>
        /// Gets the result collection.
        /// </summary>
        public List<IAccountable> DataList
        {
            get
            {
                return data;
            }
        }

        /// <summary>
        /// The given list is stored as given, so the default empty list is replaced, even by null.
        /// </summary>
        public AccountingQueryResponseMessage(List<IAccountable> data)
        {
            this.data = data;
        }
    }
}
