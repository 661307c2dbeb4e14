/*
 * Serializable message that hands an ApplicationData from a source to a target service. The
 * constructor assigns it through the Application property, which accepts null without checks.
 */
using System;

namespace Valdero.Entity
{
    [Serializable]
    public class ApplicationRestoreMessage : Message
    {
        private ApplicationData restoreData;

        public ApplicationData Application
        {
            get { return restoreData; }
            set { restoreData = value; }
        }

        public ApplicationRestoreMessage(string sourceService, string targetService, ApplicationData appData)
            : base(sourceService, targetService)
        {
            Application = appData;
        }
    }
}
