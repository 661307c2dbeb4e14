using System;
using System.Collections.Generic;

namespace Valdero.Security.Permission
{
    /// <summary>
    /// The permissions granted to a user or group. Applying the chain to an object makes each
    /// permission of the given type guard it.
    /// </summary>
    [Serializable]
    public class PermissionChain
    {
        private readonly List<IPermission> permissions = new List<IPermission>();

        public IList<IPermission> Permissions
        {
            get { return permissions; }
        }

        /// <summary>
        /// Guards the target with every permission of the given type; a permission that denies
        /// access throws a <see cref="PermissionViolationException"/>.
        /// </summary>
        public void Apply(object target, Type permissionType)
        {
            foreach (IPermission permission in permissions)
            {
                if (permissionType.IsInstanceOfType(permission))
                {
                    permission.Guard(target);
                }
            }
        }
    }

    /// <summary>
    /// Thrown when an operation is not permitted.
    /// </summary>
    [Serializable]
    public class PermissionViolationException : ValderoSecurityException
    {
        public PermissionViolationException(string message)
            : base(message)
        {
        }
    }
}
