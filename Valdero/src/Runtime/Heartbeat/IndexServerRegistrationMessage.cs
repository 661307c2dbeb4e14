/*
 * Carries an index server URI in a message addressed to the heartbeat service; the URI is fixed at
 * construction and only read afterwards.
 */
using System;

namespace Valdero.Runtime.Heartbeat
{
    [Serializable]
    public class IndexServerRegistrationMessage : Message
    {
        private string _indexServerUri;

        public string IndexServerUri
        {
            get { return _indexServerUri; }
        }

        public IndexServerRegistrationMessage(string indexServerUri)
            : base("HeartbeatService")
        {
            _indexServerUri = indexServerUri;
        }
    }
}
