/*
 * Carries a resource id for connection events, and optionally the updated Resource. In
 * SchedulerContextBase, FireResourceDisconnected and the one-argument FireResourceReConnected use
 * the id-only constructor, so UpdatedResource is null there; only the two-argument
 * FireResourceReConnected supplies both values.
 */
using System;
using Valdero.Scheduling.Entity;

namespace Valdero.Scheduling.Event
{

    public class ResourceEventArgs : EventArgs
    {

        #region Private Fields

        private String resourceId;
        private Resource resource;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the identifier of the disconnected <see cref="Resource"/>
        /// </summary>
        public String ResourceId
        {
            get { return resourceId; }
        }

        /// <summary>
        /// Gets the updated <see cref="Resource"/>
        /// </summary>
        public Resource UpdatedResource
        {
            get { return resource; }
        }

        #endregion

        #region Public Constructor

        public ResourceEventArgs(String resourceId)
        {
            this.resourceId = resourceId;
        }

        public ResourceEventArgs(String resourceId,Resource resource)
        {
            this.resourceId = resourceId;
            this.resource = resource;
        }
        #endregion
    }
}
