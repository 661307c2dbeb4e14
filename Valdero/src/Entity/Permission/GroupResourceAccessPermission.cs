using System;
using Valdero.Runtime;
using Valdero.Security.Permission;

namespace Valdero.Entity.Permission
{
    /// <summary>
    /// Grants a group access to resources: its actions list the node identifiers or host names
    /// the group may run on, comma separated, or "*" for every node.
    /// </summary>
    [Serializable]
    public class GroupResourceAccessPermission : IPermission
    {
        private readonly string name;
        private string actions;

        public GroupResourceAccessPermission(string group, string actions)
        {
            this.name = group;
            this.actions = actions;
        }

        public string Name
        {
            get { return name; }
        }

        public string Actions
        {
            get { return actions; }
            set { actions = value; }
        }

        /// <summary>
        /// Throws a <see cref="PermissionViolationException"/> when the guarded node is not among
        /// those the actions list.
        /// </summary>
        public void Guard(object guardObject)
        {
            NodeInfo node = guardObject as NodeInfo;
            if (node == null)
            {
                return;
            }
            foreach (string allowed in (actions ?? String.Empty).Split(','))
            {
                string entry = allowed.Trim();
                if (entry == "*" || String.Equals(entry, node.Id, StringComparison.OrdinalIgnoreCase)
                    || String.Equals(entry, node.Host, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            throw new PermissionViolationException(String.Format(
                "Group {0} has no access to the node {1}.", name, node.Id));
        }
    }
}
