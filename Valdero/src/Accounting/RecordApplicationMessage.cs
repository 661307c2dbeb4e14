using System;
using Valdero.Entity;

namespace Valdero.Accounting
{
    /// <summary>
    /// This class encapsulates all the necessary information for to
    /// record an application view.
    /// </summary>
    [Serializable]
    public sealed class RecordApplicationMessage : Message
    {
        /// <summary>
        /// The application view.
        /// </summary>        
        private ApplicationView view;

        /// <summary>
        /// Gets the application view.
        /// </summary>
        public ApplicationView ApplicationView
        {
            get
            {
                return view;
            }
        }

        /// <summary>
        /// Uses the default target "AccountingService". The processors use the overload below with
        /// the configured name.
        /// </summary>
        public RecordApplicationMessage(ApplicationView view)
            : base("AccountingService")
        {
            this.view = view;
        }

        public RecordApplicationMessage(string targetService, ApplicationView view)
            : base(targetService)
        {
            this.view = view;
        }
    }
}
