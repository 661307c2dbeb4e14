/*
 * Serializable pair of a manager URI and a scheduling service name, kept in
 * ApplicationData.ManagerInfo and serialized under the key managerInfo.
 */
using System;
using Valdero.Runtime;

namespace Valdero.Entity
{
    [Serializable]
    public sealed class ManagerInfo
    {
        private Uri uri;
        public Uri Uri
        {
            get { return uri; }
            set { uri = value; }
        }

        private string schedulingService;
        public string SchedulingService
        {
            get { return schedulingService; }
            set { schedulingService = value; }
        }

        /// <summary>
        /// Leaves both values null.
        /// </summary>
        public ManagerInfo() { }
        public ManagerInfo(Uri uri, string schedulingService)
        {
            this.uri = uri;
            this.schedulingService = schedulingService;
        }		
    }
}
