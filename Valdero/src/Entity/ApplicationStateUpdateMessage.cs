/*
 * Serializable message reporting that the application with the given identifier is now in the
 * given ApplicationState. Both values are stored as passed and can be reassigned through their
 * properties.
 */
using System;

namespace Valdero.Entity
{
    [Serializable]
    public class ApplicationStateUpdateMessage : Message
    {
        private string applicationId;
        private ApplicationState state;

        public string ApplicationId
        {
            get { return this.applicationId; }
            set { this.applicationId = value; }
        }

        public ApplicationState State
        {
            get { return this.state; }
            set { this.state = value; }
        }

        public ApplicationStateUpdateMessage(string sourceService, string targetService, string applicationId, ApplicationState state)
            : base(sourceService, targetService)
        {
            this.applicationId = applicationId;
            this.state = state;
        }
    }
}
