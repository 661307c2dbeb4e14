/*
 * Serializable message asking a target service about the state of the application with the given
 * identifier. The identifier is stored as passed, with no check for null or empty.
 */
using System;

namespace Valdero.Entity
{
    [Serializable]
    public class ApplicationStateQueryMessage : Message
    {
        private string applicationId;
        public string ApplicationId
        {
            get { return this.applicationId; }
            set { this.applicationId = value; }
        }

        public ApplicationStateQueryMessage(string sourceService, string targetService, string applicationId)
            : base(sourceService, targetService)
        {
            this.applicationId = applicationId;
        }
    }
}
