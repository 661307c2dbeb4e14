/*
 * Serializable message describing where an application's data lives: one main storage host, a list
 * of mirror storage hosts and a list of index server names. The shorter constructors chain to the
 * four-argument one and pass null for the values they omit.
 */
using System;
using System.Collections.Generic;

using Valdero.Data.Entity;

namespace Valdero.Entity
{
    [Serializable]
    public class ApplicationSetupMessage : Message
    {
        private HostData mainStorageServer;

        /// <summary>
        /// Starts as an empty list, but the four-argument constructor overwrites it with its
        /// argument, so the two- and three-argument forms leave it null.
        /// </summary>
        private IList<HostData> mirrorStorageServers = new List<HostData>();
        /// <summary>
        /// No constructor sets this, so it stays an empty list until a caller assigns the property.
        /// </summary>
        private IList<string> indexServers = new List<string>();

        public HostData MainStorageServer
        {
            get { return mainStorageServer; }
            set { mainStorageServer = value; }
        }

        public IList<HostData> MirrorStorageServers
        {
            get { return mirrorStorageServers; }
            set { mirrorStorageServers = value; }
        }

        public IList<string> IndexServers
        {
            get { return this.indexServers; }
            set { this.indexServers = value; }
        }

        public ApplicationSetupMessage(string sourceService, string targetService)
            : this(sourceService, targetService, null)
        {

        }

        public ApplicationSetupMessage(string sourceService, string targetService, HostData mainStorageServer)
            : this(sourceService, targetService, mainStorageServer, null)
        {

        }

        public ApplicationSetupMessage(string sourceService, string targetService, HostData mainStorageServer, IList<HostData> mirrorStorageServers)
            : base(sourceService, targetService)
        {
            this.mainStorageServer = mainStorageServer;
            this.mirrorStorageServers = mirrorStorageServers;
        }
    }
}
