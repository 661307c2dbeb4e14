/*
 * Supplies the application-specific record, query and delete messages, which the base class then
 * stamps with credentials and sends.
 */
using System;

using Valdero.Entity;

namespace Valdero.Accounting
{
    /// <summary>
    /// This class encapsulates all the details about how to publish
    /// and request application view information to the accounting
    /// service.
    /// </summary>
    public sealed class ApplicationViewProcessor : AccountableEntityProcessorBase
    {
        protected override Message CreateRecordMessage(string targetService, IAccountable accountableEntity)
        {
            // The is test also accepts ApplicationView subclasses; any other entity is rejected
            // before anything is sent.
            if (accountableEntity is ApplicationView)
            {
                return new RecordApplicationMessage(targetService, accountableEntity as ApplicationView);
            }
            else
            {
                throw new ArgumentException("ApplicationView instance is required!", "accountableEntity");
            }
        }

        protected override Message CreateQueryMessage(string targetService, AccountingQueryRequest request)
        {
            return new QueryApplicationMessage(targetService, request);
        }

        /// <summary>
        /// The ids array is passed through unchanged, including when it is empty.
        /// </summary>
        protected override Message CreateDeleteMessage(string targetService, string[] ids)
        {
            return new RemoveApplicationMessage(targetService, ids);
        }
    }
}
