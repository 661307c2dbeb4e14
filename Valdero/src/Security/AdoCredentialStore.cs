/*
 * Keeps user credentials, group memberships and group permissions in a database through named
 * stored procedures, as an IUserCredentialStore built on AdoStoreSupport. Each database operation
 * follows one pattern: take a connection from OpenConnection, fill an AdoParameterCollection, run
 * one procedure made by CreateStoreProcedureCommand, and close the connection in finally if it is
 * still open; errors are logged through logger and rethrown. Construction sets the connection and
 * provider strings and then calls Load, which adds an Administrator credential when FindCredential
 * finds none. Reads fold flat rows into objects: ListCredentials turns one row per user and group
 * into UserCredentials, and the GetGroups overloads turn group and permission rows into a
 * dictionary of lists.
 */
using System;
using System.Collections.Generic;
using System.Data;


namespace Valdero.Security
{
    /// <summary>
    /// Writes go through SaveCredential, SaveGroup and the Remove methods; reads go through
    /// FindCredential, GetCredentials, GetGroups and GetPermissions. When OpenConnection returns
    /// null, writes do nothing and reads give an empty collection, null or false rather than
    /// throwing.
    /// </summary>
    public class AdoCredentialStore : AdoStoreSupport, IUserCredentialStore
    {
        /// <summary>
        /// Both strings are stored in the inherited properties before Load runs, because Load
        /// already queries the database and may write to it.
        /// </summary>
        public AdoCredentialStore(string connectionString, string providerName)
        {
            DbConnectionString = connectionString;
            DbProviderString = providerName;

            Load();
        }

        /// <summary>
        /// Any exception from the lookup or the save is logged and swallowed, so the store still
        /// constructs when the database cannot be reached. A later call adds nothing once
        /// FindCredential returns the Administrator credential.
        /// </summary>
        public void Load()
        {
            try
            {
                if (FindCredential("Administrator") == null)
                {
                    SaveCredential(new UserCredentials("Administrator", ""));
                }
            }
            catch (Exception ex)
            {
                logger.Error(String.Format("AdoCredentialStore: Unable to load or save account for Administrator [Msg:{0}, Type:{1}]",
                    ex.Message, ex.GetType().FullName), ex);
            }

        }

        #region IUserCredentialStore Members

