/*
 * Serializable message that names one application, by identifier, for a target service on behalf
 * of a source service. The constructor stores the identifier without checks, and the property can
 * replace it.
 */
using System;

namespace Valdero.Entity
{
    [Serializable]
    public class ApplicationBindMessage : Message
    {
        private string applicationId;

        public string ApplicationId
        {
            get { return this.applicationId; }
            set { this.applicationId = value; }
        }
        
        public ApplicationBindMessage(string sourceService, string targetService, string applicationId)
            :base(sourceService, targetService)
        {
            this.applicationId = applicationId;
        }
    }
}
