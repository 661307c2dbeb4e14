/*
 * Carries the identifiers of application records to delete; ApplicationViewProcessor builds it for
 * DeleteEntries.
 */
using System;
using Valdero.Entity;

namespace Valdero.Accounting
{
    [Serializable]
    public sealed class RemoveApplicationMessage : Message
    {
        /// <summary>
        /// Empty by default, but each constructor replaces it with the given array, which may be
        /// null.
        /// </summary>
        private string[] appIds = new string[] { };

        public string[] Ids
        {
            get
            {
                // Returns the stored array itself, not a copy.
                return appIds;
            }
        }

        public RemoveApplicationMessage(string[] ids)
            : base("AccountingService")
        {
            appIds = ids;
        }

        public RemoveApplicationMessage(string targetService, string[] ids)
            : base(targetService)
        {
            appIds = ids;
        }
    }
}