        /// <summary>
        /// Adds or updates one credential, then rewrites its group links. A null credential or a
        /// null connection makes the call do nothing. IsValidUser, RemoveUserGroups and each
        /// SaveGroupCredential open their own connections, so steps already executed stay executed
        /// if a later one throws.
        /// </summary>
        public void SaveCredential(UserCredentials credential)
        {
            IDbConnection dbConnection = OpenConnection();
                        
            if (dbConnection != null && credential != null)
            {
                try
                {
                    AdoParameterCollection parameters = new AdoParameterCollection();
                    
                    // All four fields are sent on both paths, so one parameter collection serves
                    // either UpdateCredential or AddCredential.
                    parameters.Add(new AdoParameter("UserName", DbType.String, credential.Username));
                    parameters.Add(new AdoParameter("Password", DbType.String, credential.Password));
                    parameters.Add(new AdoParameter("FullName", DbType.String, credential.FullName));
                    parameters.Add(new AdoParameter("Description", DbType.String, credential.Description));

                    IDbCommand command;

                    // Existence is decided by CountCredentials on a separate connection: the first
                    // save of a name runs AddCredential, and later saves run UpdateCredential.
                    if (IsValidUser(credential.Username))
                    {
                        command = CreateStoreProcedureCommand("UpdateCredential", parameters, dbConnection, null);
                    }
                    else
                    {
                        command = CreateStoreProcedureCommand("AddCredential", parameters, dbConnection, null);
                    }

                    command.ExecuteNonQuery();

                    // RemoveGroupCredential runs for this user with a null GroupName before the
                    // loop below runs AddGroupCredential once for each entry in credential.Groups.
                    RemoveUserGroups(null, credential.Username);
                    
                    // A null entry in Groups, which ListCredentials produces for a row whose group
                    // column is DBNull, reaches SaveGroupCredential and is skipped there because
                    // no connection is opened for a null name.
                    foreach (string groupName in credential.Groups)
                    {
                        SaveGroupCredential(groupName, credential.Username);
                    }
                }
                catch (Exception e1)
                {
                    // After logging, the same exception is rethrown so callers see the failure,
                    // and finally still closes the connection.
                    logger.Error(String.Format("AdoCredentialStore: Error saving credential [Msg:{0}, Type:{1}]",
                        e1.Message, e1.GetType().FullName), e1);
                    
                    throw e1;
                }
                finally
                {
                    // Close is called only while the connection is open, whether the try block
                    // finished or threw.
                    if (dbConnection.State == ConnectionState.Open)
                    {
                        dbConnection.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Adds one user-to-group link through AddGroupCredential. OpenConnection is called only
        /// when both names are non-null, so a null on either side returns without touching the
        /// database.
        /// </summary>
        private void SaveGroupCredential(string groupName,
            string userName)
        {
            IDbConnection dbConnection = (groupName != null && userName != null) ? OpenConnection() : null;

            if (dbConnection != null)
            {
                try
                {
                    AdoParameterCollection parameters = new AdoParameterCollection();

                    parameters.Add(new AdoParameter("GroupName", DbType.String, groupName));
                    parameters.Add(new AdoParameter("UserName", DbType.String, userName));
                    
                    IDbCommand command = CreateStoreProcedureCommand("AddGroupCredential", parameters, dbConnection, null);
                    
                    command.ExecuteNonQuery();
                
                }
                catch (Exception e1)
                {
                    logger.Error(String.Format("AdoCredentialStore: Error assigning user to group [User:{0}, Grp:{1}] [Msg:{2}, Type:{3}].",
                        userName, groupName, e1.Message, e1.GetType().FullName), e1);
                    
                    throw e1;
                }
                finally
                {
                    if (dbConnection.State == ConnectionState.Open)
                    {
                        dbConnection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Runs RemoveGroupCredential for a user and a group; SaveCredential, its caller here,
        /// passes null for groupName. A null userName skips the command.
        /// </summary>
        private void RemoveUserGroups(string groupName,
            string userName)
        {
            IDbConnection dbConnection = OpenConnection();

            if (dbConnection != null && userName != null)
            {
                try
                {
                    AdoParameterCollection parameters = new AdoParameterCollection();

                    // GroupName is added even when it is null, so the procedure always receives
                    // both parameters.
                    parameters.Add(new AdoParameter("GroupName", DbType.String, groupName));
                    parameters.Add(new AdoParameter("UserName", DbType.String, userName));
                    
                    IDbCommand command = CreateStoreProcedureCommand("RemoveGroupCredential", parameters, dbConnection, null);
                    
                    command.ExecuteNonQuery();
                
                }
                catch (Exception e1)
                {
                    logger.Error(String.Format("AdoCredentialStore: Error removing user from group [User:{0}, Grp:{1}] [Msg:{2}, Type:{3}].",
                        userName, groupName, e1.Message, e1.GetType().FullName), e1);
                    
                    throw e1;
                }
                finally
                {
                    if (dbConnection.State == ConnectionState.Open)
                    {
                        dbConnection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Only the RemoveCredential procedure is executed for the name; RemoveUserGroups is not
        /// called here. A null username or connection does nothing.
        /// </summary>
        public void RemoveCredential(string username)
        {
            IDbConnection dbConnection = OpenConnection();

            if (dbConnection != null && username != null)
            {
                try
                {
                    AdoParameterCollection parameters = new AdoParameterCollection();

                    parameters.Add(new AdoParameter("UserName", DbType.String, username));

                    IDbCommand command = CreateStoreProcedureCommand("RemoveCredential", parameters, dbConnection, null);

                    command.ExecuteNonQuery();
                }
                catch (Exception e1)
                {
                    logger.Error(String.Format("AdoCredentialStore: Error removing credential [User:{0}] [Msg:{1}, Type:{2}].",
                        username, e1.Message, e1.GetType().FullName), e1);

                    throw e1;
                }
                finally
                {
                    if (dbConnection.State == ConnectionState.Open)
                    {
                        dbConnection.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Looks the user up by credential.Username and returns credential.AreEqual(stored), where
        /// stored is null when FindCredential finds no single match. A null credential returns
        /// false without a query.
        /// </summary>
        public bool CheckCredential(UserCredentials credential)
        {
            bool result = false;

            if (credential != null)
            {
                UserCredentials stored = FindCredential(credential.Username);

                result = credential.AreEqual(stored);
            }

            return result;
        }

        /// <summary>
        /// Returns a credential only when ListCredentials yields exactly one distinct user name;
        /// zero or several give null, and a null username gives null without a query. Example: a
        /// user in groups A and B arrives as two rows but is folded into one UserCredentials, so
        /// Count is 1.
        /// </summary>
        public UserCredentials FindCredential(string username)
        {
            UserCredentials result = null;

            if (username != null)
            {
                AdoParameterCollection parameters = new AdoParameterCollection();

                parameters.Add(new AdoParameter("UserName", DbType.String, username));

                IList<UserCredentials> credentials = ListCredentials(parameters, false);

                if (credentials.Count == 1)
                {
                    result = credentials[0];
                }
            }

            return result;
        }

        /// <summary>
        /// Passes a UserName parameter built without a value to GetCredentialsWithGroups; the set
        /// returned is whatever that procedure yields for it.
        /// </summary>
        public IList<UserCredentials> GetCredentials()
        {
            AdoParameterCollection parameters = new AdoParameterCollection();

            parameters.Add(new AdoParameter("UserName", DbType.String));

            return ListCredentials(parameters, false);
        }

        /// <summary>
        /// Runs one query per group name and concatenates the lists without merging them. Example:
        /// with groupNames A and B and one user in both, that user appears twice, as two separate
        /// objects. A null list throws NullReferenceException from the foreach.
        /// </summary>
        public IList<UserCredentials> GetCredentials(IList<string> groupNames)
        {
            List<UserCredentials> credentials = new List<UserCredentials>();

            foreach (string groupName in groupNames)
            {
                AdoParameterCollection parameters = new AdoParameterCollection();
                
                parameters.Add(new AdoParameter("GroupName", DbType.String, groupName));

                credentials.AddRange(ListCredentials(parameters, true));
            }

            return credentials;
        }

        /// <summary>
        /// Folds reader rows into one UserCredentials per distinct name in column 0, keyed in a
        /// dictionary. Password, full name and description in columns 1 to 3 are read only from the
        /// first row for a name; the group in column 4 is appended on every row. byGroup picks
        /// GetCredentialsWithGroupsByGroupName over GetCredentialsWithGroups.
        /// </summary>
        private IList<UserCredentials> ListCredentials(AdoParameterCollection parameter, bool byGroup)
        {
            Dictionary<string, UserCredentials> result = new Dictionary<string, UserCredentials>();
            IDbConnection dbConnection = OpenConnection();

            if (dbConnection != null)
            {
                try
                {
                    IDbCommand command;
                    
                    if (!byGroup)
                    {
                        command = CreateStoreProcedureCommand("GetCredentialsWithGroups", parameter, dbConnection, null);
                    }
                    else
                    {
                        command = CreateStoreProcedureCommand("GetCredentialsWithGroupsByGroupName", parameter, dbConnection, null);
                    }

                    IDataReader dataReader = command.ExecuteReader();
                    UserCredentials credential = null;

                    while (dataReader.Read())
                    {
                        // Column 0 is read without an IsDBNull check, so every row must carry a
                        // user name.
                        string name = dataReader.GetString(0);

                        if (result.ContainsKey(name))
                        {
                            credential = result[name];
                        }
                        else
                        {
                            credential = new UserCredentials();
                            
                            credential.Username = name;
                            credential.Password = dataReader.IsDBNull(1) ? null : dataReader.GetString(1);
                            credential.FullName = dataReader.IsDBNull(2) ? null : dataReader.GetString(2);
                            credential.Description = dataReader.IsDBNull(3) ? null : dataReader.GetString(3);
                            
                            result[name] = credential;
                        }

                        // A DBNull group still adds an entry to Groups, as null. Example: rows
                        // (ann, …, DBNull) and (bob, …, Staff) give ann.Groups = [null] and
                        // bob.Groups = [Staff].
                        string group = dataReader.IsDBNull(4) ? null : dataReader.GetString(4);
                        
                        credential.Groups.Add(group);
                    }

                    dataReader.Close();
                }
                catch (Exception e1)
                {
                    logger.Error(String.Format("AdoCredentialStore: Error retrieving credentials [Msg:{0}, Type:{1}]",
                        e1.Message, e1.GetType().FullName), e1);
                    
                    throw e1;
                }
                finally
                {
                    if (dbConnection.State == ConnectionState.Open)
                    {
                        dbConnection.Close();
                    }
                }
            }

            // The list follows the dictionary's enumeration order, which is not guaranteed to
            // match reader order.
            return new List<UserCredentials>(result.Values);
        }
         
        #endregion

        #region IUserGroupStore Members

        /// <summary>
        /// Runs AddGroup when CountGroups reports no such group, then AddGroupPermission once per
        /// listed name on this connection. Existing permissions are not removed first, so this only
        /// adds; a null permissionList just ensures the group exists.
        /// </summary>
        public void SaveGroup(string groupName, IList<string> permissionList)
        {
            IDbConnection dbConnection = OpenConnection();
            
            if (dbConnection != null && groupName != null)
            {
                try
                {
                    AdoParameterCollection parameters;
                    IDbCommand command;

                    if (!IsValidGroup(groupName))
                    {
                        parameters = new AdoParameterCollection();

                        parameters.Add(new AdoParameter("GroupName", DbType.String, groupName));
                        
                        command = CreateStoreProcedureCommand("AddGroup", parameters, dbConnection, null);

                        command.ExecuteNonQuery();
                    }

                    if (permissionList != null)
                    {
                        foreach (string permissionName in permissionList)
                        {
                            parameters = new AdoParameterCollection();

                            parameters.Add(new AdoParameter("GroupName", DbType.String, groupName));
                            parameters.Add(new AdoParameter("PermissionName", DbType.String, permissionName));

                            command = CreateStoreProcedureCommand("AddGroupPermission", parameters, dbConnection, null);

                            command.ExecuteNonQuery();
                        }
                    }
                }
                catch (Exception e1)
                {
                    logger.Error(String.Format("AdoCredentialStore: Error saving group and its permissions [Grp:{0}] [Msg:{1}, Type:{2}].",
                        groupName, e1.Message, e1.GetType().FullName), e1);

                    throw e1;
                }
                finally
                {
                    if (dbConnection.State == ConnectionState.Open)
                    {
                        dbConnection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the RemoveGroup procedure for the name; a null name or a null connection does
        /// nothing.
        /// </summary>
        public void RemoveGroup(string groupName)
        {
            IDbConnection dbConnection = OpenConnection();
            
            if (dbConnection != null && groupName != null)
            {
                try
                {
                    AdoParameterCollection parameters = new AdoParameterCollection();

                    parameters.Add(new AdoParameter("GroupName", DbType.String, groupName));
                    
                    IDbCommand command = CreateStoreProcedureCommand("RemoveGroup", parameters, dbConnection, null);

                    command.ExecuteNonQuery();
                }
                catch (Exception e1)
                {
                    logger.Error(String.Format("AdoCredentialStore: Error removing group [Grp:{0}] [Msg:{1}, Type:{2}].",
                        groupName, e1.Message, e1.GetType().FullName), e1);

                    throw e1;
                }
                finally
                {
                    if (dbConnection.State == ConnectionState.Open)
                    {
                        dbConnection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Runs RemoveGroupPermission once per name, all on one connection. A null permissionList
        /// throws NullReferenceException inside the try, which is logged and rethrown like any
        /// other error.
        /// </summary>
        public void RemovePermissions(string groupName, IList<string> permissionList)
        {
            IDbConnection dbConnection = OpenConnection();
            
            if (dbConnection != null && groupName != null)
            {
                try
                {
                    foreach (string permissionName in permissionList)
                    {
                        AdoParameterCollection parameters = new AdoParameterCollection();
                        
                        parameters.Add(new AdoParameter("GroupName", DbType.String, groupName));
                        parameters.Add(new AdoParameter("PermissionName", DbType.String, permissionName));

                        IDbCommand command = CreateStoreProcedureCommand("RemoveGroupPermission", parameters, dbConnection, null);

                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception e1)
                {
                    logger.Error(String.Format("AdoCredentialStore: Error removing permissions [Grp:{0}] [Msg:{1}, Type:{2}].",
                        groupName, e1.Message, e1.GetType().FullName), e1);

                    throw e1;
                }
                finally
                {
                    if (dbConnection.State == ConnectionState.Open)
                    {
                        dbConnection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Calls GetGroupsAndPermissions with UserName null and folds rows of group (column 0) and
        /// optional permission (column 1). Each row looks its group up in the dictionary, so row
        /// order does not matter. Example: (Admin, Read), (Guest, DBNull), (Admin, Write) give
        /// Admin → [Read, Write] and Guest → [].
        /// </summary>
        public Dictionary<string, IList<string>> GetGroups()
        {
            Dictionary<string, IList<string>> result = new Dictionary<string, IList<string>>();
            IDbConnection dbConnection = OpenConnection();

            if (dbConnection != null)
            {
                try
                {
                    AdoParameterCollection parameters = new AdoParameterCollection();

                    parameters.Add(new AdoParameter("UserName", DbType.String, null));
                    
                    IDbCommand command = CreateStoreProcedureCommand("GetGroupsAndPermissions", parameters, dbConnection, null);

                    IDataReader dataReader = command.ExecuteReader();
                    
                    while (dataReader.Read())
                    {
                        string group = dataReader.GetString(0);
                        string permission = dataReader.IsDBNull(1) ? null : dataReader.GetString(1);

                        if (!result.ContainsKey(group))
                        {
                            IList<string> permissions = new List<string>();
                            
                            // A DBNull permission still registers the group with an empty list, so
                            // groups without permissions appear in the result.
                            if (permission != null)
                            {
                                permissions.Add(permission);
                            }
                            
                            result.Add(group, permissions);
                        }
                        else
                        {
                            IList<string> permissions = result[group];
                            
                            if (permission != null)
                            {
                                permissions.Add(permission);
                            }
                        }
                    }

                    dataReader.Close();
                }
                catch (Exception e1)
                {
                    logger.Error(String.Format("AdoCredentialStore: Error retrieving groups [Msg:{0}, Type:{1}].",
                        e1.Message, e1.GetType().FullName), e1);

                    throw e1;
                }
                finally
                {
                    if (dbConnection.State == ConnectionState.Open)
                    {
                        dbConnection.Close();
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Wraps the name, null included, in a GroupName parameter for ListPermissions.
        /// </summary>
        public IList<string> GetPermissions(string groupName)
        {
            AdoParameterCollection parameters = new AdoParameterCollection();

            parameters.Add(new AdoParameter("GroupName", DbType.String, groupName));
            
            return ListPermissions(parameters);
        }
        
        /// <summary>
        /// Runs GetPermissions and collects column 0 of every row in reader order, keeping
        /// duplicates. Returns an empty list when no connection is available.
        /// </summary>
        private IList<string> ListPermissions(AdoParameterCollection parameters)
        {
            IList<string> result = new List<string>();
            IDbConnection dbConnection = OpenConnection();

            if (dbConnection != null)
            {
                try
                {
                    IDbCommand command = CreateStoreProcedureCommand("GetPermissions", parameters, dbConnection, null);

                    IDataReader dataReader = command.ExecuteReader();
                    
                    while (dataReader.Read())
                    {
                        result.Add(dataReader.GetString(0));
                    }

                    dataReader.Close();
                }
                catch (Exception e1)
                {
                    logger.Error(String.Format("AdoCredentialStore: Error retrieving permissions [Msg:{0}, Type:{1}].",
                        e1.Message, e1.GetType().FullName), e1);

                    throw e1;
                }
                finally
                {
                    if (dbConnection.State == ConnectionState.Open)
                    {
                        dbConnection.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike GetGroups(), this tracks only the current group rather than looking each one up,
        /// so all rows of one group must arrive consecutively. If a group name reappears after
        /// another group, result.Add throws ArgumentException for the duplicate key, which is
        /// logged and rethrown.
        /// </summary>
        public Dictionary<string, IList<string>> GetGroups(string username)
        {
            Dictionary<string, IList<string>> result = new Dictionary<string, IList<string>>();
            IDbConnection dbConnection = OpenConnection();

            if (dbConnection != null)
            {
                try
                {
                    AdoParameterCollection parameters = new AdoParameterCollection();
                    
                    parameters.Add(new AdoParameter("UserName", DbType.String, username));
                    
                    IDbCommand command = CreateStoreProcedureCommand("GetGroupsAndPermissions", parameters, dbConnection, null);

                    IDataReader dataReader = command.ExecuteReader();
                    // current starts as the default pair with a null Key, so the first row with a
                    // permission never compares equal and always opens a new entry.
                    KeyValuePair<string, IList<string>> current = new KeyValuePair<string, IList<string>>();
                    
                    while (dataReader.Read())
                    {
                        string group = dataReader.GetString(0);

                        // A DBNull permission always adds a new key, even when current already
                        // holds that group. Example: (A, p1) then (A, DBNull) adds A twice, so Add
                        // throws; (A, DBNull) then (A, p1) gives A → [p1].
                        if (dataReader.IsDBNull(1))
                        {
                            current = new KeyValuePair<string, IList<string>>(group, new List<string>());
                            result.Add(current.Key, current.Value);
                        }
                        else
                        {
                            string permission = dataReader.GetString(1);
                            
                            // String.Compare here is case-sensitive and culture-sensitive; a
                            // different name starts a new entry and an equal name appends to the
                            // current list. Example: (A, p1), (A, p2), (B, p3) give A → [p1, p2]
                            // and B → [p3].
                            if (String.Compare(group, current.Key) != 0)
                            {
                                current = new KeyValuePair<string, IList<string>>(group, new List<string>());
                                result.Add(current.Key, current.Value);
                            }

                            current.Value.Add(permission);
                        }
                    }

                    dataReader.Close();
                }
                catch (Exception e1)
                {
                    logger.Error(String.Format("AdoCredentialStore: Error retrieving groups and permissions [User:{0}] [Msg:{1}, Type:{2}].",
                        username, e1.Message, e1.GetType().FullName), e1);

                    throw e1;
                }
                finally
                {
                    if (dbConnection.State == ConnectionState.Open)
                    {
                        dbConnection.Close();
                    }
                }
            }

            return result;
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// True when CountCredentials returns a count above zero for the name. Convert.ToInt64
        /// turns a null scalar into 0, and so into false. If this call gets no connection it
        /// returns false, and SaveCredential then chooses AddCredential.
        /// </summary>
        private bool IsValidUser(string userName)
        {
            bool valid = false;
            IDbConnection dbConnection = OpenConnection();

            if (dbConnection != null)
            {
                try
                {
                    AdoParameterCollection parameters = new AdoParameterCollection();
                    
                    parameters.Add(new AdoParameter("UserName", DbType.String, userName));
                    
                    IDbCommand command = CreateStoreProcedureCommand("CountCredentials", parameters, dbConnection, null);

                    object result = command.ExecuteScalar();
                    long count = Convert.ToInt64(result);

                    valid = count > 0;
                }
                catch (Exception e1)
                {
                    logger.Error(String.Format("AdoCredentialStore: Error counting credentials [User:{0}] [Msg:{1}, Type:{2}].",
                        userName, e1.Message, e1.GetType().FullName), e1);

                    throw e1;
                }
                finally
                {
                    if (dbConnection.State == ConnectionState.Open)
                    {
                        dbConnection.Close();
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Same counting pattern as IsValidUser, using CountGroups and GroupName; SaveGroup calls
        /// it to decide whether AddGroup must run first.
        /// </summary>
        public bool IsValidGroup(string groupName)
        {
            bool valid = false;
            IDbConnection dbConnection = OpenConnection();

            if (dbConnection != null)
            {
                try
                {
                    AdoParameterCollection parameters = new AdoParameterCollection();
                    
                    parameters.Add(new AdoParameter("GroupName", DbType.String, groupName));
                    
                    IDbCommand command = CreateStoreProcedureCommand("CountGroups", parameters, dbConnection, null);

                    object result = command.ExecuteScalar();
                    long count = Convert.ToInt64(result);

                    valid = count > 0;
                }
                catch (Exception e1)
                {
                    logger.Error(String.Format("AdoCredentialStore: Error counting groups [Grp:{0}] [Msg:{1}, Type:{2}].",
                        groupName, e1.Message, e1.GetType().FullName), e1);

                    throw e1;
                }
                finally
                {
                    if (dbConnection.State == ConnectionState.Open)
                    {
                        dbConnection.Close();
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Concatenates ListPermissions for each group in list order, keeping duplicates: A with
        /// [Read] and B with [Read, Write] give [Read, Read, Write]. Each ListPermissions call
        /// opens its own connection. A null list returns an empty list.
        /// </summary>
        public IList<string> GetPermissions(List<string> groupNames)
        {
            IList<string> permissions = new List<string>();
            IDbConnection dbConnection = OpenConnection();

            if (dbConnection != null && groupNames != null)
            {
                try
                {
                    foreach (string group in groupNames)
                    {
                        AdoParameterCollection parameters = new AdoParameterCollection();

                        parameters.Add(new AdoParameter("GroupName", DbType.String, group));

                        IList<string> permissionFromGroup = ListPermissions(parameters);

                        foreach (string permission in permissionFromGroup)
                        {
                            permissions.Add(permission);
                        }
                    }
                }
                catch (Exception e1)
                {
                    logger.Error(String.Format("AdoCredentialStore: Error getting permissions information [Msg:{0}, Type:{1}].",
                        e1.Message, e1.GetType().FullName), e1);

                    throw e1;
                }
                finally
                {
                    if (dbConnection.State == ConnectionState.Open)
                    {
                        dbConnection.Close();
                    }
                }
            }

            return permissions;
        }

        #endregion
    }
}
