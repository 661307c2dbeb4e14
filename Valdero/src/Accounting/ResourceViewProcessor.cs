using System;

using Valdero.Entity;

namespace Valdero.Accounting
{
    /// <summary>
    /// This class implements a accounting processor for resource
    /// views. It allows for requesting such information to the
    /// accounting service.
    /// </summary>
    public sealed class ResourceViewProcessor : AccountableEntityProcessorBase
    {
        protected override Message CreateRecordMessage(string targetService, IAccountable accountableEntity)
        {
            // Only queries are supported for resource views. Record and delete throw before any
            // message is sent.
            throw new Exception("Record Resource view is not supported.");
        }

        protected override Message CreateQueryMessage(string targetService, AccountingQueryRequest request)
        {
            return new QueryResourceMessage(targetService, request);
        }

        protected override Message CreateDeleteMessage(string targetService, string[] ids)
        {
            throw new Exception("Delete Resource view is not supported.");
        }
    }
}
