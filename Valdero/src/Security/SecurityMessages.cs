using System;
using System.Collections.Generic;
using Valdero.Security.Permission;

namespace Valdero.Security
{
    /// <summary>
    /// Asks the security service for the groups of a user.
    /// </summary>
    [Serializable]
    public class QueryUserGroupMessage : Message
    {
        private readonly string username;

        public QueryUserGroupMessage(string username)
            : base(Constants.SecurityService)
        {
            this.username = username;
        }

        public string Username
        {
            get { return username; }
        }
    }

    /// <summary>
    /// Reply to a <see cref="QueryUserGroupMessage"/>.
    /// </summary>
    [Serializable]
    public class QueryUserGroupResponseMessage : Message
    {
        private List<string> groups = new List<string>();

        public List<string> Groups
        {
            get { return groups; }
            set { groups = value; }
        }
    }

    /// <summary>
    /// Asks the security service for the permissions of groups.
    /// </summary>
    [Serializable]
    public class QueryGroupPermissionsMessage : Message
    {
        private readonly List<string> groups;

        public QueryGroupPermissionsMessage(List<string> groups)
            : base(Constants.SecurityService)
        {
            this.groups = groups;
        }

        public List<string> Groups
        {
            get { return groups; }
        }
    }

    /// <summary>
    /// Reply to a <see cref="QueryGroupPermissionsMessage"/>.
    /// </summary>
    [Serializable]
    public class QueryGroupPermissionsResponseMessage : Message
    {
        private readonly PermissionChain permissionChain;

        public QueryGroupPermissionsResponseMessage(PermissionChain permissionChain)
        {
            this.permissionChain = permissionChain;
        }

        public PermissionChain PermissionChain
        {
            get { return permissionChain; }
        }
    }
}
