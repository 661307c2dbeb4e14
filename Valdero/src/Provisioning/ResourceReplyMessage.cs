using System;

namespace Valdero.Provisioning
{
    /// <summary>
    /// Reply of a node to a <see cref="ResourceQueryMessage"/>: the number of its resources.
    /// </summary>
    [Serializable]
    public sealed class ResourceReplyMessage : Message
    {
        private readonly int resources;

        public ResourceReplyMessage(int resources)
        {
            this.resources = resources;
        }

        public int Resources
        {
            get { return resources; }
        }
    }
}
