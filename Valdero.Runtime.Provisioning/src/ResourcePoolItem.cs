/*
 * Holds the details of one pooled resource: its Id, the RequestId that claimed it, its connection
 * details, its addresses, its start time and its state. ResourcePoolBase keys its item dictionary
 * on Id and finds items by RequestId. ResourceProvisioningService builds views from the same
 * fields that ItemView uses. Subclasses set State through the protected field or a constructor.
 * toString gives a colon-separated dump with the password masked.
 */
#region Using directives

using System;
using System.Security;
using System.Text;
using Valdero.Provisioning;

#endregion Using directives


namespace Valdero.Runtime.Provisioning
{
    [Serializable]
    public abstract class ResourcePoolItem
    {
        /// <summary>
        /// Items start as Terminated unless a constructor gives a state; there is no public setter
        /// for State.
        /// </summary>
        protected Valdero.Provisioning.ItemState state = ItemState.Terminated;
        /// <summary>
        /// This is the key ResourcePoolBase stores the item under, so it must not change once the
        /// item is in a pool, or the dictionary key and the Id will differ.
        /// </summary>
        private string id;
        /// <summary>
        /// GetItemsByRequestId compares against this value; a null RequestId never matches any
        /// request.
        /// </summary>
        private String requestId;
        private String powerShellUrl;
        private String user;
        private string password;
        private DateTime startTime;
        protected string name;
        private string indexServerUri;
        private string accessIp;
        private string localIp;
        private string publicIp;
        private string cloudName;

        /// <summary>
        /// Deployment name for the resource
        /// </summary>
        private string deploymentName;

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public String RequestId
        {
            get { return requestId; }
            set { requestId = value; }
        }

        public String PowerShellUrl
        {
            get { return powerShellUrl; }
            set { powerShellUrl = value; }
        }

        public String User
        {
            get { return user; }
            set { user = value; }
        }

        public String Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// State is read-only, so it changes only through the protected state field in a subclass
        /// or through a constructor argument.
        /// </summary>
        public Valdero.Provisioning.ItemState State
        {
            get { return state; }
        }

        public DateTime StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        /// <summary>
        /// IndexServer is stored in indexServerUri, and toString prints it under that field name.
        /// </summary>
        public string IndexServer
        {
            get { return indexServerUri; }
            set { indexServerUri = value; }
        }

        public string AccessIP
        {
            get { return accessIp; }
            set { accessIp = value; }
        }

        public string LocalIP
        {
            get { return localIp; }
            set { localIp = value; }
        }

        public string PublicIP
        {
            get { return publicIp; }
            set { publicIp = value; }
        }


        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string CloudName
        {
            get { return cloudName; }
            set { cloudName = value; }
        }

        public string DeploymentName
        {
            get { return deploymentName; }
            set { deploymentName = value; }
        }

        /// <summary>
        /// A new snapshot is built on every read, so later changes to the item do not reach a view
        /// that was already returned.
        /// </summary>
        public ResourcePoolItemView ItemView
        {
            get
            {
                return new ResourcePoolItemView(
                    this.Id,
                    this.Name,
                    this.StartTime,
                    this.State,
                    this.IndexServer);
            }
        }


        public ResourcePoolItem()
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="ResourcePoolItem"/> class.
        /// </summary>
        /// <param name="instanceID">Instance identifier.</param>
        /// <param name="startTime">Starting time.</param>
        /// <param name="state">Instance state.</param>
        public ResourcePoolItem(
            string instanceID,
            DateTime startTime,
            Valdero.Provisioning.ItemState state) :
            this(instanceID, instanceID, startTime, state)
        {
        }

        /// <summary>
        /// Creates an instance of the <see cref="ResourcePoolItem"/> class.
        /// </summary>
        /// <param name="instanceID">Instance identifier.</param>
        /// <param name="name">Name of the item.</param>
        /// <param name="startTime">Starting time.</param>
        /// <param name="state">Instance state.</param>
        public ResourcePoolItem(
            string instanceID,
            string name,
            DateTime startTime,
            Valdero.Provisioning.ItemState state)
        {
            // Id is set through its property, but name and state are written straight to their
            // fields; the three-argument constructor passes the Id as the name.
            this.Id = instanceID;
            this.StartTime = startTime;
            this.name = name;
            this.state = state;
        }

        /// <summary>
        /// Copy the values into a String
        /// </summary>
        public String toString()
        {
            // The lowercase toString does not override Object.ToString, so concatenating an item
            // into a string, as AddResourcePoolItem does in its log line, does not call this
            // method.
            StringBuilder sb = new StringBuilder();
            sb.Append("id:" + id);
            sb.Append("requestId" + requestId);
            sb.Append(":powerShellUrl:" + powerShellUrl);
            sb.Append(":user:" + user);
            // A null password prints nothing, and any other value prints four asterisks, so the
            // length of the password is not shown.
            sb.Append(":password:" + (password == null ? "" : "****"));
            sb.Append(":state:" + state);
            // startTime is turned into text by DateTime.ToString, so its format follows the
            // current culture.
            sb.Append(":startTime:" + startTime);
            sb.Append(":indexServerUri:" + indexServerUri);

            sb.Append(":accessIp:" + accessIp);
            sb.Append(":localIp:" + localIp);
            sb.Append(":publicIp:" + publicIp);

            sb.Append(":name:" + name);
            sb.Append(":cloudName:" + cloudName);
            sb.Append(":deploymentName:" + deploymentName);
            return sb.ToString();
        }
    }
}
