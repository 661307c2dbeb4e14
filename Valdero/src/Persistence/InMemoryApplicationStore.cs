/*
 * Keeps applications, work units and dynamic node records as serialized files, one per id, under
 * three relative directories, and answers queries by reading those files back. Two static indexes
 * decide what exists: workUnitMapping maps each application id to the ids of its work units, and
 * dynamicNodeInfoList holds the node ids that were added. A lookup whose id is missing from its
 * index is treated as not found, even if a file with that name exists. Every read deserializes a
 * fresh copy, so a change to a returned object counts only after a Store helper writes it back.
 * All access goes through one static lock, which nested calls take again safely because Monitor
 * locks are re-entrant.
 */
using System.Collections.Generic;

using Valdero.Entity;
using Valdero.Data.Entity;

namespace Valdero.Persistence
{
	/**
	 * Implement a non-persistent application store. Valdero container instance can use
	 * this component for testing purpose. It keeps all application data in local store
	 * directories that are recreated when the store is created, therefore it gives the
	 * impression of actually persisting data but in the end, it always lost the content
	 * with the application run and it should not be used for production environment.
	 */

	public sealed class InMemoryApplicationStore : IApplicationStore
	{
		#region Private members

		/// <summary>
		/// Static, so one lock covers every instance along with the static indexes; helpers such as
		/// StoreWorkUnit lock again inside callers that already hold it, which re-entrancy allows.
		/// </summary>
		private static object syncLock = new object();
		/// <summary>
		/// Directory for work-unit files. It starts as "WorkUnitStore" because static fields are
		/// set before instance initializers run, and the WorkUnitPool setter can replace it.
		/// </summary>
		private string pool = WorkUnitStore;

		#endregion

		#region Private support members

		protected static Logger logger = new Logger();

		/// <summary>
		/// Key is an application id and value is the ids of its work units. A key's presence is the
		/// only test of whether an application exists, and StoreWorkUnit keeps each list free of
		/// duplicates.
		/// </summary>
		private static Dictionary<string, List<string>> workUnitMapping = new Dictionary<string, List<string>>();
		/// <summary>
		/// Node ids passed to AddDynamicNodeInfo. Updates and loads are refused for ids not in this
		/// list.
		/// </summary>
		private static List<string> dynamicNodeInfoList = new List<string>();

		/// <summary>
		/// These names are relative, so the directories resolve against the process's current
		/// working directory.
		/// </summary>
		private static string ApplicationStore = "ApplicationStore";
		private static string DynamicNodeInfoStore = "DynamicNodeInfoStore";
		private static string WorkUnitStore = "WorkUnitStore";

		#endregion

		public InMemoryApplicationStore()
		{
			// Each directory is set up in its own try, so a failure on one is logged and the other
			// two are still attempted, and the constructor does not throw from these calls.
			try 
			{ IOUtil.CreateDirectory(WorkUnitPool, true); }
			catch (System.Exception ex) 
			{ logger.Warn("InMemoryApplicationStore::.ctor : Cannot delete work unit store directory [path: " + WorkUnitPool + "]", ex); }

			try
			{ IOUtil.CreateDirectory(ApplicationStore, true); }
			catch (System.Exception ex)
			{ logger.Warn("InMemoryApplicationStore::.ctor : Cannot delete application store directory [path: " + ApplicationStore + "]", ex); }

			try
			{ IOUtil.CreateDirectory(DynamicNodeInfoStore, true); }
			catch (System.Exception ex)
			{ logger.Warn("InMemoryApplicationStore::.ctor : Cannot delete node store directory [path: "+ DynamicNodeInfoStore + "]", ex); }

		}
		
		/// <summary>
		/// Clears both indexes first, then removes the three directories and everything in them. If
		/// one Delete throws, the Deletes after it are skipped and the error is only logged. The
		/// method returns true whether or not the deletions succeeded.
		/// </summary>
		public bool Clean()
		{
			lock (syncLock)
			{
				try
				{
					workUnitMapping.Clear();
					dynamicNodeInfoList.Clear();

					System.IO.Directory.Delete(WorkUnitPool, true);
					System.IO.Directory.Delete(ApplicationStore, true);
					System.IO.Directory.Delete(DynamicNodeInfoStore, true);
				}
				catch (System.Exception ex)
				{
					logger.Error("InMemoryApplicationStore::Clean : Failed to clean the store", ex);
				}
			}

			return true;
			
		}

		#region Application related operations
			
		/// <summary>
		/// Returns false for null, an empty id, or an id that is already registered. It clears
		/// WorkUnits and stamps CreatedDateTime on the caller's own object before writing it.
		/// </summary>
		public bool CreateApplication(ApplicationData application)
		{
			if (application == null)
			{
				return false;
			}

			bool bReturn = false;
			lock (syncLock)
			{
				if (!string.IsNullOrEmpty(application.Id) && !workUnitMapping.ContainsKey(application.Id))
				{
					try
					{
						application.WorkUnits.Clear();
						application.CreatedDateTime = System.DateTime.Now;

						// The index entry is added before the file is written. If the write then
						// throws, the id stays registered with no file, and a later create with
						// the same id returns false.
						workUnitMapping[application.Id] = new List<string>();
						StoreApplicationData(application);

						bReturn = true;

					}
					catch (System.Exception ex)
					{
						logger.Error("InMemoryApplicationStoe::CreateApplication : Failed to create application [Id: " + application.Id + "]", ex);
					}
				}
			}

			return bReturn;
		}

