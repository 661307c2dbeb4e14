using System;
using Valdero.Entity;

namespace Valdero.Accounting
{
    /// <summary>
    /// This class represents a request to clear the accounting data.
    /// </summary>
    [Serializable]
    public sealed class ClearAccountingDataRequestMessage : Message
    {
        /// <summary>
        /// This message carries no payload. It is scoped only by the security token the processor
        /// attaches.
        /// </summary>
        public ClearAccountingDataRequestMessage()
            : base("AccountingService")
        {
        }

    }
}
