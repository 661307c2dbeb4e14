using System;

using Valdero.Entity;

namespace Valdero.Accounting
{
    /// <summary>
    /// This class encapsulates all the procedures to send
    /// work unit view requests to the accounting service.
    /// </summary>
    public sealed class WorkUnitViewProcessor : AccountableEntityProcessorBase
    {
        protected override Message CreateRecordMessage(string targetService, IAccountable accountableEntity)
        {
            // Work unit views support querying only. Recording or deleting them throws.
            throw new Exception("Record work unit view is not supported.");
        }

        protected override Message CreateQueryMessage(string targetService, AccountingQueryRequest request)
        {
            return new QueryWorkUnitMessage(targetService, request);
        }

        protected override Message CreateDeleteMessage(string targetService, string[] ids)
        {
            throw new Exception("Delete work unit view is not supported.");
        }
    }
}