		/// <summary>
		/// Returns true once the id is known, even if some file deletions fail. Each deletion has
		/// its own try, so one failure does not stop the rest, and File.Delete does not throw for a
		/// file that is already gone.
		/// </summary>
		public bool RemoveApplication(string applicationId)
		{
			if (string.IsNullOrEmpty(applicationId))
			{
				return false;
			}

			lock (syncLock)
			{
				if (workUnitMapping.ContainsKey(applicationId))
				{
					foreach (string workUnitId in workUnitMapping[applicationId])
					{
						try
						{
							string path = System.IO.Path.Combine(WorkUnitPool, workUnitId);
							System.IO.File.Delete(path);
						}
						catch (System.Exception ex)
						{
							logger.Error(string.Format("InMemoryApplicationStoe::RemoveApplication : Cannot remove workunit data [Id: {0}, AppId: {1}]", workUnitId, applicationId), ex);
						}
					}

					// The index entry goes before the application file is deleted. The application
					// is treated as gone from here on, whatever happens to the file.
					workUnitMapping.Remove(applicationId);

					try
					{
						string path = System.IO.Path.Combine(ApplicationStore, applicationId);
						System.IO.File.Delete(path);
					}
					catch (System.Exception ex)
					{
						logger.Error("InMemoryApplicationStoe::RemoveApplication : Cannot remove application data [Id: " + applicationId + "]", ex);					
					}

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Loads a fresh copy, changes it and writes it back. FinishedDateTime is set only for
		/// Finished or Error. The load sits outside the try, so read or deserialize errors reach
		/// the caller instead of returning false.
		/// </summary>
		public bool UpdateApplicationState(string applicationId, ApplicationState state)
		{
            bool bReturn = false;

			lock (syncLock)
			{
				if (!string.IsNullOrEmpty(applicationId) && workUnitMapping.ContainsKey(applicationId))
				{
					ApplicationData app = this.LoadApplicationData(applicationId);
					if (app != null)
					{
						try
						{
							app.State = state;
							if (state == ApplicationState.Finished || state == ApplicationState.Error)
							{
								app.FinishedDateTime = System.DateTime.Now;
							}

							this.StoreApplicationData(app);

							bReturn = true;
						}
						catch (System.Exception ex)
						{
							logger.Error("InMemoryApplicationStore::UpdateApplicationState : Failed to update application state [Id: " + applicationId + "]", ex);
						}
					}
				}
			}

			return bReturn;
		}


		public IList<ApplicationData> GetApplications()
		{
			IList<ApplicationData> result = new List<ApplicationData>();

			// Like the other readers, this loop runs under syncLock, so a concurrent create or
			// remove cannot change the dictionary while it is being enumerated.
			lock (syncLock)
			{
				foreach (string key in workUnitMapping.Keys)
				{
					try
					{
						ApplicationData app = LoadApplicationData(key);
						if (app != null)
						{
							result.Add(app);
						}
					}
					catch (System.Exception ex)
					{
						logger.Error("InMemoryApplicationStore::GetApplications : cannot read metadata of application [Id: " + key + "]", ex);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns a newly deserialized copy, or null for an empty or unregistered id, or when
		/// loading fails (the failure is logged).
		/// </summary>
		public ApplicationData GetApplication(string applicationId)
		{
			ApplicationData app = null;

			lock (syncLock)
			{
				if (!string.IsNullOrEmpty(applicationId) && workUnitMapping.ContainsKey(applicationId))
				{
					try
					{
						app = LoadApplicationData(applicationId);
					}
					catch (System.Exception ex)
					{
						logger.Error("InMemoryApplicationStore::GetApplication : Failed to load application data [Id: " + applicationId + "]" + applicationId, ex);
					}
				}
			}

			return app;
		}

		/// <summary>
		/// Returns Unknown when the application cannot be found or loaded, so callers cannot tell a
		/// missing application from one whose state is Unknown.
		/// </summary>
		public ApplicationState GetApplicationState(string applicationId)
		{
			ApplicationState result = ApplicationState.Unknown;
			
			lock (syncLock)
			{
				ApplicationData app = GetApplication(applicationId);
				if (app != null)
				{
					result = app.State;
				}
			}

			return result;
		}

		/// <summary>
		/// Checks only the index, without the lock and without looking for the application file.
		/// </summary>
		public bool ContainsApplication(string applicationId)
		{
			if (string.IsNullOrEmpty(applicationId))
			{
				return false;
			}
			else
				return workUnitMapping.ContainsKey(applicationId);				
		}

		/// <summary>
		/// Collects the distinct non-empty NodeIds of the application's units in the order they are
		/// first seen. For example, units on nodes A, B, A and "" give [A, B]. Files are not
		/// fetched because only NodeId is read, and a null id goes through GetWorkUnits to cover
		/// every application.
		/// </summary>
		public IList<string> GetApplicationNodes(string applicationId)
		{
			IList<string> result = new List<string>();

			IList<WorkUnit> units = GetWorkUnits(applicationId, false);
			foreach (WorkUnit unit in units)
			{
				if (!string.IsNullOrEmpty(unit.NodeId))
				{
					if (!(ContainsValue(result, unit.NodeId)))
					{
						result.Add(unit.NodeId);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// A linear scan using string ==, which compares by ordinal value and is case-sensitive.
		/// </summary>
		private bool ContainsValue(IList<string> list, string value)
		{
			foreach (string elemnet in list)
			{
				if (elemnet == value)
				{
					return true;
				}
			}

			return false;
		}

		#endregion

		#region Work unit related operations

		/// <summary>
		/// Needs Id, Name and ApplicationId. StoreWorkUnit throws ArgumentException when the
		/// application is not registered, which ends up here as false. Adding an id that already
		/// exists overwrites its file without listing it twice.
		/// </summary>
		public bool AddWorkUnit(WorkUnit unit)	
		{
			if (unit == null || string.IsNullOrEmpty(unit.Id) || string.IsNullOrEmpty(unit.Name) || string.IsNullOrEmpty(unit.ApplicationId))
			{
				return false;
			}

            bool bReturn = false;

			lock (syncLock)
			{
				try
				{
					StoreWorkUnit(unit);
				    bReturn = true;
				}
				catch (System.Exception ex)
				{
					logger.Error("InMemoryApplicationStore::AddWorkUnit : Failed to add the workunit into the store [Id: " + unit.Id + "]", ex);
				}
			}

			return bReturn;
		}

		/// <summary>
		/// Skips Add's field checks. StoreWorkUnit lists the id if it is not yet known, so an
		/// update of an unseen unit whose application exists behaves like an add.
		/// </summary>
		public bool UpdateWorkUnit(WorkUnit unit)
		{
		    bool bReturn = false;
			if (unit != null)
			{
				lock (syncLock)
				{
					try
					{
						StoreWorkUnit(unit);
						bReturn = true;
					}
					catch (System.Exception ex)
					{
						logger.Error("InMemoryApplicationStore::UpdateWorkUnit : Failed to update work unit [Id: " + unit.Id + "]" + ex.Message, ex);
					}
				}
			}

			return bReturn;
		}

        /// <summary>
        /// updateInstance is not read; this overload only forwards to the single-argument version.
        /// </summary>
        public bool UpdateWorkUnit(WorkUnit unit, bool updateInstance)
        {
            return this.UpdateWorkUnit(unit);
        }

		/// <summary>
		/// Changes only State and leaves every timestamp alone, unlike the overload that takes a
		/// recordTime.
		/// </summary>
		public bool UpdateWorkUnitState(string workUnitId, WorkUnitState newState)
		{
			if (!string.IsNullOrEmpty(workUnitId))
			{
				lock (syncLock)
				{
					WorkUnit unit = FindWorkUnit(workUnitId);
					if (unit != null)
					{
						unit.State = newState;
					
						try
						{
							StoreWorkUnit(unit);
							return true;
						}
						catch (System.Exception ex)
						{
							logger.Error("InMemoryApplicationStore::UpdateWorkUnitState : Failed to update work unit state [Id: " + workUnitId + "]" + ex.Message, ex);
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// recordTime goes to a field chosen by state: Stopped or Completed sets CompletionTime,
		/// Running sets ScheduleTime, and Queued sets QueuedTime. For example, Running at 10:05
		/// sets ScheduleTime to 10:05 and leaves the other times as they were. Any other state
		/// changes State only.
		/// </summary>
		public bool UpdateWorkUnit(string workUnitId, WorkUnitState state, System.DateTime recordTime)
		{
			lock (syncLock)
			{
				if (!string.IsNullOrEmpty(workUnitId))
				{
					WorkUnit unit = FindWorkUnit(workUnitId);
					if (unit != null)
					{
						unit.State = state;
						if (state == WorkUnitState.Stopped || state == WorkUnitState.Completed)
						{
							unit.CompletionTime = recordTime;
						}
						else if (state == WorkUnitState.Running)
						{
							unit.ScheduleTime = recordTime;
						}
                        else if (state == WorkUnitState.Queued)
                        {
                            unit.QueuedTime = recordTime;
                        }

						try
						{
							StoreWorkUnit(unit);
							return true;
						}
						catch (System.Exception ex)
						{
							logger.Error("Failed to update work unit " + ex.Message, ex);
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Scans every application's list for the id. FileDataType.WorkUnit counts input and output
		/// files together, and a type outside the three handled ones gives false.
		/// </summary>
		public bool HasFiles(string workUnitId, FileDataType type)
		{
			lock (syncLock)
			{
				foreach (string appId in workUnitMapping.Keys)
				{
					foreach (string unitId in workUnitMapping[appId])
					{
						if (unitId == workUnitId)
						{
							WorkUnit unit = LoadWorkUnit(unitId);
							if (type == FileDataType.WorkUnit)
							{
								return unit.InputFiles.Count + unit.OutputFiles.Count > 0;
							}
							else if (type == FileDataType.Input)
							{
								return unit.InputFiles.Count > 0;
							}
							else if (type == FileDataType.Output)
							{
								return unit.OutputFiles.Count > 0;
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Shorthand that fetches files. The three-argument overload then returns a new object
		/// built from the loaded copy's fields.
		/// </summary>
		public WorkUnit GetWorkUnit(string workUnitId)
		{
			return GetWorkUnit(workUnitId, true);
		}
		
		public WorkUnit GetWorkUnit(string id, bool bFetchFiles)
		{
			return GetWorkUnit(id, bFetchFiles, false);
		}

		/// <summary>
		/// The Unstarted argument in these forwarding overloads is a placeholder. The state filter
		/// applies only when the third argument is true, which is only in the overloads that take a
		/// state.
		/// </summary>
		public IList<WorkUnit> GetWorkUnits(string applicationId)
		{
			return GetWorkUnits(applicationId, WorkUnitState.Unstarted, false, true);
		}

		public IList<WorkUnit> GetWorkUnits(string applicationId, bool bFetchFiles)
		{
			return GetWorkUnits(applicationId, WorkUnitState.Unstarted, false, bFetchFiles);
		}

		public IList<WorkUnit> GetWorkUnits(string applicationId, WorkUnitState state)
		{
			return GetWorkUnits(applicationId, state, true, true);
		}

		public IList<WorkUnit> GetWorkUnits(string applicationId, WorkUnitState state, bool fetchFiles)
		{
			return GetWorkUnits(applicationId, state, true, fetchFiles);
		}

		/// <summary>
		/// Without a state, every unit on the node is returned. With one, only units in that exact
		/// state are returned.
		/// </summary>
		public IList<WorkUnit> GetWorkUnitsOnNode(string nodeId)
		{
			return GetWorkUnitOnNode(nodeId, WorkUnitState.Unstarted, false);
		}

		public IList<WorkUnit> GetWorkUnitsOnNode(string nodeId, WorkUnitState state)
		{
			return GetWorkUnitOnNode(nodeId, state, true);
		}

		/// <summary>
		/// Loads every work unit of every application, so the cost grows with the total number of
		/// stored units. A null nodeId gives an empty list, and file lists are left as stored.
		/// </summary>
		private IList<WorkUnit> GetWorkUnitOnNode(string nodeId, WorkUnitState state, bool bFilterState)
		{
			IList<WorkUnit> result = new List<WorkUnit>();

			if (nodeId == null)
			{
				return result;
			}

			lock (syncLock)
			{
				foreach (string appId in workUnitMapping.Keys)
				{
					foreach (string unitId in workUnitMapping[appId])
					{
						WorkUnit unit = LoadWorkUnit(unitId);
						if (unit.NodeId == nodeId)
						{
							if (!(bFilterState) || (bFilterState && unit.State == state))
							{
								result.Add(unit);
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Falls back to Unstarted when the unit cannot be loaded, so a missing unit looks like an
		/// unstarted one.
		/// </summary>
		public WorkUnitState GetWorkUnitState(string workUnitId)
		{
			WorkUnitState result = WorkUnitState.Unstarted;

			lock (syncLock)
			{
				WorkUnit unit = FindWorkUnit(workUnitId);
				if (unit != null)
				{
					result = unit.State;
				}
			}

			return result;

		}

		/// <summary>
		/// Dictionary.Add would throw on a repeated key, but StoreWorkUnit never lists an id twice
		/// for one application, so each id appears once.
		/// </summary>
		public IDictionary<string, WorkUnitState> GetWorkUnitStates(string applicationId)
		{
			IDictionary<string, WorkUnitState> result = new Dictionary<string, WorkUnitState>();

			if (!string.IsNullOrEmpty(applicationId))
			{
				lock (syncLock)
				{
					if (workUnitMapping.ContainsKey(applicationId))
					{
						foreach (string unitId in workUnitMapping[applicationId])
						{
							WorkUnit unit = LoadWorkUnit(unitId);
							result.Add(unit.Id, unit.State);
						}
					}
				}
			}

			return result;
		}

		#endregion

		#region DynamicNodeInfo related operations

		/// <summary>
		/// A duplicate node id returns false. The id is listed before the write, so if the write
		/// fails it is only logged, the method still returns true, and later loads of that id fail.
		/// </summary>
		public bool AddDynamicNodeInfo(DynamicNodeInfo dynamicNodeInfo)
		{
			if (dynamicNodeInfo == null || string.IsNullOrEmpty(dynamicNodeInfo.NodeId))
			{
				return false;
			}

            lock (syncLock)
            {
                if (!dynamicNodeInfoList.Contains(dynamicNodeInfo.NodeId))
                {
                    dynamicNodeInfoList.Add(dynamicNodeInfo.NodeId);

                    try
                    {
                        StoreDynamicNodeInfo(dynamicNodeInfo);
                    }
                    catch (System.Exception ex)
                    {
                        logger.Error("InMemoryApplicationStore::AddDynamicNodeInfo : Failed to add dynamic node info [Id: " + dynamicNodeInfo.NodeId + "]", ex);
                    }

                    return true;
                }
            }

		    return false;
		}

		/// <summary>
		/// Works only for ids added before. It returns true even when the write fails, because that
		/// failure is only logged.
		/// </summary>
		public bool UpdateDynamicNodeInfo(DynamicNodeInfo dynamicNodeInfo)
		{
			if (dynamicNodeInfo == null || string.IsNullOrEmpty(dynamicNodeInfo.NodeId))
			{
				return false;
			}

			lock (syncLock)
			{
				if (dynamicNodeInfoList.Contains(dynamicNodeInfo.NodeId))
				{
					try
					{
						StoreDynamicNodeInfo(dynamicNodeInfo);
					}
					catch (System.Exception ex)
					{
						logger.Error("InMemoryApplicationStore::UpdateDynamicNodeInfo : Failed to update dynamic node info [Id: " + dynamicNodeInfo.NodeId + "]", ex);
					}

					return true;
				}
				return false;
			}

		}

		/// <summary>
		/// Returns a fresh copy, or null for an empty or unlisted id or when loading fails.
		/// </summary>
		public DynamicNodeInfo GetDynamicNodeInfo(string nodeId)
		{
			if (string.IsNullOrEmpty(nodeId))
			{
				return null;
			}

			DynamicNodeInfo result = null;
			
			lock (syncLock)
			{
				if (dynamicNodeInfoList.Contains(nodeId))
				{
					try
					{
						result = LoadDynamicNodeInfo(nodeId);
					}
					catch (System.Exception ex)
					{
						logger.Error("InMemoryApplicationStore::GetDynamicNodeInfo : Failed to load dynamic node info [Id:" + nodeId + "]", ex);
					}
				}
			}

			return result;
		}

		#endregion

		#region FileData real

		/// <summary>
		/// Replaces the first stored entry that Equals the given one, then writes the owning object
		/// back. SharedData looks up an application by OwnerId, while Input and Output look up a
		/// work unit. Any other type, including WorkUnit, finds no list and returns false.
		/// </summary>
		public bool UpdateFileData(FileData fileData)
		{
			if ((fileData == null) || (string.IsNullOrEmpty(fileData.OwnerId)) || string.IsNullOrEmpty(fileData.FileName))
			{
				return false;
			}

			lock (syncLock)
			{
				WorkUnit unit = null;
				IList<FileData> files = null;
				string ownerId = fileData.OwnerId;
				FileDataType type = fileData.Type;
				ApplicationData app = null;

				if (type == FileDataType.SharedData)
				{
					if (workUnitMapping.ContainsKey(ownerId))
					{
						try 
						{
							app = LoadApplicationData(ownerId);
							if (app != null)
							{
								files = app.SharedFiles;
							}
							else
							{
								logger.Info("InMemoryApplicationStore::UpdateFileData : ApplicationData [NOT FOUND]");
							}
						}
						catch (System.Exception ex)
						{
							logger.Error("InMemoryApplicationStore::UpdateFileData : Failed to update the file data [OwnerId: " + fileData.OwnerId + "]", ex);
						}
					}
				}
				else
				{
					// Only one of unit and app can be set, because each is assigned in a different
					// branch. That single value later decides which object gets written back.
					unit = FindWorkUnit(ownerId);
					if (unit != null)
					{
						if (type == FileDataType.Input)
						{
							files = unit.InputFiles;
						}
						if (type == FileDataType.Output)
						{
							files = unit.OutputFiles;
						}
					}
				}

				if (files != null)
				{
					for (int i = 0; i < files.Count; i++)
					{
						FileData oldFileData = files[i];
						// Equality is whatever FileData.Equals defines. If the write throws, the
						// loop carries on and may replace a later matching entry.
						if (oldFileData.Equals(fileData))
						{
							files[i] = fileData;

							try
							{
								if (unit != null)
								{
									this.StoreWorkUnit(unit);
								}
								else if (app != null)
								{
									this.StoreApplicationData(app);
								}

								return true;
							}
							catch (System.Exception ex)
							{
								logger.Error("InMemoryApplicationStore::UpdateFileData : Failed to update the file data [OwnerId: " + fileData.OwnerId + "]", ex);
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// With an ownerId, SharedData and WorkUnit first treat it as an application id. If an
		/// application matches, only its shared files come back. Otherwise a work unit is looked
		/// up, with WorkUnit giving output then input files, Input giving inputs and Output giving
		/// outputs. SharedData for an id that is not an application gives an empty list.
		/// </summary>
		public IList<FileData> GetFiles(string ownerId, FileDataType fileDataType)
		{
			IList<FileData> result = new List<FileData>();

			lock (syncLock)
			{
				if (ownerId != null)
				{
					if ((fileDataType == FileDataType.SharedData) || (fileDataType == FileDataType.WorkUnit))
					{
						if (workUnitMapping.ContainsKey(ownerId))
						{
							try
							{
								ApplicationData data = LoadApplicationData(ownerId);
								if (data != null)
								{
									AddFileDatas(data.SharedFiles, result);
								}
							}
							catch (System.Exception ex)
							{
								logger.Error("InMemoryApplicationStore::GetFiles : cannot load application data for Id " + ownerId, ex);
							}

							return result;
						}
					}

					if (fileDataType != FileDataType.SharedData)
					{
						WorkUnit unit = FindWorkUnit(ownerId);
						if (unit != null)
						{
							if (fileDataType != FileDataType.Input)
							{
								AddFileDatas(unit.OutputFiles, result);
							}
							if (fileDataType != FileDataType.Output)
							{
								AddFileDatas(unit.InputFiles, result);
							}
						}

						return result;
					}
				}
				else
				{
					// from each container 
					foreach (string applicationId in workUnitMapping.Keys)
					{
						if ((fileDataType == FileDataType.SharedData) || (fileDataType == FileDataType.WorkUnit))
						{
							try
							{
								ApplicationData data = LoadApplicationData(applicationId);
								if (data != null)
								{
									AddFileDatas(data.SharedFiles, result);
								}
							}
							catch (System.Exception ex)
							{
								logger.Error("InMemoryApplicationStore::GetFiles : cannot load application data for Id " + applicationId, ex);
							}
						}

						if (fileDataType != FileDataType.SharedData)
						{
							foreach (string workUnitIndex in workUnitMapping[applicationId])
							{
								WorkUnit unit = LoadWorkUnit(workUnitIndex);
								if (fileDataType != FileDataType.Input)
								{
									AddFileDatas(unit.OutputFiles, result);
								}
								if (fileDataType != FileDataType.Output)
								{
									AddFileDatas(unit.InputFiles, result);
								}
							}
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// For WorkUnit, an application with no shared files does not end the search. The same id
		/// is then tried as a work unit, so one id can match on both sides.
		/// </summary>
		public bool ContainsFiles(string ownerId, FileDataType fileDataType)
		{
			if (ownerId == null)
			{
				return false;
			}
			
			lock (syncLock)
			{
				// check on application

				if ((fileDataType == FileDataType.SharedData) || (fileDataType == FileDataType.WorkUnit))
				{
					if (workUnitMapping.ContainsKey(ownerId))
					{
						try
						{
							ApplicationData data = LoadApplicationData(ownerId);
							if (data.SharedFiles.Count  > 0)
							{
								return true;
							}
						}
						catch (System.Exception ex)
						{
							logger.Error("InMemoryApplicationStore::ContainsFiles : cannot load application data for Id " + ownerId, ex);
						}
					}
				}

				// check on work unit

				if (fileDataType != FileDataType.SharedData)
				{
					// work unit
					WorkUnit unit = FindWorkUnit(ownerId);
					if (unit != null)
					{
						if (fileDataType != FileDataType.Input)
						{
							if (unit.OutputFiles.Count > 0)
								return true;
						}
						if (fileDataType != FileDataType.Output)
						{
							if (unit.InputFiles.Count > 0)
								return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns true when no file is asked for and the type is SharedData, Input or Output on a
		/// found owner. Otherwise it needs at least one file, with every file Ready. For example, a
		/// unit with two input files, one not ready, gives false for Input. The same unit with no
		/// files gives true for Input but false for WorkUnit, because the final count is zero.
		/// </summary>
		public bool AreFilesReady(string ownerId, FileDataType fileDataType)
		{
			List<FileData> allFiles = new List<FileData>();

			lock (syncLock)
			{
				// check for the container first
				if ((fileDataType == FileDataType.SharedData) || (fileDataType == FileDataType.WorkUnit))
				{
					// container
					if (workUnitMapping.ContainsKey(ownerId))
					{
						try
						{
							ApplicationData data = LoadApplicationData(ownerId);
							if (data != null)
							{
								// An explicitly requested empty list counts as ready: there is
								// nothing to wait for.
								if (fileDataType == FileDataType.SharedData && data.SharedFiles.Count == 0)
								{
									return true;
								}

								allFiles.AddRange(data.SharedFiles);
							}
						}
						catch (System.Exception ex)
						{
						    string ms = "InMemoryApplicationStore::AreFilesReady : error occurred " +
						                "while checking for application " + ownerId;
						    logger.Error(ms , ex);
						}
					}
				}

				// check for the workunit
				if (fileDataType != FileDataType.SharedData)
				{
					// work unit
					WorkUnit unit = FindWorkUnit(ownerId);
					if (unit != null)
					{
						if (fileDataType != FileDataType.Input)
						{
							if (fileDataType == FileDataType.Output && unit.OutputFiles.Count == 0)
							{
								return true;
							}
							allFiles.AddRange(unit.OutputFiles);
						}
						if (fileDataType != FileDataType.Output)
						{
							if (fileDataType == FileDataType.Input && unit.InputFiles.Count == 0)
							{
								return true;
							}
							allFiles.AddRange(unit.InputFiles);
						}
					}
				}

				for (int i = 0; i < allFiles.Count; i++)
				{
					FileData element = allFiles[i];
					if (!element.Ready)
					{
						return false;
					}
				}
			}

			// Reached only when no file was unready. An unknown owner, or WorkUnit with no files
			// at all, ends here with zero files and so gives false.
			return allFiles.Count > 0 ;   
			
		}

		#endregion
		
		#region Work Unit related operations

		/// <summary>
		/// The unit comes from a fresh load, so clearing its file lists when fetchFiles is false
		/// only strips the copy handed back, not the stored data. When fetchInstance is false, a
		/// new WorkUnit is returned with a subset of fields copied across, and the file lists are
		/// shared with the loaded copy rather than duplicated.
		/// </summary>
		public WorkUnit GetWorkUnit(string id, bool fetchFiles, bool fetchInstance)
		{
			WorkUnit result = null;

			try
			{
				WorkUnit unit = FindWorkUnit(id);
				if (unit != null)
				{
					if (!fetchFiles)
					{
						unit.InputFiles.Clear();
						unit.OutputFiles.Clear();
					}

					if (fetchInstance)
					{
						result = unit;
					}
					else
					{
						result = new WorkUnit();
						result.Id = unit.Id;
						result.Exception = unit.Exception;
						result.InputFiles = unit.InputFiles;
						result.OutputFiles = unit.OutputFiles;
						result.NodeId = unit.NodeId;
						result.Name = unit.Name;
						result.ReservationId = unit.ReservationId;
						result.QueuedTime = unit.QueuedTime;
						result.ScheduleTime = unit.ScheduleTime;
						result.State = unit.State;
						result.SubmissionTime = unit.SubmissionTime;
						result.ResubmitMode = unit.ResubmitMode;
						result.CompletionTime = unit.CompletionTime;
						result.ApplicationId = unit.ApplicationId;
					}
				}
			}
			catch (System.Exception ex)
			{
				logger.Error("InMemoryApplicationStore::GetWorkUnit : Failed to get work unit " + ex.Message, ex);
			}

			return result;
		}

		/// <summary>
		/// The unit is stored, then reloaded whole with its files and all its fields, and that
		/// copy is stored over it. The persisted unit therefore keeps its input and output file
		/// lists.
		/// </summary>
		public bool PersistWorkUnit(WorkUnit workUnit)
		{
			bool bReturn = false;

			lock (syncLock)
			{
				try
				{
					UpdateWorkUnit(workUnit, false);
					// Runs only after the update above succeeded. If the reload fails, savedUnit
					// is null and StoreWorkUnit ignores it, so the method still returns true. A
					// null workUnit throws at workUnit.Id and returns false.
					WorkUnit savedUnit = GetWorkUnit(workUnit.Id, true, true);
					StoreWorkUnit(savedUnit);

					bReturn = true;
				}
				catch (System.Exception ex)
				{
					logger.Error("InMemoryApplicationStore::PersistWorkUnit : Failed to persist work unit " + ex.Message, ex);
				}
			}

			return bReturn;
		}

		#endregion

		#region Credential related operations

		/// <summary>
		/// Returns the credential bytes from a freshly loaded copy, or null when the application is
		/// unknown.
		/// </summary>
		public byte[] GetUserCredentials(string applicationId)
		{
			byte[] result = null;
			
			lock (syncLock)
			{
				ApplicationData application = GetApplication(applicationId);
				if (application != null)
				{
					result = application.UserCredential;
				}
			}

			return result;
		}

		#endregion

		#region Private operations

		/// <summary>
		/// The setter ignores empty values. It removes the old directory and all its files, then
		/// creates the new one. Ids still listed in workUnitMapping then point to files that are no
		/// longer there, so LoadWorkUnit returns null for them. If the old directory does not
		/// exist, Directory.Delete throws and pool stays unchanged.
		/// </summary>
		public string WorkUnitPool
		{
			get { return pool; }
			internal set
			{
				if (!string.IsNullOrEmpty(value))
				{
					if (!string.IsNullOrEmpty(pool))
					{
						System.IO.Directory.Delete(pool, true);
					}

					pool = value;

					if (!string.IsNullOrEmpty(pool))
					{
						if (!System.IO.Directory.Exists(pool))
						{
							System.IO.Directory.CreateDirectory(pool);
						}
					}

				}
			}
		}

		/// <summary>
		/// Clears WorkUnits on the given object before serializing, so stored applications never
		/// carry work units; those are kept in their own files and tracked through workUnitMapping.
		/// The file name is the application id.
		/// </summary>
		private void StoreApplicationData(ApplicationData data)
		{
			lock (syncLock)
			{
				if (data != null)
				{
					data.WorkUnits.Clear();
					string path = System.IO.Path.Combine(InMemoryApplicationStore.ApplicationStore, data.Id);
					byte[] bytes = IOUtil.Serialize(data);
					IOUtil.WriteByteArrayToFile(path, bytes);
				}
			}
		}

		/// <summary>
		/// Returns null for an empty or unregistered id. Read and deserialize errors are not caught
		/// here, which is why callers wrap this call in try.
		/// </summary>
		private ApplicationData LoadApplicationData(string appId)
		{
			ApplicationData data = null;

			lock (syncLock)
			{
				if (!string.IsNullOrEmpty(appId) && workUnitMapping.ContainsKey(appId))
				{
					string path = System.IO.Path.Combine(InMemoryApplicationStore.ApplicationStore, appId);
					byte[] bytes = IOUtil.ReadByteArrayFromFile(path);
					data = (ApplicationData) IOUtil.Deserialize(bytes);
				}
			}

			return data;
		}

		/// <summary>
		/// One file per node id. The list check happens in the callers, not here.
		/// </summary>
		private void StoreDynamicNodeInfo(DynamicNodeInfo nodeInfo)
		{
			lock (syncLock)
			{
				if (nodeInfo != null)
				{
					string path = System.IO.Path.Combine(InMemoryApplicationStore.DynamicNodeInfoStore, nodeInfo.NodeId);
					byte[] contents = IOUtil.Serialize(nodeInfo);
					IOUtil.WriteByteArrayToFile(path, contents);
				}
			}
		}

		/// <summary>
		/// Like LoadApplicationData, it needs the id to be listed, and it lets read errors reach
		/// the caller.
		/// </summary>
		private DynamicNodeInfo LoadDynamicNodeInfo(string nodeId)
		{
			DynamicNodeInfo nodeInfo = null;

			lock (syncLock)
			{
				if (!string.IsNullOrEmpty(nodeId) && dynamicNodeInfoList.Contains(nodeId))
				{
					string path = System.IO.Path.Combine(InMemoryApplicationStore.DynamicNodeInfoStore, nodeId);
					byte[] bytes = IOUtil.ReadByteArrayFromFile(path);
					nodeInfo = (DynamicNodeInfo) IOUtil.Deserialize(bytes);
				}
			}

			return nodeInfo;
		}

		/// <summary>
		/// Catches every error and returns null. It reads by file name alone, without checking
		/// workUnitMapping.
		/// </summary>
		private WorkUnit LoadWorkUnit(string workUnitId)
		{
			lock (syncLock)
			{
				WorkUnit workUnit = null;

				try
				{
					string path = System.IO.Path.Combine(WorkUnitPool, workUnitId);
					byte[] bytes = IOUtil.ReadByteArrayFromFile(path);
					workUnit = (WorkUnit)IOUtil.Deserialize(bytes);
				}
				catch (System.Exception ex)
				{
					logger.Error("InMemoryApplicationStore::LoadWorkUnit : Failed to read [WU: {0}] " + workUnitId, ex);
				}

				return workUnit;
			}
		}

		/// <summary>
		/// With a null applicationId, every application's units are returned and the state filter
		/// is not applied in that branch. An unknown application id gives an empty list. Clearing
		/// files affects only the freshly loaded copies.
		/// </summary>
		private IList<WorkUnit> GetWorkUnits(string applicationId, WorkUnitState state, bool bCheckState, bool bFetchFiles)
		{
			IList<WorkUnit> result = new List<WorkUnit>();

			lock (syncLock)
			{
				if (applicationId == null)
				{
					foreach (string appId in workUnitMapping.Keys)
					{
						foreach (string workUnitKey in workUnitMapping[appId])
						{
							WorkUnit unit = LoadWorkUnit(workUnitKey);
							if (!bFetchFiles)
							{
								unit.InputFiles.Clear();
								unit.OutputFiles.Clear();
							}

							result.Add(unit);
						}
					}
				}
				else
				{
					if (workUnitMapping.ContainsKey(applicationId))
					{
						foreach (string workUnitKey in workUnitMapping[applicationId])
						{
							WorkUnit unit = LoadWorkUnit(workUnitKey);
							if ((!bCheckState) || (bCheckState && unit.State == state))
							{
								if (!bFetchFiles)
								{
									unit.InputFiles.Clear();
									unit.OutputFiles.Clear();
								}
								
								result.Add(unit);
							}
						}
					}
				}
			}

			return result;
		}

	    public IList<WorkUnit> GetQueuedWorkUnits()
	    {
	        return null;
	    }

		/// <summary>
		/// Returns null when the unit cannot be read. Because LoadWorkUnit already catches
		/// everything, the try here only guards against exceptions thrown outside it.
		/// </summary>
		private WorkUnit FindWorkUnit(string workUnitId)
		{
			WorkUnit found = null;

			try
			{
				found = LoadWorkUnit(workUnitId);
			}
			catch (System.Exception)
			{
			}

			return found;
		}

		/// <summary>
		/// A unit can be stored only under a registered application; otherwise ArgumentException is
		/// thrown and nothing is written. The file is written before the id is listed, and the id
		/// is added only once. A null ApplicationId makes ContainsKey throw ArgumentNullException.
		/// </summary>
		private void StoreWorkUnit(WorkUnit unit)
		{
			lock (syncLock)
			{
				if (unit != null)
				{
					string path = System.IO.Path.Combine(WorkUnitPool, unit.Id);

					if (workUnitMapping.ContainsKey(unit.ApplicationId))
					{
						IOUtil.WriteByteArrayToFile(path, IOUtil.Serialize(unit));

						List<string> unitList = workUnitMapping[unit.ApplicationId];
						if (!unitList.Contains(unit.Id))
						{
							workUnitMapping[unit.ApplicationId].Add(unit.Id);
						}
					}
					else
					{
						throw new System.ArgumentException("Work unit has an invalid application id " + unit.ApplicationId);
					}
				}
			}
		}

		/// <summary>
		/// Appends the source elements to target in their original order.
		/// </summary>
		private void AddFileDatas(IList<FileData> source, IList<FileData> target)
		{
			for (int i = 0; i < source.Count; i++)
			{
				target.Add(source[i]);
			}
		}

        /// <summary>
        /// Returns null when the application is unknown. Load errors are not caught here and reach
        /// the caller.
        /// </summary>
        public QoS GetQoS(string applicationId)
        {
            QoS result = null;

            ApplicationData data = this.LoadApplicationData(applicationId);
            if (data != null)
            {
                result = data.QoS;
            }

            return result;
        }

        /// <summary>
        /// A null qos or an unknown application makes this do nothing, without any signal to the
        /// caller. Load and store errors propagate because there is no try here.
        /// </summary>
        public void UpdateQoS(string applicationId, QoS qos)
        {
            if (qos != null)
            {
                ApplicationData data = this.LoadApplicationData(applicationId);
                if (data != null)
                {
                    data.QoS = qos;
                    this.StoreApplicationData(data);
                }
            }
        }

        #endregion
	}
}
