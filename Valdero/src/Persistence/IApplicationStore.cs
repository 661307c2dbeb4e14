using System;
using System.Collections.Generic;
using System.IO;

using Valdero.Entity;
using Valdero.Data.Entity;

namespace Valdero.Persistence
{
    /// <summary>
    /// An interface that exposes methods for persisting WorkUnit related info.
    /// </summary>
    public interface IApplicationStore
    {
        /// <summary>
        /// cleans the back end data store.
        /// </summary>
        bool Clean();

        /// <summary>
        /// Create an Application.
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        bool CreateApplication(ApplicationData application);

        /// <summary>
        /// Remove a specific application..
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        bool RemoveApplication(string applicationId);

        /// <summary>
        /// Updates the application state.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        bool UpdateApplicationState(string applicationId, ApplicationState state);

        /// <summary>
        /// Get an application list.
        /// </summary>
        /// <returns></returns>
        IList<ApplicationData> GetApplications();

        /// <summary>
        /// Get an Application based on application id.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        ApplicationData GetApplication(string applicationId);

        /// <summary>
        /// Get Application state
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        ApplicationState GetApplicationState(string applicationId);

        /// <summary>
        /// Does the store contains an application instance with a specific application id.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        bool ContainsApplication(string applicationId);

        /// <summary>
        /// Returns all distinct nodes that processed a particular application.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        IList<string> GetApplicationNodes(string applicationId);

        /// <summary>
        /// Adding workunit.
        /// </summary>
        /// <returns></returns>
        bool AddWorkUnit(WorkUnit unit);

        /// <summary>
        /// Update WorkUnit.
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        bool UpdateWorkUnit(WorkUnit unit);

        /// <summary>
        /// Update WorkUnit.
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="updateInstance"></param>
        /// <returns></returns>
        bool UpdateWorkUnit(WorkUnit unit, bool updateInstance);

        /// <summary>
        /// Updates the state of a specific work unit.
        /// </summary>
        /// <param name="workUnitId"></param>
        /// <param name="newState"></param>
        /// <returns></returns>
        bool UpdateWorkUnitState(string workUnitId, WorkUnitState newState);

        /// <summary>
        /// Updates the state of a specific work unit.
        /// </summary>
        /// <param name="workUnitId"></param>
        /// <param name="state"></param>
        /// <param name="recordTime"></param>
        /// <returns></returns>
        bool UpdateWorkUnit(string workUnitId, WorkUnitState state, DateTime recordTime);

        /// <summary>
        /// Gets a workunit without its file data.
        /// </summary>
        /// <param name="workUnitId"></param>
        /// <returns></returns>
        WorkUnit GetWorkUnit(string workUnitId);

        /// <summary>
        /// Persist a vanilla work unit into back-end store. A vanilla work unit is a protocol 
        /// that specifically carries service status and message information but does not 
        /// log its life-cycle via sub-sequenct updates within a particuar application.
        /// </summary>
        /// <param name="workUnit"></param>
        /// <returns></returns>
        bool PersistWorkUnit(WorkUnit workUnit);

        /// <summary>
        /// Gets a workunit with option to specify whether to fetch its files.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fetchFiles"></param>
        /// <returns></returns>
        WorkUnit GetWorkUnit(string id, bool fetchFiles);

        /// <summary>
        /// Gets a workunit with option to fetch files and with option to fetch workUnit instance as well..
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fetchFiles"></param>
        /// <param name="fetchInstance"></param>
        /// <returns></returns>
        WorkUnit GetWorkUnit(string id, bool fetchFiles, bool fetchInstance);

        /// <summary>
        /// Gets a list of workunits.
        /// </summary>
        /// <returns></returns>
        IList<WorkUnit> GetWorkUnits(string applicationId);

        /// <summary>
        /// Gets a workunit list.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        IList<WorkUnit> GetWorkUnits(string applicationId, WorkUnitState state);

        /// <summary>
        /// Gets a workunit list.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="fetchFiles"></param>
        /// <returns></returns>
        IList<WorkUnit> GetWorkUnits(string applicationId, bool fetchFiles);

        /// <summary>
        /// Gets a workunit list.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="state"></param>
        /// <param name="fetchFiles"></param>
        /// <returns></returns>
        IList<WorkUnit> GetWorkUnits(string applicationId, WorkUnitState state, bool fetchFiles);

        /// <summary>
        /// Gets a list of work units that are queued and awaiting at a specific node for execution.
        /// </summary>
        /// <returns></returns>
        IList<WorkUnit> GetQueuedWorkUnits();

        /// <summary>
        /// Gets list of workunits executing/executed on a particular node.
        /// </summary>
        /// <returns></returns>
        IList<WorkUnit> GetWorkUnitsOnNode(string nodeId);

        /// <summary>
        /// Gets list of workunits based on its state
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        IList<WorkUnit> GetWorkUnitsOnNode(string nodeId, WorkUnitState state);

        /// <summary>
        /// Gets the state of a workunit
        /// </summary>
        /// <param name="workUnitId"></param>
        /// <returns></returns>
        WorkUnitState GetWorkUnitState(string workUnitId);

        /// <summary>
        /// Queries whether files are present.
        /// </summary>
        /// <param name="workUnitId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        bool HasFiles(string workUnitId, FileDataType type);

        /// <summary>
        /// Maps each work-unit id of the application to its current state in a single call, rather
        /// than one GetWorkUnitState call per unit.
        /// </summary>
        IDictionary<string, WorkUnitState> GetWorkUnitStates(string applicationId);

        /// <summary>
        /// Adds dynamic node info.
        /// </summary>
        /// <param name="dynamicNodeInfo"></param>
        /// <returns></returns>
        bool AddDynamicNodeInfo(DynamicNodeInfo dynamicNodeInfo);

        /// <summary>
        /// Updates dynamic node info.
        /// </summary>
        /// <param name="dynamicNodeInfo"></param>
        /// <returns></returns>
        bool UpdateDynamicNodeInfo(DynamicNodeInfo dynamicNodeInfo);

        /// <summary>
        /// Gets a dynamic node info.
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        DynamicNodeInfo GetDynamicNodeInfo(string nodeId);

        /// <summary>
        /// Update File Data.
        /// </summary>
        /// <param name="fileData"></param>
        /// <returns></returns>
        bool UpdateFileData(FileData fileData);

        /// <summary>
        /// Gets files of a specific work unit.
        /// </summary>
        /// <param name="ownerId"></param>
        /// <param name="fileDataType"></param>
        /// <returns></returns>
        IList<FileData> GetFiles(string ownerId, FileDataType fileDataType);
        
        /// <summary>
        /// Tells whether any files of the given type are recorded for the owner.
        /// </summary>
        bool ContainsFiles(string ownerId, FileDataType fileDataType);

        /// <summary>
        /// Tells whether the owner's files of the given type are ready for use, which is separate
        /// from whether they exist.
        /// </summary>
        bool AreFilesReady(string ownerId, FileDataType fileDataType);
        
        /// <summary>
        /// gets the list of user crendetials associated with an application
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        byte[] GetUserCredentials(string applicationId);

        /// <summary>
        /// Gets the name of the default work unit pool.
        /// </summary>
        string WorkUnitPool { get; }

        /// <summary>
        /// Gets the QoS object for a specific application.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        QoS GetQoS(string applicationId);

        /// <summary>
        /// Updates the QoS object for an application.
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="qos"></param>
        void UpdateQoS(string applicationId, QoS qos);
    }
}
