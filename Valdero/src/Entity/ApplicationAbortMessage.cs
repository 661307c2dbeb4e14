/*
 * Carries the identifier of one application from a source service to a target service as a
 * serializable message. The identifier is stored without checks and can be replaced later through
 * the property.
 */
using System;

namespace Valdero.Entity
{
    [Serializable]
    public class ApplicationAbortMessage : Message
    {
        private string applicationId;

        public string ApplicationId
        {
            get { return applicationId; }
            set { applicationId = value; }
        }

        public ApplicationAbortMessage(string sourceService, string targetService, string applicationId)
            : base(sourceService, targetService)
        {
            this.applicationId = applicationId;
        }
    }
}
