/*
 * Serializable message carrying a full ApplicationData for submission from one service to another.
 * The constructor throws ArgumentNullException on null, while the Application setter assigns
 * without that check.
 */
using System;

namespace Valdero.Entity
{
    [Serializable]
    public class ApplicationSubmissionMessage : Message
    {
        private ApplicationData application;

        public ApplicationData Application
        {
            get { return this.application; }
            set { this.application = value; }
        }

        public ApplicationSubmissionMessage(string sourceService, string targetService, ApplicationData application)
            : base(sourceService, targetService)
        {
            if (application == null)
            {
                throw new ArgumentNullException("ApplicationData");
            }

            this.application = application;
        }
    }
}
