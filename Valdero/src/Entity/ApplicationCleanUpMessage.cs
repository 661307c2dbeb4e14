/*
 * Serializable message that carries the identifier of an application between two services. It
 * refuses a null or empty identifier both at construction and on later assignment, so a built
 * message always holds a non-empty identifier.
 */
using System;

namespace Valdero.Entity
{
    [Serializable]
    public class ApplicationCleanUpMessage : Message
    {
        private string appId;

        public string ApplicationId
        {
            get { return appId; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("Application identifier cannot be null or empty.", "appId");
                }

                appId = value;
            }
        }
        
        public ApplicationCleanUpMessage(string sourceService, string targetService, string appId)
            : base(sourceService, targetService)
        {
            // Checked here as well as in the setter because the constructor writes the field
            // directly and so bypasses the setter's check.
            if (string.IsNullOrEmpty(appId))
            {
                throw new ArgumentException("Application identifier cannot be null or empty.", "appId");
            }

            this.appId = appId;
        }
    }
}
