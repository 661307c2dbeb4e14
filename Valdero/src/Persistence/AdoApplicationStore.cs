/*
 * Stores applications, work units, their files and per-node counters through stored procedures on
 * ADO.NET connections taken from the base class, and keeps each application's QoS in an in-memory
 * dictionary. Most public methods open their own connection, work inside the instance-wide
 * syncLock, log and swallow exceptions, and close the connection in a finally block. Because of
 * this, failures reach callers as false, null, a default state or an empty collection rather than
 * as exceptions. Multi-step writes and the work-unit reads run inside a transaction that is rolled
 * back on any exception. Rows are mapped from fixed column positions, and files are read with a
 * separate GetFiles call only after the row reader is closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using Valdero.Entity;
using Valdero.Data.Entity;
using Valdero.Security;

namespace Valdero.Persistence
{
    /// <summary>
    /// This class is an implementation fo IApplicationStore interface.
    /// This class allows the retriving and saving and executing of multiple
    /// operations involing application and work unit instances as defined 
    /// by both Valdero.Entity and Valdero.Data.Entity namespace. Although not 
    /// mandatory, the class supports the serialization of work unit insatances
    /// and application instances and allow the atomic execution of many 
    /// persistence routine such as that one to close an application. The class
    /// allows the definition of the path where to store the serialized units
    /// by setting the WorkUnitPool property.
    /// </summary>
    public class AdoApplicationStore : AdoStoreSupport, IApplicationStore
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the path allowing the storage of serialized work
        /// units and applications. The definition of such path is not 
        /// mandatory and it's set to be "WorkUnitStore" by default.
        /// </summary>
        public string WorkUnitPool
        {
            get { return pool; }
            // The setter is internal, so only code in this assembly can move the pool. The
            // constructor creates the directory only for the value held at construction time,
            // while WriteToFile creates whatever directory it is handed. PersistWorkUnit deletes
            // serialized units from whatever path this property holds when it runs.
            internal set { pool = value;}
        }

        #endregion

        #region Fields

        /// <summary>
        /// The syncLock personal lock of this object
        /// </summary>
        private object syncLock = new object();
    
        /// <summary>
        /// Holds QoS per application id in memory only; it is never written to the database. It is
        /// filled by CreateApplication through UpdateQoS, emptied per id by RemoveApplication, and
        /// read back by GetApplicationDataWithoutDependencies, so QoS lasts only as long as this
        /// instance. All access goes through syncLock.
        /// </summary>
        private IDictionary<string, QoS> cacheQoS = new Dictionary<string, QoS>();

        /// <summary>
        /// field containing the path of the work unit pool
        /// </summary>
        private string pool = "WorkUnitStore";

        #endregion

        #region Public methods

        /// <summary>
        /// Creating the store touches the file system before any database call. The pool directory
        /// therefore exists as soon as an instance is built, whether or not the connection settings
        /// in the base class are usable.
        /// </summary>
        public AdoApplicationStore()
        {
            // create the store if not already created
            if (!Directory.Exists(WorkUnitPool))
            {
                // With the default relative value "WorkUnitStore", the directory is resolved
                // against the process's current directory. An instance started from a different
                // working directory therefore uses a different pool. Directory.CreateDirectory
                // does not fail when the directory already exists, so the Exists check only avoids
                // a needless call.
                Directory.CreateDirectory(WorkUnitPool);
            }
        }

        /// <summary>
        /// Clean the store, removing all expired work unit and application
        /// information and associated with that work units
        /// </summary>
        /// <returns><strong>true</strong> if the clean is succeded</returns>
        public bool Clean()
        {
            // Unlike most methods here, Clean takes no lock and opens no transaction. The result
            // is true only when the CleanAppStore procedure runs without throwing, and the number
            // of rows it touches is not examined.
            bool retVal = false;
            DbConnection conn = base.OpenConnection();
            if (conn != null)
            {
                try
                {    
                    // The command gets no transaction and no parameters. It runs as a single
                    // stored procedure call on the connection just opened.
                    IDbCommand command = conn.CreateCommand();
                    command.CommandText = "CleanAppStore";
                    command.CommandType = CommandType.StoredProcedure;
                    command.ExecuteNonQuery();
                    retVal = true;
                }
                catch (Exception ex)
                {
                    // Any failure, including one raised inside the procedure, is only logged here.
                    // retVal then stays false, and the caller sees false rather than an exception.
                    logger.Error("AdoApplicationStore::CleanStore", ex);
                }
                finally
                {
                    // The connection is closed only if it is still open, so a connection that the
                    // error already closed is not closed a second time. This same guard closes
                    // every method in the class.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Creates an application
        /// </summary>
        /// <param name="application">The application info</param>
        /// <returns><strong>true</strong> in case the store succeeded</returns>
        public bool CreateApplication(ApplicationData application)
        {
            // The succeeded flag keeps its false value on every path that does not reach the early
            // return inside the try. These paths are a null connection, a null application, an
            // empty Id, and any exception.
            bool succeeded = false;
            IDbTransaction trans = null;
            DbConnection conn = base.OpenConnection();
            // The lock is taken after the connection is opened, so the connection is opened
            // outside the critical section. Everything from the guard to the close then runs under
            // syncLock, and so does the nested UpdateQoS call, which takes the same lock again on
            // the same thread.
            lock (syncLock)
            {
                // A null application or a null or empty Id skips all database work, and the method
                // returns false. The connection opened above is then left to the base class, since
                // the finally block that would close it sits inside this if.
                if (conn != null && application != null && !String.IsNullOrEmpty(application.Id))
                {
                    try
                    {
                        #region Store data in database
                        // start the transaction
                        trans = conn.BeginTransaction();
                        // The application's own columns go into one parameter collection built by
                        // CreateApplicationParameters. The shared files are written separately
                        // below, through a reused collection.
                        AdoParameterCollection parameters = this.CreateApplicationParameters(application);
                        IDbCommand command = base.CreateStoreProcedureCommand("CreateApplication", parameters, conn, trans);

                        // execute the query
                        Object result = command.ExecuteScalar();
                        // The scalar returned by CreateApplication is treated as a row count.
                        // Convert.ToInt64 turns a null result into 0, so a procedure that returns
                        // nothing yields 0 and the method later returns false.
                        Int64 affectedRows = Convert.ToInt64(result);

                        // check the affected row in order to know if we have to add the files
                        if (affectedRows == 1)
                        {
                            // The same collection object is cleared and reused as a template for
                            // AddFile, with every parameter added without a value. AddFiles then
                            // fills in the values per file, so each file reuses these eight named
                            // slots instead of a fresh collection.
                            parameters.Clear();
                            parameters.Add(new AdoParameter("FileName", DbType.String));
                            parameters.Add(new AdoParameter("FileType", DbType.Int16));
                            parameters.Add(new AdoParameter("OwnerId", DbType.String));
                            parameters.Add(new AdoParameter("DefaultServerUri", DbType.String));
                            parameters.Add(new AdoParameter("Attributes", DbType.Int16));
                            parameters.Add(new AdoParameter("Ready", DbType.Boolean));
                            parameters.Add(new AdoParameter("StorageBucketId", DbType.String));
                            parameters.Add(new AdoParameter("VirtualPath", DbType.String));

                            // shared files
                            if (application.SharedFiles.Count > 0)
                            {
                                IList<FileData> files = application.SharedFiles;
                                // AddFiles sums the per-file scalars. With three shared files that
                                // each report 1, ins is 3 and matches files.Count. If any AddFile
                                // call reports 0, the sum comes up short and the exception below
                                // rolls back the application row as well.
                                long ins = this.AddFiles(files, parameters, conn, trans);
                                if (ins != files.Count)
                                {
                                    // Throwing here, rather than returning false, sends control to
                                    // the catch block. That block rolls back the transaction, so
                                    // no partially inserted application or file set is committed.
                                    throw new Exception(
                                        String.Format("AddFiles Failed: [Expected: {0}, Added: {1}].", 
                                        files.Count, ins));
                                }
                            }
                        }

                        // The commit comes before the QoS update. A failure in the cache step can
                        // therefore no longer undo the rows written above.
                        trans.Commit();
                        #endregion

                        // then add qos
                        if (application.QoS != null)
                        {
                            // QoS is stored only in the in-memory cache after the database commit.
                            // A null QoS leaves any existing cache entry for this id untouched,
                            // because this call is skipped.
                            this.UpdateQoS(application.Id, application.QoS);
                        }

                        // Files are added only when the scalar is exactly 1, but success is
                        // reported for any positive value. The return inside the try still runs
                        // the finally block, so the connection is closed before the value reaches
                        // the caller.
                        return (affectedRows > 0);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::CreateApplication [Id:{2}] [Msg:{0}, Type:{1}].",
                                ex.Message, ex.GetType().FullName, application.Id), ex);

                        // trans is null if BeginTransaction itself failed, so the rollback is
                        // attempted only when a transaction was actually started.
                        if (trans != null)
                        {
                            trans.Rollback();
                        }
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            // This return is reached only on the failure paths. A successful creation has already
            // returned from inside the try.
            return succeeded;
        }

        /// <summary>
        /// Removes an application. This methods will also remove all the work
        /// units assoicated with the application along with their serialized 
        /// instances. All the application shared files and user credential
        /// will also be cleaned
        /// </summary>
        /// <param name="applicationId">The application identifier</param>
        /// <returns><strong>true</strong> if the store succeeded</returns>
        public bool RemoveApplication(string applicationId)
        {
            // The application row is removed through one procedure inside a transaction, and the
            // cached QoS is dropped only after that commit. The applicationId is passed on as
            // given, with no null or empty check.
            bool succeeded = false;
            IDbTransaction trans = null;
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Remove data from database
                        
                        // start the transaction
                        trans = conn.BeginTransaction();
                        AdoParameterCollection parameters = new AdoParameterCollection();
                        // The application id is the only parameter. Any removal of work units,
                        // files or credentials tied to the application happens inside the
                        // RemoveApplication procedure, not in this method.
                        parameters.Add(new AdoParameter("ApplicationID", DbType.String, applicationId));

                        // execute the query
                        IDbCommand command = base.CreateStoreProcedureCommand("RemoveApplication", parameters, conn, trans);
                        Object result = command.ExecuteScalar();
                        Int64 affectedRows = Convert.ToInt64(result);
                        // The commit runs before the cache update, so the QoS entry is removed
                        // even when the procedure reports 0 affected rows. The method returns true
                        // only when that count is above zero.
                        trans.Commit();
                        #endregion

                        // remove qos info
                        this.UpdateQoS(applicationId, null);

                        // return the succeeded flag
                        succeeded = (affectedRows > 0);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::RemoveApplication [Id:{2}] [Msg:{0}, Type:{1}].",
                                ex.Message, ex.GetType().FullName, applicationId), ex);

                        if (trans != null)
                        {
                            trans.Rollback();
                        }
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return succeeded;
        }

        /// <summary>
        /// Gets the application information fot the specified id along
        /// with its shared files.
        /// </summary>
        /// <param name="applicationId">The application identifier</param>
        /// <returns>The method returns <strong>null</strong> if the applicatio 
        /// is not persisted into the store</returns>
        public ApplicationData GetApplication(string applicationId)
        {
            // Null is the result for a missing connection, a null or empty id, an id with no row,
            // or any exception while reading or parsing.
            ApplicationData application = null;
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Retrieve data from database

                        // An empty id never reaches the database. This keeps a call with an empty
                        // id from being sent to GetApplication, whose same procedure is called
                        // with a null id in GetApplications.
                        if (!String.IsNullOrEmpty(applicationId))
                        {
                            AdoParameterCollection parameters = new AdoParameterCollection();
                            parameters.Add(new AdoParameter("ApplicationID", DbType.String, applicationId));
                            IDbCommand command = base.CreateStoreProcedureCommand("GetApplication", parameters, conn, null);
                            IDataReader reader = command.ExecuteReader();

                            // Only the first row is read, because an application id is expected to
                            // match at most one row.
                            if (reader.Read())
                            {
                                // retrieve the application data
                                application = this.GetApplicationDataWithoutDependencies(reader);
                                // The reader must be closed before GetFilesFromDataBase runs its
                                // own command on the same connection. That call fills
                                // application.SharedFiles in place with the files of type Shared.
                                reader.Close();

                                // then shared files
                                this.GetFilesFromDataBase(
                                    application.SharedFiles,
                                    applicationId,
                                    FileDataType.Shared,
                                    conn, null);

                            }
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::GetApplication [Id:{2}] [Msg:{0}, Type:{1}].",
                                ex.Message, ex.GetType().FullName, applicationId), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return application;
        }

        /// <summary>
        /// Checks if the specified application is contained within the store or not
        /// </summary>
        /// <param name="applicationId">The identifier of the information to store</param>
        /// <returns>true if the store contains the given information, false otherwise</returns>
        public bool ContainsApplication(string applicationId)
        {
            // Unlike the other lookups, this one takes no lock and does not check applicationId.
            // It returns true only when CountApplications returns a value above zero, and false on
            // any error.
            bool succeeded = false;
            DbConnection conn = base.OpenConnection();
            if (conn != null)
            {
                try
                {
                    AdoParameterCollection parameters = new AdoParameterCollection();
                    parameters.Add(new AdoParameter("ApplicationID", DbType.String, applicationId));
                    IDbCommand command = base.CreateStoreProcedureCommand("CountApplications", parameters, conn, null);
                    Object result = command.ExecuteScalar();
                    Int64 affectedRows = Convert.ToInt64(result);
                    succeeded = affectedRows > 0;
                }
                catch (Exception ex)
                {
                    logger.Error(String.Format(
                        "AdoApplicationStore::ContainsApplication [Id:{2}] [Msg:{0}, Type:{1}].",
                            ex.Message, ex.GetType().FullName, applicationId), ex);
                }
                finally
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                }
            }
            return succeeded;
        }

        /// <summary>
        /// Gets the list of all the applications. For each application the
        /// shared files are fetched.
        /// </summary>
        /// <returns>A list of applications</returns>
        public IList<ApplicationData> GetApplications()
        {
            // The list is created before the connection is opened, so every failure path still
            // returns a non-null list. That list may be empty or hold only the applications read
            // before the error.
            IList<ApplicationData> applications = new List<ApplicationData>();
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Retrieve data from database

                        AdoParameterCollection parameters = new AdoParameterCollection();
                        // The same GetApplication procedure used for a single lookup is called
                        // with a null id. Every row it returns is then parsed, instead of only the
                        // first.
                        parameters.Add(new AdoParameter("ApplicationID", DbType.String, null));
                        IDbCommand command = base.CreateStoreProcedureCommand("GetApplication", parameters, conn, null);
                        IDataReader reader = command.ExecuteReader();

                        while (reader.Read())
                        {
                            // retrieve the application data
                            ApplicationData application = this.GetApplicationDataWithoutDependencies(reader);
                            // GetApplicationDataWithoutDependencies always constructs an object or
                            // throws, so in practice this check never drops a row. A parsing
                            // exception aborts the loop and is logged by the outer catch.
                            if (application != null)
                            {
                                applications.Add(application);
                            }
                        }

                        reader.Close();
                        // Shared files are fetched only after the reader is closed, with one
                        // GetFiles call per application on the same connection. With n
                        // applications this issues n extra procedure calls.
                        foreach (ApplicationData a in applications)
                        {
                            
                            // then shared files
                            GetFilesFromDataBase(a.SharedFiles, 
                                a.Id, FileDataType.Shared, conn, null);
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::GetApplications [Msg:{0}, Type:{1}].",
                                ex.Message, ex.GetType().FullName), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return applications;
        }

        /// <summary>
        /// Gets the list of identifiers for all the nodes that are active 
        /// and are serving the specified application. This vector is used to
        /// forward work unit cancellation messages from manager to the nodes
        /// as defined by the specified parameter.
        /// </summary>
        /// <param name="applicationId">The application identifier</param>
        /// <returns>  A list of node identifiers or empty list if any 
        ///	            application are created</returns>
        public IList<string> GetApplicationNodes(string applicationId)
        {
            // The result lists the node ids returned by GetApplicationNodes for this application.
            // The list is empty when no rows come back, when the connection is missing, or when
            // the query fails.
            IList<string> nodeIds = new List<string>();
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Retrieve data from database

                        AdoParameterCollection parameters = new AdoParameterCollection();
                        parameters.Add(new AdoParameter("ApplicationId", DbType.String, applicationId));
                        IDbCommand command = base.CreateStoreProcedureCommand("GetApplicationNodes", parameters, conn, null);
                        IDataReader reader = command.ExecuteReader();

                        while (reader.Read())
                        {
                            // Column 0 of each row is read as a non-null string. A null value in
                            // that column throws, and the nodes already collected are returned as
                            // they are.
                            String nodeId = reader.GetString(0);
                            nodeIds.Add(nodeId);
                        }

                        reader.Close();

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::GetApplicationNodes [Id:{2}] [Msg:{0}, Type:{1}].",
                                ex.Message, ex.GetType().FullName, applicationId), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return nodeIds;
        }

        /// <summary>
        /// Gets the state of the application with the specified identifier
        /// </summary>
        /// <param name="applicationId">The application id</param>
        /// <returns>The state of the application</returns>
        public ApplicationState GetApplicationState(string applicationId)
        {
            // Unknown is returned for a missing connection, an empty id, an id without a row, and
            // any error. Callers cannot tell these cases apart from an application that is really
            // in the Unknown state.
            ApplicationState state = ApplicationState.Unknown;
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Retrieve data from database

                        if (!String.IsNullOrEmpty(applicationId))
                        {
                            AdoParameterCollection parameters = new AdoParameterCollection();
                            parameters.Add(new AdoParameter("ApplicationID", DbType.String, applicationId));
                            IDbCommand command = base.CreateStoreProcedureCommand("GetApplicationState", parameters, conn, null);
                            IDataReader reader = command.ExecuteReader();

                            if (reader.Read())
                            {
                                // The stored Int16 is converted with Enum.ToObject, which accepts
                                // numbers that are not defined in ApplicationState. A number
                                // outside the enum's members therefore comes back as an undefined
                                // enum value rather than raising an error.
                                state = (ApplicationState)Enum.ToObject(
                                            typeof(ApplicationState), reader.GetInt16(0));
                                reader.Close();
                            }
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::GetApplicationState [Id:{2}] [Msg:{0}, Type:{1}].",
                                ex.Message, ex.GetType().FullName, applicationId), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Updates the state of the specified application
        /// </summary>
        /// <param name="applicationId">The application id</param>
        /// <param name="state">The current application state</param>
        public bool UpdateApplicationState(string applicationId, ApplicationState state)
        {
            // The state is written through the UpdateApplication procedure, with no transaction.
            // FinishedDateTime is filled in only for the states that end an application.
            bool succeeded = false;
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Update data in database

                        if (!String.IsNullOrEmpty(applicationId))
                        {
                            AdoParameterCollection parameters = new AdoParameterCollection();
                            parameters.Add(new AdoParameter("ApplicationID", DbType.String, applicationId));
                            // Finished and Error stamp the current local time through FormatDate.
                            // For example, moving an application to Error at 14:05 sends 14:05 as
                            // FinishedDateTime.
                            if (state == ApplicationState.Finished || state == ApplicationState.Error)
                            {
                                parameters.Add(new AdoParameter(
                                        "FinishedDateTime", DbType.DateTime,
                                            base.FormatDate(DateTime.Now, true, true)));
                            }
                            else
                            {
                                // For every other state, the FinishedDateTime parameter is created
                                // without a value. Whether that clears or keeps the stored time is
                                // decided by the procedure.
                                parameters.Add(new AdoParameter("FinishedDateTime", DbType.DateTime));
                            }
                            // The enum value itself is passed as the Int16 parameter, so the
                            // stored number is the state's underlying value.
                            parameters.Add(new AdoParameter("State", DbType.Int16, state));
                            
                            IDbCommand command = base.CreateStoreProcedureCommand("UpdateApplication", parameters, conn, null);
                            Object result = command.ExecuteScalar();
                            Int64 affectedRows = Convert.ToInt64(result);
                            succeeded = (affectedRows > 0);
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::UpdateApplication [Id:{2}] [Msg:{0}, Type:{1}].", 
                                ex.Message, ex.GetType().FullName, applicationId), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return succeeded;
        }

        /// <summary>
        /// Adds the work unit along with its input and output files to the store.
        /// </summary>
        /// <param name="unit">The work unit information</param>
        /// <returns><strong>true</strong> in case the work unit is added</returns>
        public bool AddWorkUnit(WorkUnit unit)
        {
            // The unit row, its serialized instance and its input and output files are written in
            // one RepeatableRead transaction. The method returns true on commit and false on any
            // failure, after rolling back.
            IDbTransaction trans = null;
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        // start the transaction
                        trans = conn.BeginTransaction(IsolationLevel.RepeatableRead);
                        AdoParameterCollection parameters = new AdoParameterCollection();
                        // A null unit throws at this first member access. The catch then logs
                        // using unit.Id, so the logging step itself fails on a null unit.
                        parameters.Add(new AdoParameter("Id", DbType.String, unit.Id));
                        parameters.Add(new AdoParameter("ApplicationId", DbType.String, unit.ApplicationId));
                        parameters.Add(new AdoParameter("Name", DbType.String, unit.Name));
                        parameters.Add(new AdoParameter("State", DbType.Int16, unit.State));
                        parameters.Add(new AdoParameter("ReservationId", DbType.String, unit.ReservationId));
                        parameters.Add(new AdoParameter("NodeId", DbType.String, unit.NodeId));
                        parameters.Add(new AdoParameter("ResubmitMode", DbType.Int16, unit.ResubmitMode));
                        parameters.Add(new AdoParameter(
                            "SubmissionTime", DbType.DateTime, unit.SubmissionTime));
                        parameters.Add(new AdoParameter(
                            "QueuedTime", DbType.DateTime,
                            base.FormatDate(unit.QueuedTime, true, true)));
                        parameters.Add(new AdoParameter(
                            "ScheduleTime", DbType.DateTime,
                            base.FormatDate(unit.ScheduleTime, true, true)));
                        parameters.Add(new AdoParameter(
                            "CompletionTime", DbType.DateTime,
                            base.FormatDate(unit.CompletionTime, true, true)));
                        parameters.Add(new AdoParameter("Preemptable", DbType.Boolean, unit.Preemptable));
                        // MaximumExecutionTime is stored as its tick count, and the readers
                        // rebuild it with new TimeSpan(ticks). For example, 90 seconds is stored
                        // as 900000000.
                        parameters.Add(new AdoParameter(
                            "MaximumExecutionTime", DbType.Int64, unit.MaximumExecutionTime.Ticks));
                        parameters.Add(new AdoParameter("Priority", DbType.Int16, unit.Priority));
                        // The whole unit, including its file lists, is serialized into the
                        // Instance column. GetQueuedWorkUnits and GetWorkUnitFromDatabase later
                        // deserialize it and then overwrite the scalar fields from the row.
                        byte[] buffer = IOUtil.Serialize(unit);
                        parameters.Add(new AdoParameter("Instance", DbType.Binary, buffer));
                        // InstanceSize records the byte length of the serialized buffer. The
                        // readers pass this length to ReadStream to know how many bytes to take
                        // from column 14.
                        parameters.Add(new AdoParameter("InstanceSize", DbType.Int64, buffer.Length));

                        // execute the query
                        IDbCommand command = base.CreateStoreProcedureCommand("AddWorkUnit", parameters, conn, trans);
                        Object result = command.ExecuteScalar();
                        Int64 affectedRows = Convert.ToInt64(result);

                        // check the affected row in order to know if we have to add the files
                        if (affectedRows > 0)
                        {
                            // The parameter collection is reused as the AddFile template. This is
                            // the same idea as in CreateApplication, though the parameters are
                            // added in a different order here.
                            parameters.Clear();
                            parameters.Add(new AdoParameter("FileName", DbType.String));
                            parameters.Add(new AdoParameter("FileType", DbType.Int16));
                            parameters.Add(new AdoParameter("OwnerId", DbType.String));
                            parameters.Add(new AdoParameter("DefaultServerUri", DbType.String));
                            parameters.Add(new AdoParameter("Ready", DbType.Boolean));
                            parameters.Add(new AdoParameter("Attributes", DbType.Int16));
                            parameters.Add(new AdoParameter("StorageBucketId", DbType.String));
                            parameters.Add(new AdoParameter("VirtualPath", DbType.String));

                            // first input files
                            IList<FileData> files = unit.InputFiles;
                            // Unlike CreateApplication, the file counts returned here are not
                            // compared with the list sizes, so a file the procedure does not
                            // insert goes unnoticed. Only an exception rolls the unit back.
                            long inFiles = this.AddFiles(files, parameters, conn, trans);

                            // then output files
                            files = unit.OutputFiles;
                            long outFiles = this.AddFiles(files, parameters, conn, trans);
                        }

                        // Files are added only when the AddWorkUnit scalar is positive, but the
                        // transaction is committed either way. A zero result therefore still ends
                        // in a commit and a return of true.
                        trans.Commit();

                        return true;

                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::AddWorkUnit [Id:{2}] [Msg:{0}, Type:{1}].",
                                ex.Message, ex.GetType(), unit.Id), ex);
                        if (trans != null)
                        {
                            trans.Rollback();
                        }
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            // This line is reached when there is no connection or when any step threw and the
            // transaction was rolled back.
            return false;
        }

        /// <summary>
        /// Write the serialized work unit in a file system path
        /// </summary>
        /// <param name="tmpDir">The tmp directory</param>
        /// <param name="unit">The work unit to be serialized</param>
        private void WriteToFile(string tmpDir, WorkUnit unit)
        {
            // The unit is serialized to a file named by its Id inside tmpDir, so a later write for
            // the same Id replaces the earlier file. PersistWorkUnit deletes files with this
            // naming from WorkUnitPool.
            lock (syncLock)
            {
                try
                {
                    if (!Directory.Exists(tmpDir))
                    {
                        Directory.CreateDirectory(tmpDir);
                    }
                    // Path.Combine joins the directory and the raw unit Id. An Id containing path
                    // separators therefore lands in a subfolder or elsewhere on disk. Failures are
                    // only logged, so the caller cannot tell whether the file was written.
                    IOUtil.WriteByteArrayToFile(Path.Combine(tmpDir, unit.Id), IOUtil.Serialize(unit));
                }
                catch (Exception ex)
                {
                    logger.Error(String.Format(
                        "AdoApplicationStore::WriteToFile: Failed to save work unit instance. " +
                            "[Id:{2}] [Msg:{0}, Type:{1}].", ex.Message, ex.GetType().FullName, unit.Id), ex);
                }
            }
        }

        /// <summary>
        /// Updates the information about the work unit. This method is straigthforward
        /// wrapper to UpdateWorkUnit(WorkUnit, true).
        /// </summary>
        /// <param name="unit">The work unit info</param>
        /// <returns>true if the storage is able to save the information, false otherwise</returns>
        public bool UpdateWorkUnit(WorkUnit unit)
        {
            // The single-argument form always re-serializes and stores the instance.
            // PersistWorkUnit calls the two-argument form with false instead, to skip that cost.
            return this.UpdateWorkUnit(unit, true);
        }

        /// <summary>
        /// Gets a list of work units for the specified application. Files are fetched
        /// but the work units' serialized instances is not.
        /// </summary>
        /// <param name="applicationId">The application id</param>
        /// <returns>The list of valid work units or an empty list
        /// if none are available</returns>
        public IList<WorkUnit> GetWorkUnits(string applicationId)
        {
           // Unstarted is only a placeholder here, because filterByState is false, so units in
           // every state are returned. Files are fetched, and the serialized instance is not.
           return this.GetWorkUnitsFromDataBase(applicationId, null, null, 
                WorkUnitState.Unstarted, false, true, false);  
        }

        /// <summary>
        /// Gets a list of work units for the specified application that
        /// are in the specified state. Files are feteched but the work
        /// unit serialized instance is not.
        /// </summary>
        /// <param name="applicationId">The id of the application</param>
        /// <param name="state">The state of the work unit</param>
        /// <returns>The list of work units</returns>
        public IList<WorkUnit> GetWorkUnits(string applicationId, WorkUnitState state)
        {
            // Passing true for filterByState makes the state a real filter sent to GetWorkUnits.
            // Files are still fetched for each returned unit.
            return this.GetWorkUnitsFromDataBase(applicationId, null, null,
                state, true, true, false);
        }
    
        /// <summary>
        /// Gets a list of work units for the specified application in passed state
        ///  and filtered by files or not. Fetch files settings boolean flag allows
        ///  to filter work units and avoi execution fetching of files. 
        /// </summary>
        /// <param name="applicationId">The identifier of the application</param>
        /// <param name="state">The state of the work unit</param>
        /// <param name="fetchFiles">true to fetch files, false to skip this step</param>
        /// <returns>The list of work units</returns>
        public IList<WorkUnit> GetWorkUnits(string applicationId, 
            WorkUnitState state, bool fetchFiles)
        {
            // Identical to the two-argument form, except the caller decides whether files are
            // fetched. Passing false skips one GetFiles query per unit.
            return this.GetWorkUnitsFromDataBase(applicationId, null, null,
                state, true, fetchFiles, false);
        }

        /// <summary>
        /// Gets a list of already queued work units. This method is
        /// basically used by scheduler to load already queued work units
        /// in case of restart (manager failure and restart scenario).
        /// </summary>
        /// <returns>The list of work units</returns>
        public IList<WorkUnit> GetQueuedWorkUnits()
        {
            // Unlike GetWorkUnitsFromDataBase, this method reads the serialized instance of every
            // queued unit. Each unit therefore comes back with the state it was serialized with,
            // plus the current row values.
            IList<WorkUnit> workUnits = new List<WorkUnit>();
            DbConnection conn = base.OpenConnection();
            DbTransaction trans = null;
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {

                        #region Retrieve data from database

                        // The read runs in a RepeatableRead transaction, so the rows it reads
                        // cannot be changed by other transactions until the commit or rollback
                        // below.
                        trans = conn.BeginTransaction(IsolationLevel.RepeatableRead);
                        AdoParameterCollection parameters = new AdoParameterCollection();
                        IDbCommand command = base.CreateStoreProcedureCommand("GetQueuedWorkUnits", parameters, conn, trans);
                        IDataReader reader = command.ExecuteReader();
                        // count tracks the rows seen and actual the rows turned into units. For
                        // example, five rows with one bad instance give count 5 and actual 4,
                        // which triggers the exception further down.
                        int count = 0;
                        int actual = 0;
                        while (reader.Read())
                        {
                            try
                            {
                                long instanceSize = reader.GetInt64(15);
                                // The length in column 15 tells ReadStream how many bytes of the
                                // instance in column 14 to read.
                                byte[] instance = base.ReadStream(reader, 14, instanceSize);
                                // The as cast yields null when the bytes are not a WorkUnit. The
                                // next line then throws a NullReferenceException, which the
                                // per-row catch logs, and that row is left out of the list.
                                WorkUnit unit = IOUtil.Deserialize(instance) as WorkUnit;
                                unit.Id = reader.GetString(0);
                                unit.ApplicationId = reader.GetString(1);
                                unit.State = (WorkUnitState)reader.GetInt16(2);
                                unit.ReservationId = (!reader.IsDBNull(3) ? reader.GetString(3) : null);
                                unit.NodeId = !reader.IsDBNull(4) ? reader.GetString(4) : null;
                                unit.ResubmitMode = (ResubmitMode)reader.GetInt16(5);
                                unit.SubmissionTime = reader.GetDateTime(6);
                                // A null queued, schedule or completion time becomes
                                // DateTime.MaxValue. MaxValue therefore stands for "not set"
                                // everywhere these units are read.
                                unit.QueuedTime = (!reader.IsDBNull(7)) ? reader.GetDateTime(7) : DateTime.MaxValue;
                                unit.ScheduleTime = (!reader.IsDBNull(8)) ? reader.GetDateTime(8) : DateTime.MaxValue;
                                unit.CompletionTime = (!reader.IsDBNull(9)) ? reader.GetDateTime(9) : DateTime.MaxValue;
                                unit.Name = reader.GetString(10);
                                unit.Preemptable = reader.GetBoolean(11);
                                unit.MaximumExecutionTime = new TimeSpan(reader.GetInt64(12));
                                unit.Priority = (Priority)reader.GetInt16(13);
                                workUnits.Add(unit);
                                actual ++;
                            }
                            catch (Exception ex)
                            {
                                // A failing row is only logged here, and the loop continues with
                                // the next row. This lets count and actual drift apart.
                                logger.Error(String.Format(
                                    "AdoApplicationStore::GetQueuedWorkUnits [Msg:{0}, Type:{1}].",
                                        ex.Message, ex.GetType().FullName), ex);
                            }
                            count ++;
                        }
                        reader.Close();
                        // A mismatch rolls the transaction back and is logged by the outer catch.
                        // The method still returns the units that were read successfully, not an
                        // empty list.
                        if (count != actual)
                        {
                            throw new Exception(
                                "GetQueuedWorkUnits: Some workunits cannot be "+
                                    "deserialized, beacuse of the missing instance data!");
                        }
                        trans.Commit();
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        if (trans != null)
                        {
                            // Rollback is attempted only if BeginTransaction succeeded. The error
                            // is then logged, and the partial workUnits list is returned.
                            trans.Rollback();
                        }
                        logger.Error(String.Format(
                            "AdoApplicationStore::GetQueuedWorkUnits [Msg:{0}, Type:{1}].",
                                ex.Message, ex.GetType().FullName), ex);
                    }
                    finally
                    {
                        if (conn != null && conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return workUnits;
        }

        /// <summary>
        /// Sets the new state of the specified work unit. In case the new state 
        /// is QUEUED the QueuedTime is set to the current date and time
        /// </summary>
        /// <param name="workUnitId">The work unit identifier</param>
        /// <param name="newState">The new work unit state</param>
        /// <returns><strong>true</strong> if the state is succesfully updated</returns>
        public bool UpdateWorkUnitState(string workUnitId, WorkUnitState newState)
        {
            // Only the state is changed through the shared UpdateWorkUnit procedure. Every other
            // column parameter is sent without a value, and the queued time is the one exception.
            bool suceeded = false;
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Update data in database

                        if (!String.IsNullOrEmpty(workUnitId))
                        {
                            AdoParameterCollection parameters = new AdoParameterCollection();
                            parameters.Add(new AdoParameter("WorkUnitId", DbType.String, workUnitId));
                            // These parameters carry no value, so this call does not set them.
                            // Whether the procedure leaves those columns unchanged is decided by
                            // the procedure, which is shared with the full UpdateWorkUnit.
                            parameters.Add(new AdoParameter("Name", DbType.String));
                            parameters.Add(new AdoParameter("State", DbType.Int16, newState));
                            parameters.Add(new AdoParameter("ReservationId", DbType.String));
                            parameters.Add(new AdoParameter("NodeId", DbType.String));
                            parameters.Add(new AdoParameter("ResubmitMode", DbType.Int16));
                            parameters.Add(new AdoParameter("SubmissionTime", DbType.DateTime));
                            parameters.Add(new AdoParameter("ScheduleTime", DbType.DateTime));
                            parameters.Add(new AdoParameter("CompletionTime", DbType.DateTime));
                            parameters.Add(new AdoParameter("Instance", DbType.Binary));
                            parameters.Add(new AdoParameter("InstanceSize", DbType.Int64));
                            // Only the Queued state stamps QueuedTime, using the current local
                            // time directly rather than FormatDate. Every other state leaves
                            // QueuedTime without a value.
                            if (newState == WorkUnitState.Queued)
                            {
                                parameters.Add(new AdoParameter("QueuedTime", DbType.DateTime, DateTime.Now));
                            }
                            else
                            {
                                parameters.Add(new AdoParameter("QueuedTime", DbType.DateTime));
                            }
                            IDbCommand command = base.CreateStoreProcedureCommand("UpdateWorkUnit", parameters, conn, null);
                            Object result = command.ExecuteScalar();
                            Int64 rows = Convert.ToInt64(result);
                            // The method returns straight from the try, with true when the
                            // procedure reports at least one row. It returns false for an empty
                            // id, a missing connection or an error, because suceeded is never
                            // changed.
                            return rows > 0;
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::UpdateWorkUnitState [Id:{2}, State:{3}] [Msg:{0}, Type:{1}].",
                            ex.Message, 
                            ex.GetType().FullName, 
                            workUnitId, newState), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return suceeded;
        }

        /// <summary>
        /// Gets the state of the specified work unit
        /// </summary>
        /// <param name="workUnitId">The work unit identifier</param>
        /// <returns>The state of the work unit</returns>
        public WorkUnitState GetWorkUnitState(string workUnitId)
        {
            // Unstarted is the fallback for a missing connection, an empty id, an unknown id and
            // any error. A caller cannot tell these from a unit that really is Unstarted.
            WorkUnitState state = WorkUnitState.Unstarted;
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Retrieve data from database

                        if (!String.IsNullOrEmpty(workUnitId))
                        {
                            AdoParameterCollection parameters = new AdoParameterCollection();
                            parameters.Add(new AdoParameter("Id", DbType.String, workUnitId));
                            IDbCommand command = base.CreateStoreProcedureCommand("GetWorkUnitState", parameters, conn, null);
                            IDataReader reader = command.ExecuteReader();

                            if (reader.Read())
                            {
                                // The Int16 is cast directly to the enum, so a stored number with
                                // no matching member comes back as that raw value.
                                state = (WorkUnitState)reader.GetInt16(0);
                            }
                            reader.Close();
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::GetWorkUnitState [Id:{2}] [Msg:{0}, Type:{1}].",
                            ex.Message, 
                            ex.GetType().FullName, 
                            workUnitId), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Gets a dictionary containing the state of all the work units
        /// for the specified application
        /// </summary>
        /// <param name="applicationId">The application identifier</param>
        /// <returns>A dictionary containing the state or empty dictionary
        /// if no work units are found for the selected applciation</returns>
        public IDictionary<string, WorkUnitState> GetWorkUnitStates(string applicationId)
        {
            // The result maps unit id to state for one application. It is empty for an empty id, a
            // missing connection or an application with no units.
            IDictionary<string, WorkUnitState> dictionary = new Dictionary<string, WorkUnitState>();
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Retrieve data from database

                        if (!String.IsNullOrEmpty(applicationId))
                        {
                            AdoParameterCollection parameters = new AdoParameterCollection();
                            parameters.Add(new AdoParameter("ApplicationId", DbType.String, applicationId));
                            IDbCommand command = base.CreateStoreProcedureCommand("GetWorkUnitStates", parameters, conn, null);
                            IDataReader reader = command.ExecuteReader();

                            while (reader.Read())
                            {
                                // Dictionary.Add throws on a repeated id. The catch then logs it
                                // and returns the entries collected before the duplicate.
                                dictionary.Add(reader.GetString(0), (WorkUnitState)reader.GetInt16(1));
                            }
                            reader.Close();
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::GetWorkUnitStates [AppId:{2}] [Msg:{0}, Type:{1}].",
                            ex.Message, 
                            ex.GetType().FullName, 
                            applicationId), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Updates the information about the work unit.
        /// </summary>
        /// <param name="updateInstance">If true we have to update the instance of the work unit too</param>
        /// <param name="unit">The work unit info</param>
        /// <returns>true if the storage is able to save the information, false otherwise</returns>
        public bool UpdateWorkUnit(WorkUnit unit, bool updateInstance)
        {
            // Every column of the unit is rewritten in a RepeatableRead transaction. The
            // serialized instance is replaced only when updateInstance is true. This is the form
            // PersistWorkUnit uses with false.
            DbConnection conn = base.OpenConnection();
            DbTransaction trans = null;
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Update data in database

                        // A transaction is used even though only one procedure runs. The commit
                        // and the rollback then bracket that single call.
                        trans = conn.BeginTransaction(IsolationLevel.RepeatableRead);
                        AdoParameterCollection parameters = new AdoParameterCollection();
                        parameters.Add(new AdoParameter("WorkUnitId", DbType.String, unit.Id));
                        parameters.Add(new AdoParameter("Name", DbType.String, unit.Name));
                        parameters.Add(new AdoParameter("State", DbType.Int16, unit.State));
                        parameters.Add(new AdoParameter("ReservationId", DbType.String, unit.ReservationId));
                        // A unit on no node clears the node: the procedure keeps the node on null and clears it on "".
                        parameters.Add(new AdoParameter("NodeId", DbType.String, unit.NodeId ?? String.Empty));
                        parameters.Add(new AdoParameter("ResubmitMode", DbType.Int16, unit.ResubmitMode));
                        parameters.Add(new AdoParameter("SubmissionTime", DbType.DateTime, unit.SubmissionTime));
                        parameters.Add(new AdoParameter("QueuedTime", DbType.DateTime,
                                                        base.FormatDate(unit.QueuedTime, true, true)));
                        parameters.Add(new AdoParameter("ScheduleTime", DbType.DateTime,
                                                        base.FormatDate(unit.ScheduleTime, true, true)));
                        parameters.Add(new AdoParameter("CompletionTime", DbType.DateTime,
                                                        base.FormatDate(unit.CompletionTime, true, true)));
                        // With updateInstance true, the instance is serialized again and its byte
                        // length stored. This keeps InstanceSize matched to the buffer that
                        // ReadStream will later read.
                        if (updateInstance)
                        {
                            byte[] buffer = IOUtil.Serialize(unit);
                            parameters.Add(new AdoParameter("Instance", DbType.Binary, buffer));
                            parameters.Add(new AdoParameter("InstanceSize", DbType.Int64, buffer.Length));
                        }
                        else
                        {
                            // Without an instance update, both parameters carry no value, so the
                            // stored bytes and size are passed to the procedure unchanged.
                            parameters.Add(new AdoParameter("Instance", DbType.Binary));
                            parameters.Add(new AdoParameter("InstanceSize", DbType.Int64));
                        }

                        IDbCommand command = base.CreateStoreProcedureCommand("UpdateWorkUnit", parameters, conn, trans);
                        Object result = command.ExecuteScalar();
                        Int64 rows = Convert.ToInt64(result);
                        trans.Commit();
                        // The commit happens before the row count is checked. A call that matches
                        // no row still commits and then returns false.
                        return rows > 0;

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        if (trans != null)
                        {
                            trans.Rollback();
                        }

                        logger.Error(String.Format(
                            "AdoApplicationStore::UpdateWorkUnit [Id:{2}] [Msg:{0}, Type:{1}].",
                            ex.Message,
                            ex.GetType().FullName, unit.Id), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the work unit with the specified identifier. Files are fetched but
        /// the serialized instance of the work unit is not
        /// </summary>
        /// <param name="workUnitId">The work unit id</param>
        /// <returns>The work unit or <strong>null</strong> if not found</returns>
        public WorkUnit GetWorkUnit(string workUnitId)
        {
            // The single-argument form fetches the unit's files but not its serialized instance.
            return this.GetWorkUnit(workUnitId, true);
        }

        /// <summary>
        /// Gets the work unit with the specified identifier by deciding whether or not to fetch
        /// files for such work unit. 
        /// </summary>
        /// <param name="workUnitId">The work unit id</param>
        /// <param name="fetchFiles">true to fetch files, false otherwise</param>
        /// <returns>The work unit or <strong>null</strong> if not found</returns>
        public WorkUnit GetWorkUnit(string workUnitId, bool fetchFiles)
        {
            // Passing false for fetchInstance builds a fresh WorkUnit from the row columns instead
            // of deserializing column 14.
            return this.GetWorkUnitFromDatabase(workUnitId, fetchFiles, false);
        }

        /// <summary>
        /// Gets the work unit with the specified identifier by deciding whether or not to fetch
        /// files and serialized instance for such work unit. 
        /// </summary>
        /// <param name="workUnitId">The work unit id</param>
        /// <param name="fetchFiles">true to fetch files, false otherwise</param>
        /// <param name="fetchInstance">true to fetch the serialized instance, false otherwise</param>
        /// <returns>The work unit or <strong>null</strong> if not found</returns>
        public WorkUnit GetWorkUnit(string workUnitId, bool fetchFiles, bool fetchInstance)
        {
            // With fetchInstance true, the unit is deserialized from the stored instance and its
            // scalar fields are then overwritten from the row. This is the only public lookup that
            // returns the serialized state.
            return this.GetWorkUnitFromDatabase(workUnitId, fetchFiles, fetchInstance);
        }

        /// <summary>
        /// Updates the state of the work unit specified by the work unit identifier. It also
        /// recored the specified time accondring to the new state. If the new state is <strong>
        /// Completed</strong>, <strong>Stopped</strong>, <strong>Failed </strong>or
        /// <strong>Aborted</strong>then the serialized instance field is removed from the storage
        /// </summary>
        /// <param name="workUnitId">The work unit id</param>
        /// <param name="state">The new work unit state</param>
        /// <param name="recordTime">The recorded time related to the new state</param>
        /// <returns><strong>true</strong> if the state is succesfully updated</returns>
        public bool UpdateWorkUnit(string workUnitId, WorkUnitState state, DateTime recordTime)
        {
            // Only the state and the one time that matches it are updated, through the shared
            // UpdateWorkUnit procedure without a transaction. For terminal states the stored
            // instance is also blanked.
            bool succeeded = false;
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Update data in database

                        if (!String.IsNullOrEmpty(workUnitId))
                        {
                            AdoParameterCollection parameters = new AdoParameterCollection();
                            parameters.Add(new AdoParameter("WorkUnitId", DbType.String, workUnitId));
                            // Every parameter starts without a value, and the switch below fills
                            // in at most one time column. The other columns are left for the
                            // procedure to keep or clear.
                            parameters.Add(new AdoParameter("Name", DbType.String));
                            parameters.Add(new AdoParameter("State", DbType.Int16, state));
                            parameters.Add(new AdoParameter("ReservationId", DbType.String));
                            parameters.Add(new AdoParameter("NodeId", DbType.String));
                            parameters.Add(new AdoParameter("ResubmitMode", DbType.Int16));
                            parameters.Add(new AdoParameter("SubmissionTime", DbType.DateTime));
                            parameters.Add(new AdoParameter("QueuedTime", DbType.DateTime));
                            parameters.Add(new AdoParameter("ScheduleTime", DbType.DateTime));
                            parameters.Add(new AdoParameter("CompletionTime", DbType.DateTime));
                            parameters.Add(new AdoParameter("Instance", DbType.Binary));
                            parameters.Add(new AdoParameter("InstanceSize", DbType.Int64));

                            // set all the other time to null
                            switch (state)
                            {
                                // For example, Queued with recordTime 10:00 sends QueuedTime 10:00
                                // and nothing else. The ScheduleTime and CompletionTime parameters
                                // stay without values.
                                case WorkUnitState.Queued:
                                    parameters["QueuedTime"].Value = recordTime;
                                    break;
                                // Running records recordTime as the schedule time. States not
                                // listed in this switch change only the State column.
                                case WorkUnitState.Running:
                                    parameters["ScheduleTime"].Value = recordTime;
                                    break;
                                // The four terminal states share one branch, so each of them
                                // records the completion time and clears the instance in the same
                                // way.
                                case WorkUnitState.Stopped:
                                case WorkUnitState.Failed:
                                case WorkUnitState.Aborted:
                                case WorkUnitState.Completed:
                                    parameters["CompletionTime"].Value = recordTime;
                                    // An empty byte array and a size of 0 are sent as real values,
                                    // unlike the valueless parameters. The stored instance is
                                    // therefore emptied once the unit has finished, failed,
                                    // stopped or aborted.
                                    parameters["Instance"].Value = new byte[] { }; ;
                                    parameters["InstanceSize"].Value = 0;
                                    break;
                            }

                            IDbCommand command = base.CreateStoreProcedureCommand("UpdateWorkUnit", parameters, conn, null);
                            Object result = command.ExecuteScalar();
                            Int64 affectedRows = Convert.ToInt64(result);
                            // Success means the procedure reported at least one row. An empty id
                            // leaves succeeded false without calling the database.
                            succeeded = (affectedRows > 0);
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::UpdateWorkUnit [Id:{2}, State:{3}] [Msg:{0}, Type:{1}].",
                            ex.Message, ex.GetType().FullName, workUnitId, state), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return succeeded;
        }

        /// <summary>
        /// Determines whether the have the work unit specified 
        /// has files associated with it or not.
        /// </summary>
        /// <param name="workUnitId">The work unit id</param>
        /// <param name="type">The type of file</param>
        /// <returns><strong>true</strong> if has files associated of the 
        /// specified type or <strong>false</strong> otherwise</returns>
        public bool HasFiles(string workUnitId, FileDataType type)
        {
            // The WorkUnitHasFiles procedure is asked for this unit's files of one type, or of any
            // type. The method returns true only when the scalar is positive.
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Update data in database

                        AdoParameterCollection parameters = new AdoParameterCollection();
                        parameters.Add(new AdoParameter("WorkUnitId", DbType.String, workUnitId));
                        AdoParameter fileType = new AdoParameter("FileType", DbType.Int16);
                        parameters.Add(fileType);
                        // For Any, the FileType parameter is sent without a value. Every other
                        // type passes its enum value, so only Any leaves the type open.
                        if (type != FileDataType.Any)
                        {
                            fileType.Value = type;
                        }

                        IDbCommand command = base.CreateStoreProcedureCommand("WorkUnitHasFiles", parameters, conn, null);
                        Object result = command.ExecuteScalar();
                        Int64 affectedRows = Convert.ToInt64(result);
                        // Returning from inside the try still runs the finally block that closes
                        // the connection. Errors fall through to the false at the end.
                        return affectedRows > 0;

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::HasFiles [Id:{2}, Type:{3}] [Msg:{0}, Type:{1}].",
                            ex.Message, ex.GetType().FullName, workUnitId, type), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the work units in the specified state for the passed node id
        /// </summary>
        /// <param name="nodeId">The node identifier</param>
        /// <param name="state">The state of the work unit</param>
        /// <returns>The list of work units</returns>
        public IList<WorkUnit> GetWorkUnitsOnNode(string nodeId, WorkUnitState state)
        {
            // A null node id returns an empty list without opening a connection. An empty string,
            // however, is still sent to the database.
            if (nodeId == null)
            {
                return new List<WorkUnit>();
            }

            return this.GetWorkUnitsFromDataBase(null, null, nodeId, state, true, false, false);
        }

        /// <summary>
        /// Gets all the work units running on the specified node id. 
        /// </summary>
        /// <param name="nodeId">The node identifier</param>
        /// <returns>The list of work units</returns>
        public IList<WorkUnit> GetWorkUnitsOnNode(string nodeId)
        {
            if (nodeId == null)
            {
                return new List<WorkUnit>();
            }

            // filterByState is false here, so the Unstarted argument is ignored and units in every
            // state on the node are returned. Neither files nor instances are fetched.
            return this.GetWorkUnitsFromDataBase(null, null, nodeId, WorkUnitState.Unstarted,
                false, false, false);
        }

        /// <summary>
        /// Gets the list of work units for the specified application and 
        /// decides whether or not to fetch files.
        /// </summary>
        /// <param name="applicationId">The id of the application</param>
        /// <param name="fetchFiles">true for files fetching for each work unit, false otherwise</param>
        /// <returns>The list of work units</returns>
        public IList<WorkUnit> GetWorkUnits(string applicationId, bool fetchFiles)
        {
            // Units in every state are returned, because the Unstarted argument is ignored with
            // filterByState false. The caller only chooses whether files are fetched.
            return this.GetWorkUnitsFromDataBase(applicationId, null, null,
                 WorkUnitState.Unstarted, false, fetchFiles, false);
        }

        /// <summary>
        /// Persists a work unit and remove associated cached file.
        /// This method is also notifiying storage to update work
        /// unit state.
        /// </summary>
        /// <param name="workUnit">The work unit to be persisted</param>
        /// <returns>true in case of the persist succeeded, false otherwise</returns>
        public bool PersistWorkUnit(WorkUnit workUnit)
        {
            // The unit's columns are written without re-serializing the instance, and then the
            // unit's file in WorkUnitPool is deleted. The method returns false only when the unit
            // is null or the database update fails.
            bool res = false;
            // UpdateWorkUnit takes syncLock again on the same thread, and C# locks are re-entrant,
            // so the nested call does not block. Holding the lock across both steps keeps other
            // store calls on this instance from running in between.
            lock (syncLock)
            {
                if (workUnit != null)
                {
                    // update the work unit
                    if (!this.UpdateWorkUnit(workUnit, false))
                    {
                        // If the database update fails, the file in the pool is kept. The caller
                        // can then retry with the serialized unit still on disk.
                        return false;
                    }

                    // remove juk file
                    try
                    {
                        // The file name is the unit Id inside the current WorkUnitPool, which is
                        // the same naming WriteToFile uses. File.Delete does not throw when the
                        // file is absent.
                        File.Delete(Path.Combine(WorkUnitPool,workUnit.Id));
                    }
                    catch (Exception ex)
                    {
                        logger.Warn(String.Format(
                            "AdoApplicationStore:PersistWorkUnit: Cannot clean the work " +
                                "unit [Id{2}] {{Msg:{0}, Type:{1}].",
                                    ex.Message, ex.GetType().FullName, workUnit.Id), ex);
                    }
                    // A failed delete is only logged as a warning, and the method still reports
                    // success. This is because the database update has already been committed.
                    res = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Adds the dynamic node info.
        /// </summary>
        /// <param name="dynamicNodeInfo">The dynamic node info.</param>
        public bool AddDynamicNodeInfo(DynamicNodeInfo dynamicNodeInfo)
        {
            // The node counters are inserted through AddDynamicNodeInfo. The method returns true
            // when the procedure reports any positive row count, and false for a null info, a
            // missing connection or an error.
            bool res = false;
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Update data in database

                        // The null check sits inside the try. A null info therefore reaches the
                        // finally block and returns false without touching the database.
                        if (dynamicNodeInfo != null)
                        {
                            AdoParameterCollection parameters = new AdoParameterCollection();
                            parameters.Add(new AdoParameter("NodeId", DbType.String,dynamicNodeInfo.NodeId));
                            parameters.Add(new AdoParameter("Name", DbType.String,dynamicNodeInfo.Name));
                            // The parameter named DoneWorkUnits carries FinishedWorkUnits.
                            // GetDynamicNodeInfo reads this value back from column 1.
                            parameters.Add(new AdoParameter("DoneWorkUnits", DbType.Int32,dynamicNodeInfo.FinishedWorkUnits));
                            parameters.Add(new AdoParameter("FailedWorkUnits", DbType.Int32,dynamicNodeInfo.FailedWorkUnits));
                            parameters.Add(new AdoParameter("QueuedWorkUnits", DbType.Int32,dynamicNodeInfo.QueuedWorkUnits));
                            parameters.Add(new AdoParameter("ActiveWorkUnits", DbType.Int32,dynamicNodeInfo.ActiveWorkUnits));
                            parameters.Add(new AdoParameter("Quarantine", DbType.Boolean,dynamicNodeInfo.Quarantine));
                            IDbCommand command = base.CreateStoreProcedureCommand("AddDynamicNodeInfo", parameters, conn, null);
                            Object result = command.ExecuteScalar();
                            Int64 affectedRows = Convert.ToInt64(result);
                            res = (affectedRows > 0);
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::AddDynamicNodeInfo [Id:{2}] [Msg:{0}, Type:{1}].",
                            ex.Message, ex.GetType().FullName, dynamicNodeInfo.NodeId), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Updates the dynamic node info.
        /// </summary>
        /// <param name="dynamicNodeInfo">The dynamic node info.</param>
        public bool UpdateDynamicNodeInfo(DynamicNodeInfo dynamicNodeInfo)
        {
            // The same seven node parameters are sent to UpdateDynamicNodeInfo. Unlike the add
            // method, there is no null check, so a null info throws inside the try, and the catch
            // then fails again while logging NodeId.
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    #region Update data in database 

                    try
                    {
                        AdoParameterCollection parameters = new AdoParameterCollection();
                        parameters.Add(new AdoParameter("NodeId", DbType.String, dynamicNodeInfo.NodeId));
                        parameters.Add(new AdoParameter("Name", DbType.String, dynamicNodeInfo.Name));
                        parameters.Add(new AdoParameter("DoneWorkUnits", DbType.Int32, dynamicNodeInfo.FinishedWorkUnits));
                        parameters.Add(new AdoParameter("FailedWorkUnits", DbType.Int32, dynamicNodeInfo.FailedWorkUnits));
                        parameters.Add(new AdoParameter("QueuedWorkUnits", DbType.Int32, dynamicNodeInfo.QueuedWorkUnits));
                        parameters.Add(new AdoParameter("ActiveWorkUnits", DbType.Int32, dynamicNodeInfo.ActiveWorkUnits));
                        parameters.Add(new AdoParameter("Quarantine", DbType.Boolean, dynamicNodeInfo.Quarantine));
                        IDbCommand command = base.CreateStoreProcedureCommand("UpdateDynamicNodeInfo", parameters, conn, null);
                        Object result = command.ExecuteScalar();
                        Int64 affectedRows = Convert.ToInt64(result);
                        // Only exactly one updated row counts as success. If the procedure reports
                        // 2, the method returns false, whereas AddDynamicNodeInfo accepts any
                        // positive count.
                        return affectedRows == 1;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::UpdateDynamicNodeInfo [Id:{2}] [Msg:{0}, Type:{1}].",
                            ex.Message, ex.GetType().FullName, dynamicNodeInfo.NodeId), ex);
                        return false;
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }

                    #endregion
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the dynamic node info.
        /// </summary>
        /// <param name="nodeId">The node id.</param>
        public DynamicNodeInfo GetDynamicNodeInfo(string nodeId)
        {
            // Null is returned for an empty node id, an unknown node, a missing connection or any
            // read error.
            DynamicNodeInfo dynamicNodeInfo = null;
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Retrieve data from database

                        if (!String.IsNullOrEmpty(nodeId))
                        {
                            AdoParameterCollection parameters = new AdoParameterCollection();
                            parameters.Add(new AdoParameter("NodeId", DbType.String, nodeId));
                            IDbCommand command = base.CreateStoreProcedureCommand("GetDynamicNodeInfo", parameters, conn, null);
                            IDataReader reader = command.ExecuteReader();
                            if (reader.Read())
                            {
                                string name = reader.GetString(0);
                                // The counters are stored as Int32 and widened to long before
                                // being passed to the DynamicNodeInfo constructor.
                                long finishedWorkUnits = reader.GetInt32(1);
                                long failedWorkUnits = reader.GetInt32(2);
                                long queuedWorkUnits = reader.GetInt32(3);
                                long activeWorkUnits = reader.GetInt32(4);
                                bool quarantine = reader.GetBoolean(5);
                                // The constructor takes active, queued, finished and failed in
                                // that order, which differs from the column order. For example, a
                                // row with finished 7, failed 1, queued 2 and active 3 is passed
                                // as (3, 2, 7, 1).
                                dynamicNodeInfo = new DynamicNodeInfo(nodeId, name, activeWorkUnits, queuedWorkUnits, finishedWorkUnits, failedWorkUnits);
                                dynamicNodeInfo.Quarantine = quarantine;
                            }
                            reader.Close();
                        }

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::GetDynamicNodeInfo [Id:{2}] [Msg:{0}, Type:{1}].",
                            ex.Message, ex.GetType().FullName, nodeId), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return dynamicNodeInfo;
        }

        /// <summary>
        /// A single file row is rewritten through UpdateFile, using the file's owner, path and type
        /// to pick it. The method returns true only when exactly one row is reported, and false on
        /// any error.
        /// </summary>
        public bool UpdateFileData(FileData file)
        {
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    #region Update data in database 

                    try
                    {
                        AdoParameterCollection parameters = new AdoParameterCollection();
                        parameters.Add(new AdoParameter("OwnerId", DbType.String, file.OwnerId));
                        // The file's Path is sent as FileName, and StorageServer is sent as
                        // ServerUri. AddFiles uses DefaultServerUri instead, because these two
                        // procedures name the parameter differently.
                        parameters.Add(new AdoParameter("FileName", DbType.String, file.Path));
                        parameters.Add(new AdoParameter("FileType", DbType.Int16, file.Type));
                        parameters.Add(new AdoParameter("ServerUri", DbType.String, file.StorageServer));
                        parameters.Add(new AdoParameter("Ready", DbType.Boolean, file.Ready));
                        parameters.Add(new AdoParameter("StorageBucketId", DbType.String, file.StorgeBucketId));
                        parameters.Add(new AdoParameter("VirtualPath", DbType.String, file.VirtualPath));
                        IDbCommand command = base.CreateStoreProcedureCommand("UpdateFile", parameters, conn, null);
                        Object result = command.ExecuteScalar();
                        Int64 affectedRows = Convert.ToInt64(result);
                        return affectedRows == 1;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::UpdateFileData [OwnerId:{2}, Type:{3}] [Msg:{0}, Type:{1}].",
                            ex.Message, ex.GetType().FullName, file.OwnerId, file.Type), ex);
                        return false;
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }

                    #endregion
                }
            }
            return false;
        }
        
        /// <summary>
        /// The files of one owner and type are returned, or files of any type for FileDataType.Any.
        /// The result is empty on a missing connection or a failure.
        /// </summary>
        public IList<FileData> GetFiles(string ownerId, FileDataType type)
        {
            IList<FileData> files = new List<FileData>();
            DbConnection conn = OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Retrieve data from database

                        // GetFilesFromDataBase appends to the list and has no error handling of
                        // its own, so any read failure lands in the catch below.
                        GetFilesFromDataBase(files, ownerId, type, conn, null);

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::GetFiles [Id:{2}, Type:{3}] [Msg:{0}, Type:{1}].",
                            ex.Message, ex.GetType().FullName, ownerId, type), ex);

                        // A failure part-way through the rows would leave a partial list. Clearing
                        // it means the caller gets either every file or none.
                        files.Clear();
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// Determines whether the store has a work unit associated 
        /// to the specified work unit identifier or not.
        /// </summary>
        /// <param name="ownerId">The work unit identifier</param>
        /// <param name="type">The file type spec</param>
        /// <returns><strong>true</strong> if the work at least one file of given
        /// type is stored or <strong>false</strong> otherwise</returns>
        public bool ContainsFiles(string ownerId, FileDataType type)
        {
            // A null or empty owner id returns false before any connection is opened.
            if (String.IsNullOrEmpty(ownerId))
            {
                return false;
            }
            bool succeeded = false;
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Update data in database

                        AdoParameterCollection parameters = new AdoParameterCollection();
                        parameters.Add(new AdoParameter("OwnerId", DbType.String, ownerId));
                        AdoParameter fileType = new AdoParameter("FileType", DbType.Int16);
                        parameters.Add(fileType);
                        // As in HasFiles, Any leaves FileType without a value. CountFiles then
                        // counts the owner's files of every type.
                        if (type != FileDataType.Any)
                        {
                            fileType.Value = type;
                        }

                        IDbCommand command = base.CreateStoreProcedureCommand("CountFiles", parameters, conn, null);
                        Object result = command.ExecuteScalar();
                        Int64 affectedRows = Convert.ToInt64(result);
                        succeeded = affectedRows > 0;

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::ContainsFiles [Id:{2}, Type:{3}] [Msg:{0}, Type:{1}].",
                            ex.Message, ex.GetType().FullName, ownerId, type), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return succeeded;
        }

        /// <summary>
        /// Checks whether the files related to the owner id and type 
        /// are all ready or not.
        /// </summary>
        public bool AreFilesReady(string ownerId, FileDataType type)
        {
            // An owner with no files of the type counts as ready. Otherwise the answer is true
            // only when GetFiles finds no file marked not ready.
            bool res = false;
            // Only null is rejected early. An empty owner id goes to CountFiles, and because no
            // files are found for it, it comes back as ready.
            if (ownerId == null)
            {
                return false;
            }
            DbConnection conn = OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        #region Retrieve data from database

                        AdoParameter ownerParam = new AdoParameter("OwnerId", DbType.String, ownerId);
                        AdoParameter typeParam = new AdoParameter("FileType", DbType.Int16);
                        if (type != FileDataType.Any)
                        {
                            typeParam.Value = type;
                        }
                        AdoParameterCollection parameters = new AdoParameterCollection();
                        parameters.Add(ownerParam);
                        parameters.Add(typeParam);
                        IDbCommand command = base.CreateStoreProcedureCommand("CountFiles", parameters, conn, null);
                        object o = command.ExecuteScalar();
                        long count = Convert.ToInt64(o);

                        // check if do not have files
                        if (count == 0)
                        {
                            // Returning true for zero files means "nothing to wait for". This lets
                            // callers proceed without an empty-list special case.
                            return true;
                        }

                        // otherwise lets check if there is at list one file not ready
                        parameters.Add(new AdoParameter("Ready", DbType.Boolean, false));
                        parameters.Add(new AdoParameter("Attributes", DbType.Int16));
                        command = base.CreateStoreProcedureCommand("GetFiles", parameters, conn, null);
                        IDataReader reader = command.ExecuteReader();
                        // Reading a single row is enough. One file that is not ready makes the
                        // result false, and the rest of the rows are never read.
                        bool found = reader.Read();
                        res = !found;

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::AreFilesReady [Id:{2}, Type:{3}] [Msg:{0}, Type:{1}].",
                            ex.Message, ex.GetType().FullName, ownerId, type), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Gets the user credential.
        /// </summary>
        /// <param name="applicationId">The application id.</param>
        public byte[] GetUserCredentials(string applicationId)
        {
            // The application row is loaded only to take its credential bytes. The method returns
            // null for an empty id, an unknown id, a missing connection or an error.
            byte[] credential = null;
            DbConnection conn = base.OpenConnection();
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {
                        if (!String.IsNullOrEmpty(applicationId))
                        {
                            AdoParameterCollection parameters = new AdoParameterCollection();
                            parameters.Add(new AdoParameter("ApplicationID", DbType.String, applicationId));
                            IDbCommand command = base.CreateStoreProcedureCommand("GetApplication", parameters, conn, null);
                            IDataReader reader = command.ExecuteReader();

                            if (reader.Read())
                            {
                                // retrieve the application data
                                ApplicationData application = this.GetApplicationDataWithoutDependencies(reader);
                                // The whole row is parsed, including metadata deserialization and
                                // the QoS lookup, just to read UserCredential. That property is
                                // assigned only when the stored credential length in column 7 is
                                // above zero.
                                credential = application.UserCredential;
                                reader.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(String.Format(
                            "AdoApplicationStore::GetUserCredentials [AppId:{2}] [Msg:{0}, Type:{1}].",
                                ex.Message, ex.GetType().FullName, applicationId), ex);
                    }
                    finally
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return credential;
        }

        #endregion

        #region Private methods
        
        /// <summary>
        /// One row from the GetApplication procedure is mapped by column position into an
        /// ApplicationData. Shared files are not loaded, but the cached QoS is attached.
        /// GetApplication, GetApplications and GetUserCredentials all share this mapping.
        /// </summary>
        private ApplicationData GetApplicationDataWithoutDependencies(IDataReader reader)
        {
            ApplicationData info = new ApplicationData(reader.GetString(0), reader.GetString(1), null);
            // The credential length is read before the bytes, so ReadStream knows how much of
            // column 3 to take. A length of 0 leaves UserCredential unassigned.
            long credentialLength = reader.GetInt64(7);
            if (credentialLength > 0)
            {
                info.UserCredential = base.ReadStream(reader, 3, credentialLength);
            }
            // Column 2 holds the file-transfer flag and column 4 the creation time. Both are read
            // as non-null values, so a null in either column throws.
            info.UseFileTransfer = reader.GetBoolean(2);
            info.CreatedDateTime = reader.GetDateTime(4);
            // A null finish time becomes DateTime.MaxValue, following the same "not set"
            // convention the work-unit readers use for their optional times.
            if (reader.IsDBNull(5))
            {
                info.FinishedDateTime = DateTime.MaxValue;
            }
            else
            {
                info.FinishedDateTime = reader.GetDateTime(5);
            }
            info.State = (ApplicationState)Enum.ToObject(
                                typeof(ApplicationState), reader.GetInt16(6));
            // A storage server is attached only when column 8 is not null. Otherwise
            // MainStorageServer keeps whatever the constructor gave it.
            if (!reader.IsDBNull(8))
            {
                HostData storage = new HostData();
                storage.Uri = reader.GetString(8);
                info.MainStorageServer = storage;
            }
            // Both the manager URI and the service name must be present. If only one of them is
            // stored, no ManagerInfo is set. A present but malformed URI string makes new Uri
            // throw.
            if (!reader.IsDBNull(9) && !reader.IsDBNull(10))
            {
                ManagerInfo manager = new ManagerInfo();
                manager.Uri = new Uri(reader.GetString(9));
                manager.SchedulingService = reader.GetString(10);
                info.ManagerInfo = manager;
            }
            if (!reader.IsDBNull(11))
            {
                // Column 11 is read with the ReadStream overload that takes no length, and then
                // deserialized and cast to PropertyGroup. Any other stored type throws an
                // InvalidCastException here.
                byte[] metadata = base.ReadStream(reader, 11);
                info.Metadata = (PropertyGroup)IOUtil.Deserialize(metadata);
            }
            // QoS comes from the in-memory cache, not from the row, so an application loaded by a
            // new instance has null QoS until UpdateQoS is called again.
            info.QoS = GetQoS(info.Id);
            return info;
        }

        /// <summary>
        /// Gets the files.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="ownerId">The owner id.</param>
        /// <param name="type">The type.</param>
        /// <param name="connection">The connection.</param>
        /// <param name="transaction">The transaction</param>
        private void GetFilesFromDataBase(IList<FileData> collection,
            string ownerId, FileDataType type, DbConnection connection,
                DbTransaction transaction)
        {
            // The files matching owner and type are appended to the caller's collection, which is
            // not cleared first. No exceptions are caught here, so they reach the caller, whose
            // error handling applies.
            AdoParameterCollection parameters = new AdoParameterCollection();
            parameters.Add(new AdoParameter("OwnerId", DbType.String, ownerId));
            AdoParameter fileType = new AdoParameter("FileType", DbType.Int16);
            // Any is expressed by leaving FileType without a value. This is the same convention
            // used by HasFiles, ContainsFiles and AreFilesReady.
            if (type != FileDataType.Any)
            {
                fileType.Value = type;
            }
            parameters.Add(fileType);
            parameters.Add(new AdoParameter("Ready", DbType.Boolean));
            parameters.Add(new AdoParameter("Attributes", DbType.Int16));
            // The command is built with a null transaction. The transaction is attached afterwards
            // only when one is given, so callers inside a RepeatableRead transaction run this
            // query within it.
            IDbCommand command = base.CreateStoreProcedureCommand("GetFiles",
                                            parameters, connection, null);
            if (transaction != null)
            {
                command.Transaction = transaction;
            }

            IDataReader reader = command.ExecuteReader();
            while (reader.Read())
            {
                // Columns 2, 0 and 1 are passed to the FileData constructor. The type is cast from
                // Int16 to int to the enum.
                FileData f = new FileData(reader.GetString(2), reader.GetString(0),
                                    (FileDataType) (int) reader.GetInt16(1));

                f.StorageServer = reader.IsDBNull(3) ? null : reader.GetString(3);
                f.Attributes = (FileDataAttributes)(int)reader.GetInt16(4);
                f.Ready = reader.GetBoolean(5);
                f.StorgeBucketId = reader.IsDBNull(6) ? null : reader.GetString(6);
                f.VirtualPath = reader.IsDBNull(7) ? null : reader.GetString(7);
                // Each file is appended as it is read, so the collection may already hold entries
                // when this method is called twice for the same owner.
                collection.Add(f);
            }
            reader.Close();
        }

        /// <summary>
        /// Gets the work unit from database within a repeatable read
        /// transaction.
        /// </summary>
        /// <param name="workUnitId">The work unit identifier</param>
        /// <param name="fetchFiles">
        ///      true to fetch files, false to avoid execution.
        /// </param>
        /// <param name="fetchInstance">
        ///      true to fetch instance, false to avoid execution.
        /// </param>
        /// <returns>The work unit or <strong>null</strong> if not found</returns>
        private WorkUnit GetWorkUnitFromDatabase(string workUnitId,
            bool fetchFiles, bool fetchInstance)
        {
            // At most one unit is built, from the row or rows GetWorkUnits returns for this id,
            // optionally with its files. The work runs in a RepeatableRead transaction, and the
            // method returns null on any failure.
            WorkUnit unit = null;
            DbConnection conn = base.OpenConnection();
            DbTransaction trans = null;
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {

                        #region Retrieve data from database

                        // The transaction covers both the row read and the file read below, so the
                        // unit and its files come from the same transactional view.
                        trans = conn.BeginTransaction(IsolationLevel.RepeatableRead);
                        AdoParameterCollection parameters = new AdoParameterCollection();
                        parameters.Add(new AdoParameter("ApplicationId", DbType.String));
                        parameters.Add(new AdoParameter("Id", DbType.String, workUnitId));
                        parameters.Add(new AdoParameter("WorkUnitState", DbType.Int16));
                        // NodeId is set explicitly to DBNull.Value, while ApplicationId and
                        // WorkUnitState carry no value. Only the Id parameter narrows the query.
                        parameters.Add(new AdoParameter("NodeId", DbType.String, DBNull.Value));
                        IDbCommand command = base.CreateStoreProcedureCommand(
                            "GetWorkUnits", parameters, conn, trans);
                        IDataReader reader = command.ExecuteReader();
                        // If several rows come back, each one overwrites unit, so the last row
                        // read wins.
                        while (reader.Read())
                        {
                            try
                            {
                                // With fetchInstance, the stored bytes are deserialized and then
                                // the scalar fields are overwritten from the row. Without it, an
                                // empty WorkUnit is filled from the row alone.
                                if (fetchInstance)
                                {
                                    long instanceSize = reader.GetInt64(15);
                                    byte[] instance = base.ReadStream(reader, 14, instanceSize);
                                    unit = IOUtil.Deserialize(instance) as WorkUnit;
                                }
                                else
                                {
                                    unit = new WorkUnit();
                                }
                                if (unit != null)
                                {
                                    unit.Id = reader.GetString(0);
                                    unit.ApplicationId = reader.GetString(1);
                                    unit.State = (WorkUnitState)reader.GetInt16(2);
                                    unit.ReservationId = (!reader.IsDBNull(3) ? reader.GetString(3) : null);
                                    unit.NodeId = !reader.IsDBNull(4) ? reader.GetString(4) : null;
                                    unit.ResubmitMode = (ResubmitMode)reader.GetInt16(5);
                                    unit.SubmissionTime = reader.GetDateTime(6);
                                    unit.QueuedTime = (!reader.IsDBNull(7)) ? reader.GetDateTime(7) : DateTime.MaxValue;
                                    unit.ScheduleTime = (!reader.IsDBNull(8)) ? reader.GetDateTime(8) : DateTime.MaxValue;
                                    unit.CompletionTime = (!reader.IsDBNull(9)) ? reader.GetDateTime(9) : DateTime.MaxValue;
                                    unit.Name = reader.GetString(10);
                                    unit.Preemptable = reader.GetBoolean(11);
                                    unit.MaximumExecutionTime = new TimeSpan(reader.GetInt64(12));
                                    unit.Priority = (Priority)reader.GetInt16(13);
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.Error(String.Format(
                                    "AdoApplicationStore::GetFilesFromDataBase [Id:{2}] [Msg:{0}, Type:{1}].",
                                        ex.Message, ex.GetType().FullName, workUnitId), ex);
                            }
                        }
                        // The reader is closed before the file query, because the same connection
                        // cannot run a second command while a reader is open.
                        reader.Close();

                        // retrieve associated files if required
                        if (fetchFiles && (unit != null))
                        {
                            IList<FileData> files = new List<FileData>();
                            // FileDataType.Any fetches input, output and any other files of the
                            // unit in one query, within the same transaction.
                            this.GetFilesFromDataBase(files, unit.Id, FileDataType.Any, conn, trans);
                            foreach (FileData f in files)
                            {
                                // Each file is removed and then added again. Whatever entry
                                // RemoveFile matches on the unit is therefore replaced by the
                                // database copy instead of being kept next to it.
                                unit.RemoveFile(f);
                                unit.AddFile(f);
                            }
                        }
                        // The commit ends a transaction that only read data, and so releases the
                        // RepeatableRead locks. On error the rollback below does the same.
                        trans.Commit();
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        if (trans != null)
                        {
                            trans.Rollback();
                        }
                        logger.Error(String.Format(
                            "AdoApplicationStore::GetFilesFromDataBase [Id:{2}] [Msg:{0}, Type:{1}].",
                            ex.Message, ex.GetType().FullName, workUnitId), ex);
                    }
                    finally
                    {
                        if (conn != null && conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return unit;
        }

        /// <summary>
        /// Gets the work units from database within a repeatable read
        /// transaction.
        /// </summary>
        /// <param name="applicationId">The application id</param>
        /// <param name="workUnitId">The work unit id</param>
        /// <param name="nodeId">The node id</param>
        /// <param name="state">The state</param>
        /// <param name="filterByState">if set to <c>true</c>  [filter by state].</param>
        /// <param name="fetchFiles">if set to <c>true</c> to fetch files and bind them to work units.</param>
        /// <param name="fetchInstance">
        ///      if set to <c>true</c> to fetch instance and bind them to work units.
        /// </param>
        private IList<WorkUnit> GetWorkUnitsFromDataBase(string applicationId, string workUnitId,
            string nodeId, WorkUnitState state, bool filterByState, bool fetchFiles,
                bool fetchInstance)
        {
            // This is the shared query behind every GetWorkUnits and GetWorkUnitsOnNode overload.
            // Null arguments and filterByState decide which parameters narrow the GetWorkUnits
            // procedure, and the whole read runs in one RepeatableRead transaction.
            IList<WorkUnit> units = new List<WorkUnit>();
            DbConnection conn = base.OpenConnection();
            DbTransaction trans = null;
            lock (syncLock)
            {
                if (conn != null)
                {
                    try
                    {

                        #region Retrieve data from database

                        trans = conn.BeginTransaction(IsolationLevel.RepeatableRead);
                        AdoParameterCollection parameters = new AdoParameterCollection();
                        parameters.Add(new AdoParameter("ApplicationId", DbType.String, applicationId));
                        parameters.Add(new AdoParameter("Id", DbType.String, workUnitId));
                        AdoParameter pState = new AdoParameter("WorkUnitState", DbType.Int16);
                        // The state is sent only when filterByState is true. This is why callers
                        // pass Unstarted as a placeholder when they want every state.
                        if (filterByState)
                        {
                            pState.Value = state;
                        }
                        parameters.Add(pState);
                        // nodeId and applicationId are passed as given. Callers set one or the
                        // other, and workUnitId is always null from the public methods.
                        parameters.Add(new AdoParameter("NodeId", DbType.String, nodeId));
                        IDbCommand command = base.CreateStoreProcedureCommand(
                            "GetWorkUnits", parameters, conn, trans);
                        IDataReader reader = command.ExecuteReader();
                        // count and actual work as in GetQueuedWorkUnits. For example, ten rows
                        // with one row failing to map give 10 and 9, and the resulting exception
                        // rolls back and leaves the nine mapped units in the returned list.
                        int count = 0;
                        int actual = 0;
                        // Each row fills a unit from columns 0 through 13, with null times turned
                        // into DateTime.MaxValue. A row that throws is logged and skipped.
                        while (reader.Read())
                        {
                            try
                            {
                                WorkUnit unit = null;
                                if (fetchInstance)
                                {
                                    long instanceSize = reader.GetInt64(15);
                                    byte[] instance = base.ReadStream(reader, 14, instanceSize);
                                    unit = IOUtil.Deserialize(instance) as WorkUnit;
                                }
                                else
                                {
                                    unit = new WorkUnit();
                                }
                                if (unit != null)
                                {
                                    unit = new WorkUnit();
                                    unit.Id = reader.GetString(0);
                                    unit.ApplicationId = reader.GetString(1);
                                    unit.State = (WorkUnitState)reader.GetInt16(2);
                                    unit.ReservationId = (!reader.IsDBNull(3) ? reader.GetString(3) : null);
                                    unit.NodeId = !reader.IsDBNull(4) ? reader.GetString(4) : null;
                                    unit.ResubmitMode = (ResubmitMode)reader.GetInt16(5);
                                    unit.SubmissionTime = reader.GetDateTime(6);
                                    unit.QueuedTime = (!reader.IsDBNull(7)) ? reader.GetDateTime(7) : DateTime.MaxValue;
                                    unit.ScheduleTime = (!reader.IsDBNull(8)) ? reader.GetDateTime(8) : DateTime.MaxValue;
                                    unit.CompletionTime = (!reader.IsDBNull(9)) ? reader.GetDateTime(9) : DateTime.MaxValue;
                                    unit.Name = reader.GetString(10);
                                    unit.Preemptable = reader.GetBoolean(11);
                                    unit.MaximumExecutionTime = new TimeSpan(reader.GetInt64(12));
                                    unit.Priority = (Priority)reader.GetInt16(13);
                                }
                                units.Add(unit);
                                actual ++;
                            }
                            catch (Exception ex)
                            {
                                logger.Error(String.Format(
                                    "AdoApplicationStore::GetFilesFromDataBase [Id:{2}] [Msg:{0}, Type:{1}].",
                                        ex.Message, ex.GetType().FullName, workUnitId), ex);
                            }
                            count ++;
                        }
                        reader.Close();
                        // The exception is raised after the reader is closed. The catch below then
                        // rolls back and logs, and the files step is skipped for every unit.
                        if (count != actual)
                        {
                            throw new Exception("GetWorkUnits: Some workunits cannot " +
                                "be deserialized, beacuse of the missing instance data!");
                        }
                        // perform files optimization here since having a multithread safe
                        // connection not to the database does not allow to execute a 
                        // second query while the query on reader is reading out results.
                        if (fetchFiles)
                        {
                            // Files are fetched per unit, with one GetFiles call each, inside the
                            // same transaction. With n units and fetchFiles true, this issues n
                            // extra queries.
                            foreach (WorkUnit unit in units)
                            {
                                IList<FileData> files = new List<FileData>();
                                this.GetFilesFromDataBase(files, unit.Id, FileDataType.Any, conn, trans);
                                foreach (FileData f in files)
                                {
                                    unit.RemoveFile(f);
                                    unit.AddFile(f);
                                }
                            }
                        }
                        // The commit ends a read-only transaction and releases the RepeatableRead
                        // locks that were held on the rows read.
                        trans.Commit();

                        #endregion
                    }
                    catch (Exception ex)
                    {
                        if (trans != null)
                        {
                            trans.Rollback();
                        }
                        logger.Error(String.Format(
                            "AdoApplicationStore::GetFilesFromDataBase [Id:{2}] [Msg:{0}, Type:{1}].",
                            ex.Message, ex.GetType().FullName, workUnitId), ex);
                    }
                    finally
                    {
                        if (conn != null && conn.State == ConnectionState.Open)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            return units;
        }

        /// <summary>
        /// Add the file list into the database
        /// </summary>
        private long AddFiles(IList<FileData> files, 
            AdoParameterCollection parameters, DbConnection connection, 
            IDbTransaction transaction)
        {
            // Each file is written with its own AddFile command, and the scalar results are
            // summed. With files reporting 1, 1 and 0, the sum is 2. CreateApplication compares
            // this sum with the list size, while AddWorkUnit ignores it.
            long inFiles = 0;
            foreach (FileData f in files)
            {
                // The caller's collection must already hold all eight named parameters. The
                // indexer only assigns values, so a missing name would fail on the first file.
                parameters["FileName"].Value = f.Path;
                parameters["FileType"].Value = f.Type;
                parameters["OwnerId"].Value = f.OwnerId;
                parameters["Attributes"].Value = f.Attributes;
                parameters["Ready"].Value = f.Ready;
                parameters["DefaultServerUri"].Value = f.StorageServer;
                parameters["StorageBucketId"].Value = f.StorgeBucketId;
                parameters["VirtualPath"].Value = f.VirtualPath;
                
                // A new command is built each time from the same mutated collection. Each command
                // therefore carries the values of the current file.
                IDbCommand command = base.CreateStoreProcedureCommand("AddFile", parameters, connection, transaction);
                Object result = command.ExecuteScalar();
                Int64 affectedRows = Convert.ToInt64(result);
                // A null scalar converts to 0, so a file the procedure does not acknowledge simply
                // does not add to the total.
                inFiles += affectedRows;
            }
            return inFiles;
        }

        /// <summary>
        /// Takes an application info and creates a good collection
        /// of parameters to store the info to the database. The input files
        /// list is not added by this method.
        /// </summary>
        private AdoParameterCollection CreateApplicationParameters(ApplicationData application)
        {
            // The collection is built from the application's own columns only. Shared files and
            // QoS are left to CreateApplication.
            AdoParameterCollection parameters = new AdoParameterCollection();
            parameters.Add(new AdoParameter("ApplicationId", DbType.String, application.Id));
            parameters.Add(new AdoParameter("DisplayName", DbType.String, application.DisplayName));
            parameters.Add(new AdoParameter("UseFileTransfer", DbType.Boolean, application.UseFileTransfer));
            parameters.Add(new AdoParameter("CreatedDateTime", DbType.DateTime,
                                            base.FormatDate(application.CreatedDateTime)));
            parameters.Add(new AdoParameter("FinishedDateTime", DbType.DateTime,
                                            base.FormatDate(application.FinishedDateTime, true, true)));
            parameters.Add(new AdoParameter("State", DbType.Int16, application.State));

            // The credential bytes are sent without a value when UserCredential is null. In that
            // case the length parameter keeps its initial value of 0.
            AdoParameter pCredentialBuffer = new AdoParameter("UserCredential", DbType.Binary);
            AdoParameter pCredentialLength = new AdoParameter("UserCredentialLength", DbType.Int64, 0);
            if (application.UserCredential != null)
            {
                byte[] buffer = application.UserCredential;
                pCredentialBuffer.Value = buffer;
                // GetLongLength(0) gives the array length as a long. For example, a 256-byte
                // credential stores 256, which GetApplicationDataWithoutDependencies later reads
                // from column 7 to size ReadStream.
                pCredentialLength.Value = buffer.GetLongLength(0);
            }
            parameters.Add(pCredentialBuffer);
            parameters.Add(pCredentialLength);
            // The pCredentialBuffer variable is reused for StorageServerUri, and later for
            // ManagerUri and Metadata. Each reuse first creates a new AdoParameter, so the
            // parameters already added are not changed.
            pCredentialBuffer = new AdoParameter("StorageServerUri", DbType.String);
            if (application.MainStorageServer != null)
            {
                pCredentialBuffer.Value = application.MainStorageServer.Uri;
            }
            parameters.Add(pCredentialBuffer);
            // The manager URI and service name are both set only when ManagerInfo exists. This
            // matches the reader, which rebuilds ManagerInfo only when both columns are non-null.
            pCredentialBuffer = new AdoParameter("ManagerUri", DbType.String);
            pCredentialLength = new AdoParameter("ManagerServiceName", DbType.String);
            if (application.ManagerInfo != null)
            {
                pCredentialBuffer.Value = application.ManagerInfo.Uri.ToString();
                pCredentialLength.Value = application.ManagerInfo.SchedulingService;
            }
            parameters.Add(pCredentialBuffer);
            parameters.Add(pCredentialLength);
            // Metadata is serialized whole into a binary column and deserialized as PropertyGroup
            // on read. A null Metadata sends the parameter without a value.
            pCredentialBuffer = new AdoParameter("Metadata", DbType.Binary);
            if (application.Metadata != null)
            {
                byte[] buffer = IOUtil.Serialize(application.Metadata);
                pCredentialBuffer.Value = buffer;
            }
            parameters.Add(pCredentialBuffer);
            return parameters;
        }

        #endregion

        /// <summary>
        /// The QoS cached for the application is returned, or null when none is cached. A null
        /// applicationId makes Dictionary.ContainsKey throw an ArgumentNullException.
        /// </summary>
        public QoS GetQoS(string applicationId)
        {
            lock (syncLock)
            {
                // The check and the read happen under the same lock, so a concurrent UpdateQoS
                // cannot remove the entry between them.
                if (cacheQoS.ContainsKey(applicationId))
                {
                    return cacheQoS[applicationId];
                }
            }
            return null;
        }

        /// <summary>
        /// A non-null QoS adds or replaces the cached entry, and a null QoS removes it. A single
        /// call therefore handles set, overwrite and delete.
        /// </summary>
        public void UpdateQoS(string applicationId, QoS qos)
        {
            lock (syncLock)
            {
                // Adding a key that already exists would throw, so the code branches: an existing
                // key is overwritten and a new key is added.
                if (qos != null)
                {
                    if (cacheQoS.ContainsKey(applicationId))
                    {
                        cacheQoS[applicationId] = qos;
                    }
                    else
                    {
                        cacheQoS.Add(applicationId, qos);
                    }
                }
                else
                {
                    // Dictionary.Remove returns false and does nothing for an id that is not
                    // cached. RemoveApplication can therefore call this for applications that
                    // never had QoS.
                    cacheQoS.Remove(applicationId);
                }
            }
        }
    }
}
