using System.Collections.Generic;

namespace Valdero.Security
{
    /// <summary>
    /// User Credential store.
    /// </summary>
    public interface IUserCredentialStore
    {
        /// <summary>
        /// loads persistent store if any.
        /// </summary>
        void Load();

        /// <summary>
        /// Saves crendential.
        /// </summary>
        /// <param name="credential"></param>
        void SaveCredential(UserCredentials credential);

        /// <summary>
        /// Remove a credential.
        /// </summary>
        /// <param name="username"></param>
        void RemoveCredential(string username);

        /// <summary>
        /// Checks whether a specific credential has been persisted or not.
        /// </summary>
        /// <param name="credential"></param>
        /// <returns></returns>
        bool CheckCredential(UserCredentials credential);

        /// <summary>
        /// Finds user credential.
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        UserCredentials FindCredential(string username);

        /// <summary>
        /// Gets the list of persisted credentials.
        /// </summary>
        /// <returns></returns>
        IList<UserCredentials> GetCredentials();

        /// <summary>
        /// Gets the list of persisted credentials.
        /// </summary>
        /// <returns></returns>
        IList<UserCredentials> GetCredentials(IList<string> groupNames);

        /// <summary>
        /// Save group on the basis of the group name & permission list.
        /// </summary>
        /// <param name="groupName"> string representing the group name</param>
        /// <param name="permissionList"> List of permissions</param>
        void SaveGroup(string groupName, System.Collections.Generic.IList<string> permissionList);

        /// <summary>
        /// Remove the group
        /// </summary>
        /// <param name="groupName"></param>
        void RemoveGroup(string groupName);

        /// <summary>
        /// Remove the permissions from the giving group.
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="permissionList"></param>
        void RemovePermissions(string groupName, System.Collections.Generic.IList<string> permissionList);

        /// <summary>
        /// Get all available groups.
        /// </summary>
        /// <returns> Dictionary contaning group names and list of granted role.</returns>
        System.Collections.Generic.Dictionary<string, System.Collections.Generic.IList<string>> GetGroups();

        /// <summary>
        /// Get all the groups of a specified username.
        /// </summary>
        /// <param name="username">Name of the user.</param>
        /// <returns>All list of group infos.</returns>
        System.Collections.Generic.Dictionary<string, System.Collections.Generic.IList<string>> GetGroups(string username);

        /// <summary>
        /// Get the permission list from the giving group name.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        /// <returns>Permission list</returns>
        System.Collections.Generic.IList<string> GetPermissions(string groupName);

        /// <summary>
        /// Get the permission list from the giving groups.
        /// </summary>
        /// <param name="groupNames"></param>
        /// <returns></returns>
        System.Collections.Generic.IList<string> GetPermissions(List<string> groupNames);
        
        /// <summary>
        /// Check whether the giving name is group or not.
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns>TRUE if the group already present within a group,FALSE otherwise</returns>
        bool IsValidGroup(string groupName);
    }
}
