/*
 * Implements the shared message handling and lifecycle of a scheduler service. It manages
 * applications from submission through file staging and queueing to completion or abort.
 * HandleMessage is the entry point: it checks permission on external messages, then dispatches by
 * message type to private handlers. Those handlers read and write the IApplicationStore, send
 * messages to storage, executor and accounting nodes found in the membership catalogue, and call
 * abstract hooks such as QueueWorkUnit, AbortWorkUnit and HandleMessageForScheduler that
 * subclasses supply. Pending provision requests are shared under synchLock, and per-application
 * state is cached under a lock on appStateCache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using Valdero.Security;
using Valdero.Entity;
using Valdero.Runtime;
using Valdero.Data;
using Valdero.Data.Entity;
using Valdero.Accounting;
using Valdero.Runtime.Membership;
using Valdero.Persistence;
using Valdero.Provisioning;
using Valdero.Scheduling.Runtime;

namespace Valdero.Scheduling.Service
{
	/// <summary>
	/// SchedulerService defines the basic tasks common to all schedulers in Valdero.
	/// </summary>
	public abstract class SchedulerService : SchedulerContextBase, IService,
		IMembershipEventSink
	{
		/// <summary>
		/// Shared by every scheduler instance because it is static; status messages are formatted
		/// with the runtime type name.
		/// </summary>
		protected static Logger logger = new Logger();

		/// <summary>
		/// Maps an application id to its legacy requirement string. Filled on successful submission
		/// and emptied on abort; no lock guards it.
		/// </summary>
		private Dictionary<string, string> applicationRequirementCache = new Dictionary<string, string>();

		/// <summary>
		/// Provision requests that have been sent and are awaiting a response, keyed by request id.
		/// Every access goes through synchLock because responses can arrive on another thread.
		/// </summary>
		protected Dictionary<string, ProvisionRequest> requests = new Dictionary<string, ProvisionRequest>();

		/// <summary>
		/// Guards the requests dictionary and serialises file-transfer completion handling.
		/// </summary>
		protected object synchLock = new object();

		/// <summary>
		/// Last known state per application id. The helper methods lock on this dictionary itself,
		/// not on synchLock.
		/// </summary>
		private Dictionary<string, ApplicationState> appStateCache = new Dictionary<string, ApplicationState>();

		#region constructors
		/// <summary>
		/// Defaults the service name to the concrete subclass's type name, so two subclasses get
		/// different names unless Name is set.
		/// </summary>
		public SchedulerService()
		{
			this.name = this.GetType().Name;
			this.metadata = new PropertyGroup("Metadata");			
		}
		#endregion

		#region IServiceContext implementation
		// Some internal Cache
		public void AddRequirement(string appId, string requirement)
		{
			// A null or empty requirement is ignored, so any requirement already cached for that
			// id stays in place.
			if (!string.IsNullOrEmpty(requirement))
			{
				this.applicationRequirementCache[appId] = requirement;
			}
		}

		/// <summary>
		/// Removing an id that is not cached does nothing.
		/// </summary>
		public void RemoveRequirement(string appId)
		{
			this.applicationRequirementCache.Remove(appId);
		}

		/// <summary>
		/// Returns null when the application has no cached requirement.
		/// </summary>
		public String GetRequirement(string appId)
		{
			string requirement = null;
			if ( this.applicationRequirementCache.ContainsKey(appId) ) 
			{
				requirement = this.applicationRequirementCache[appId]; 
			}
			return requirement;
		}

		public override ISchedulingHandler SchedulingHandler
		{
			get
			{
				return this.schedulingHandler;
			}
			set
			{
				this.schedulingHandler = value;
			}
		}

		/// <summary>
		/// Resolved lazily from the container the first time it is read, so a caller may leave it
		/// unset.
		/// </summary>
		public IMembershipCatalogue NodeStore
		{
			get
			{
				if(this.nodeStore == null)
				{
					this.nodeStore = (IMembershipCatalogue) Container.GetService("MembershipCatalogue");
				}

				return this.nodeStore;
			}
			set
			{
				// Assigning null does not clear the store; it re-resolves the catalogue from the
				// container instead.
				if (value == null)
				{
					this.nodeStore = (IMembershipCatalogue) Container.GetService("MembershipCatalogue");
				}
				else
				{
					this.nodeStore = value;
				}
			}
		}

		public IApplicationStore ApplicationStore
		{
			get
			{
				return this.applicationStore;
			}
			set
			{
				this.applicationStore = value;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public ServiceStatus Status
		{
			get
			{
				return this.status;
			}
		}
		#endregion
	
		#region virtual methods to handle messages
		/// <summary>
		/// Only a service in Unknown or the state tested here may start. From any other state the
		/// call returns silently and the status stays unchanged.
		/// </summary>
		public virtual void Start()
		{
			if (this.status == ServiceStatus.Unknown || this.status == ServiceStatus.Stoped)
			{
				Wrap( ServiceStatus.Starting, ServiceStatus.Running,
					"{0} Service has been started.",
					"{0} Could not start the service.",
					new ServiceOperationCallback(this.DoStart));
			}
		}

		/// <summary>
		/// Ignored unless the service is Running, so stopping twice is harmless.
		/// </summary>
		public virtual void Stop()
		{
			if (this.status == ServiceStatus.Running)
			{
				Wrap( ServiceStatus.Stopping, ServiceStatus.Stopped,
					"{0} Service has been stopped.",
					"{0} Could not stop the service.",
					new ServiceOperationCallback(this.DoStop));
			}
		}

		/// <summary>
		/// Only a Running service can be paused; Continue is the only path back to Running.
		/// </summary>
		public virtual void Pause()
		{
			if (this.status == ServiceStatus.Running)
			{
				Wrap( ServiceStatus.Pausing, ServiceStatus.Paused,
					"{0} Service has been paused.",
					"{0} Could not pause the service.",
					new ServiceOperationCallback(this.DoPause));
			}
		}

		public virtual void Continue()
		{
			if (this.status == ServiceStatus.Paused)
			{
				Wrap( ServiceStatus.Resuming, ServiceStatus.Running,
					"{0} Service has been resumed.",
					"{0} Could not resume the service.",
					new ServiceOperationCallback(this.DoContinue));
			}
		}

		/// <summary>
		/// Returns null when input is null. External messages need execution permission for the
		/// credential behind their security token; otherwise an error is returned and no handler
		/// runs. Internal messages skip the permission check. Any type not matched explicitly goes
		/// to the subclass through HandleMessageForScheduler.
		/// </summary>
		public Message HandleMessage(Message input)
		{
			Message ack = null;
			IAuthorisationProvider authProvider = Container.AuthorisationProvider;

			if(input != null)
			{
				// external message are handled here
				if(input.InternalMessage == false)
				{
					// Check the user, if it is not granted to submit application, an error is returned
					ICredential userCred = Container.AuthenticationProvider.GetCredential(input.SecurityToken);
					// The credential is looked up from the message's token on every call; nothing
					// is cached between messages.
					if (authProvider.IsExecutionGranted(userCred))
					{
						if(input is ApplicationSubmissionMessage)
						{
							ack = this.HandleSubmitApplication(input as ApplicationSubmissionMessage);
						}
						else if(input is ApplicationAbortMessage)
						{
							ack = this.HandleAbortApplication(input as ApplicationAbortMessage);
						}
						else if(input is ApplicationStateUpdateMessage)
						{
							ack = this.HandleUpdateApplication(input as ApplicationStateUpdateMessage);
						}
						else if(input is ApplicationStateQueryMessage)
						{
							ack = this.HandleQueryApplication(input as ApplicationStateQueryMessage);
						}
						else if (input is ApplicationBindMessage)
						{
							ack = this.HandleBindApplication(input as ApplicationBindMessage);
						}
						else if(input is Valdero.Provisioning.ProvisionResponseMessage)
						{
							ack = this.HandleProvisionResponse(input as Valdero.Provisioning.ProvisionResponseMessage);
						}
						else if (input is QoSQueryMessage)
						{
							ack = HandleQoSQuery(input as QoSQueryMessage);
						} 
						else if (input is QoSUpdateMessage)
						{
							ack = HandleQoSUpdate(input as QoSUpdateMessage);
						}
						else
						{
							ack = this.HandleMessageForScheduler(input);
						}
					}
					else
					{
						ack = Valdero.Entity.ErrorMessage.CreateErrorMessage(new Exception("User does not have enough persmission to access Scheduler service!"));
					}
				}
				else
				{
					// internal messages handled here
					if(input is FileTransferMessage)
					{
						ack = this.HandleFileTransferCompleted(input as FileTransferMessage);
					}
					else
					{
						ack = this.HandleMessageForScheduler(input);
					}
				}
			
			}
			return ack;
		}
		#endregion

		#region protected methods
		/// <summary>
		/// Sets the transitional status, runs the callback, then sets the final status on success
		/// or restores the earlier one on failure. For example, Start from Unknown moves to
		/// Starting, then to Running if DoStart returns true, or back to Unknown if it returns
		/// false. The callback runs on the caller's thread, and an exception from it leaves the
		/// transitional status in place.
		/// </summary>
		protected void Wrap(
			ServiceStatus before, ServiceStatus after,
			string okMessage, string failedMessage,
			ServiceOperationCallback callback)
		{
			ServiceStatus save = this.status;
			this.status = before;
			bool ok = callback();
			if (ok)
			{
				this.status = after;

				logger.Info(okMessage, this.GetType().Name);
			}
			else
			{
				this.status = save;

				logger.Info(failedMessage, this.GetType().Name);
			}
		}

		/// <summary>
		/// Each Do* hook returns true here, so a subclass that overrides none of them still moves
		/// between states.
		/// </summary>
		protected virtual bool DoStart()
		{
			// Template method
			return true;
		}

		protected virtual bool DoStop()
		{
			return true;
		}

		protected virtual bool DoPause()
		{
			return true;
		}

		protected virtual bool DoContinue()
		{
			return true;
		}
		#endregion

		#region protected handlers
		/// <summary>
		/// Always answers with an EmptyMessage. The store is written only when the application has
		/// a QoS and the message carries at least one property.
		/// </summary>
		private Message HandleQoSUpdate(QoSUpdateMessage qosUpdateMessage)
		{
			Message ack = new EmptyMessage();

			QoS qos = this.ApplicationStore.GetQoS(qosUpdateMessage.Application);
			if (qos != null) 
			{
				Dictionary<string, string> properties = qosUpdateMessage.QoSProperties;
				if (properties != null && properties.Count > 0)
				{
					qos.SetProperties(properties);

					this.ApplicationStore.UpdateQoS(qosUpdateMessage.Application, qos);
				}
			}

			return ack;
		}

		/// <summary>
		/// Replies with a QoSUpdateMessage holding the requested properties. If the application has
		/// no QoS, it replies with an EmptyMessage instead.
		/// </summary>
		private Message HandleQoSQuery(QoSQueryMessage qosQueryMessage)
		{
			Message ack = new EmptyMessage();

			QoS qos = this.ApplicationStore.GetQoS(qosQueryMessage.Application);
			if (qos != null)
			{
				List<string> properties = qosQueryMessage.Properties;
				Dictionary<string, string> qosProperties = qos.GetProperties(properties);

				ack = new QoSUpdateMessage(qosProperties, string.Empty);
			}

			return ack;
		}

		/// <summary>
		/// Takes the matching request out of the pending table under the lock, then raises the
		/// processed event outside the lock so listeners do not hold synchLock. The response must
		/// carry a request id that SendProvisionRequest registered.
		/// </summary>
		protected virtual Message HandleProvisionResponse(Valdero.Provisioning.ProvisionResponseMessage provisionResponseMessage)
		{
			ProvisionRequest request = null;
			lock (this.synchLock)
			{
				request = this.requests[provisionResponseMessage.ProvisionResponse.RequestId];
				this.requests.Remove(request.RequestId);
			}
			this.FireResourceProvisionProcessed(new ProvisionEventArgs(request, provisionResponseMessage.ProvisionResponse));

			return new EmptyMessage();
		}

		/// <summary>
		/// Rebuilds the application from the store with its persisted work units and returns it to
		/// the application manager. An empty id or an unknown application yields an EmptyMessage.
		/// </summary>
		private Message HandleBindApplication(ApplicationBindMessage message)
		{
			Message ack = new EmptyMessage();
			
			if (!String.IsNullOrEmpty(message.ApplicationId))
			{
				ApplicationData appData = ApplicationStore.GetApplication(message.ApplicationId);
				if (appData != null)
				{
					// get task list from the Persistence Layer WorkUnit DB
					IList<WorkUnit> workUnits = ApplicationStore.GetWorkUnits(appData.Id, true);
					foreach (WorkUnit workUnit in workUnits)
					{
						appData.AddWorkUnit(workUnit);
					}

					// send back to the application manager
					ack = new ApplicationRestoreMessage(SchedulingHandler.SchedulerServiceName, "ApplicationManager", appData);
				}
			}

			return ack;
		}

		/// <summary>
		/// Reports Unknown when the query has no application id; otherwise it reports whatever
		/// state the store holds.
		/// </summary>
		private Message HandleQueryApplication(ApplicationStateQueryMessage message)
		{
			ApplicationState state;

			// try to retrieve the application state from the persisting layer
			state = ApplicationState.Unknown;
			string appId = message.ApplicationId;
			if (!String.IsNullOrEmpty(appId))
			{
				state = ApplicationStore.GetApplicationState(appId);
			}

			Message ack = new ApplicationStateUpdateMessage(SchedulingHandler.SchedulerServiceName, 
				string.Empty, message.ApplicationId, state);

			return ack;
		}

		/// <summary>
		/// Persists the new state first; a failed update returns an error and skips the follow-up
		/// actions. Completed triggers cleanup of executors before accounting, and the accounting
		/// record is sent on a new thread so that contacting accounting nodes does not hold up the
		/// reply. Paused aborts the application's work units without recording them.
		/// </summary>
		private Message HandleUpdateApplication(ApplicationStateUpdateMessage updateMessage)
		{
			Message response = new EmptyMessage();

			// update the application in the Persistent Layer
			bool ret = this.ApplicationStore.UpdateApplicationState(updateMessage.ApplicationId, updateMessage.State);
			if (!ret)
			{
				response = ErrorMessage.CreateErrorMessage("Can't update the application {0} to {1}", 
					updateMessage.ApplicationId, updateMessage.State);
			} 
			else
			{
				if (updateMessage.State == ApplicationState.Completed)
				{
					// if completed: cleanup the application
					this.CleanUpApplication(updateMessage.ApplicationId);
					// The delegate captures updateMessage, so the id and token stay available
					// after this method returns.
					Thread recordApplicationThread = new Thread( 
						delegate() 
						{
							this.RecordApplication(updateMessage.ApplicationId, updateMessage.SecurityToken);
						}
					);
					recordApplicationThread.Start();
				}
				else if (updateMessage.State == ApplicationState.Paused)
				{
					this.PauseApplication(updateMessage.ApplicationId);	
				}
			}

			return response;
		}

		/// <summary>
		/// Builds an ApplicationSetupMessage listing the node's index servers and uses it as the
		/// reply unless a later step replaces it with an error. Before storing the application, it
		/// merges the user's groups into the credential, marks it Submitted with a timestamp and
		/// this node as manager, and, when files must be transferred, picks storage servers. Only a
		/// non-error result causes the requirement and a Running state to be cached.
		/// </summary>
		private Message HandleSubmitApplication(ApplicationSubmissionMessage applicationSubmissionMessage)
		{
			Message ack = new EmptyMessage();

			if (applicationSubmissionMessage != null && applicationSubmissionMessage.Application != null)
			{
                ApplicationSetupMessage answer = new ApplicationSetupMessage(this.schedulingHandler.SchedulerServiceName,
                    applicationSubmissionMessage.SourceService);
                
                // Index servers are copied one by one; a null list leaves the setup message's list
                // as constructed.
                if (Container.NodeInfo.IndexServers != null)
                {
                    foreach (string index in Container.NodeInfo.IndexServers)
                    {
                        answer.IndexServers.Add(index);
                    }
                }
                ack = answer;

				// need to validate the application.
				ApplicationData newApp = applicationSubmissionMessage.Application;
				newApp.UserCredential = this.AssociateGroups(applicationSubmissionMessage.SecurityToken);
				bool feasible = this.CheckFeasibility(newApp.QoS);
				if (!feasible)
				{
					ack = ErrorMessage.CreateErrorMessage("Application QoS cannot be meet under current system conditions.");
				}
				else
				{ 
					newApp.State = ApplicationState.Submitted;
					newApp.CreatedDateTime = DateTime.Now;
					// need setup the manager information
					newApp.ManagerInfo = new ManagerInfo(new Uri(Container.NodeInfo.Uri), this.SchedulingHandler.SchedulerServiceName);

					// if there is a file staging, choose a file transfer server to handle all the request for this application.
					if (newApp.UseFileTransfer)
					{
						// Every storage node in the catalogue is scanned, but only connected ones
						// are asked for a ticket. For example, with three connected servers where
						// the second fails to reply with a ticket, the first becomes the primary
						// and the third the only mirror.
						IList<NodeInfo> storageServers = this.nodeStore.FindMembers(Constants.StorageService);
						logger.Debug("SchedulerService: There are {0} storage servers available in the Valdero Cloud.",  
							storageServers.Count);
						HostData primaryStorage = null;
						IList<HostData> mirrorStorages = new List<HostData>();
						foreach (NodeInfo ss in storageServers)
						{
							logger.Info("SchedulerService: Scanning candidate storage server {0} connected? {1}", 
								ss.Id, ss.Connected);
							if (ss.Connected) 
							{
								ApplicationTicketCreationMessage ticketCreation = 
									new ApplicationTicketCreationMessage(schedulingHandler.SchedulerServiceName,
									newApp.Id, FileTransferSource.Local, applicationSubmissionMessage.SecurityToken);
								Message receivedMsg = 
									MessageDispatcher.SendMessage(Container.NodeInfo.Uri, ss.Uri, ticketCreation);
								// Any reply other than a ticket, including null or an
								// ErrorMessage, skips this server and only logs a warning.
								ApplicationTicketMessage ticketReceived = receivedMsg as ApplicationTicketMessage;
								if (ticketReceived != null) 
								{
									HostData factory = new HostData(ss.Uri, ticketReceived.FactoryType, 
										ticketReceived.TicketInstance, ticketReceived.FactoryDependencies);
									if (primaryStorage == null) 
									{
										primaryStorage = factory;
									} 
									else 
									{
										mirrorStorages.Add(factory);
									}
								} 
								else 
								{
									String msg = String.Format("SchedulerService: Storage server {0} did not respond properly [Msg:{1}].", 
										ss.Id, (receivedMsg == null ? "<null>" : receivedMsg.GetType().FullName));
									ErrorMessage err = receivedMsg as ErrorMessage;
									if (err != null) 
									{
										// The format places the earlier summary first, then the
										// cause type, then the cause text.
										msg = string.Format("{2} [Details: {1} - {0}]", err.Cause.Message, 
											err.Cause.GetType().FullName, msg);
									}
									logger.Warn( msg );
								}
							}
						}

						// The first storage server that answered is the main one, the others are mirrors
						if (primaryStorage != null)
						{
							newApp.MainStorageServer = primaryStorage;
							// Insert the new entity to the internal store
							bool ret = this.applicationStore.CreateApplication(newApp);
							if (ret)
							{
								answer.MainStorageServer = primaryStorage;
								answer.MirrorStorageServers = mirrorStorages;
							}
							else
							{
								ack = ErrorMessage.CreateErrorMessage("Server Internal Error, Can't create ownerId {0}", newApp.Id);
							}

							// Remote files are those shared files not marked Local. They are
							// imported only when the application's metadata has a StorageBuckets
							// group; otherwise the condition is just logged and the submission
							// still succeeds.
							List<FileData> remoteFiles = this.GetRemoteFiles( newApp.SharedFiles );
							if (remoteFiles.Count > 0)
							{
								// send this to the storage service to import a number of files from a remote location
								PropertyGroup storageBuckets = null;
								if (newApp.Metadata != null)
								{
									storageBuckets = newApp.Metadata.GetGroup("StorageBuckets");
									if(storageBuckets != null)
									{
										ImportRemoteFilesMessage importFilesMessage = 
											new ImportRemoteFilesMessage(this.SchedulingHandler.SchedulerServiceName, newApp.Id, null, remoteFiles, storageBuckets);	
										Message result = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, newApp.MainStorageServer.Uri, importFilesMessage);
									}
									else
									{
										logger.Error(string.Format("SchedulerService: Cannot import remote input files. No" +
											" storage buckets for [AppId:{0}].", newApp.Id), null);
									}
								}
								else
								{
									logger.Error(string.Format("SchedulerService: Cannot import remote input files. No" +
											" metadata for [AppId:{0}].", newApp.Id), null);
								}
							}
						}
						else
						{
							// With no storage server answering, the application is not stored at
							// all.
							ack = ErrorMessage.CreateErrorMessage("There is not available storage server in Valdero network, can't transfer files for ownerId {0}",
								newApp.Id);
						}
					}
					else
					{
						// Insert the new entity to the internal store
						bool ret = this.applicationStore.CreateApplication(newApp);
						if (!ret)
						{
							ack = ErrorMessage.CreateErrorMessage("Server Internal Error, Can't create ownerId {0}", newApp.Id);
						}
					}

				}

			}
			else 
			{
				ack = ErrorMessage.CreateErrorMessage("Invalid submission message");
			}

			// applicationSubmissionMessage and its Application are non-null here, because a null
			// message or application would have produced an ErrorMessage above.
			if (!(ack is ErrorMessage))
			{
				this.AddRequirement(
					applicationSubmissionMessage.Application.Id, 
					applicationSubmissionMessage.Application.LegacyRequirement);

				this.UpdateApplicationStateCache(applicationSubmissionMessage.Application.Id,
					ApplicationState.Running);
			}

			return ack;
		}

		/// <summary>
		/// The steps run in a fixed order: abort the work units and mark the application Completed,
		/// tell executors to clean up, send the accounting record, ask storage servers to delete
		/// files, then drop the cached requirement and cache Completed. CleanStorageServers reads
		/// the application from the store, so the record must still exist at that point. An empty
		/// or unknown id returns an error and changes nothing.
		/// </summary>
		private Message HandleAbortApplication(ApplicationAbortMessage applicationAbortMessage)
		{
			Message ack = new EmptyMessage();

			string appId = applicationAbortMessage.ApplicationId;
			if (!String.IsNullOrEmpty(appId) && this.applicationStore.ContainsApplication(appId))
			{
				this.AbortApplication(applicationAbortMessage.ApplicationId);
				this.CleanUpApplication(applicationAbortMessage.ApplicationId);
				this.RecordApplication(applicationAbortMessage.ApplicationId, applicationAbortMessage.SecurityToken);
				this.CleanStorageServers(applicationAbortMessage.ApplicationId);
				this.RemoveRequirement(applicationAbortMessage.ApplicationId);
				this.UpdateApplicationStateCache(appId, ApplicationState.Completed);
			}
			else 
			{
				ack = ErrorMessage.CreateErrorMessage("Can not find application with reservationId ['{0}']", appId);
			}

			return ack;
		}

		/// <summary>
		/// Returns a new list; the input list is not modified. An empty input gives an empty
		/// result.
		/// </summary>
		private List<FileData> GetRemoteFiles(IList<FileData> sharedFiles)
		{
			List<FileData> answer = new List<FileData>();
			foreach (FileData input in sharedFiles)
			{
				if (!input.HasAttributes(FileDataAttributes.Local) )
				{
					answer.Add(input);
				}
			}
			return answer;
		}

		/// <summary>
		/// Sends an internal cleanup message to the executor service on every node that ran work
		/// for the application. A failure on one node is logged and the loop goes on to the next; a
		/// failure looking up the nodes is logged once, and the method never throws.
		/// </summary>
		private void CleanUpApplication(string applicationId)
		{
			try
			{
				// clean up executors for this application
				// get all nodes related to this application.
				IList<string> runningNodes = this.ApplicationStore.GetApplicationNodes(applicationId);
                if (runningNodes.Count > 0)
                {
                    // The ids are copied into an array because GetMembersByIds takes an array. The
                    // loop below walks whatever nodes the catalogue returns, which may be fewer
                    // than the ids asked for.
                    string[] nodesToFind = new string[runningNodes.Count];
                    
                    int i = 0; 
                    foreach(string nodeId in runningNodes)
                    {
                        nodesToFind[i++] = nodeId;
                    }

                    NodeInfo[] nodes = this.NodeStore.GetMembersByIds(nodesToFind);

                    for(i = 0; i < nodes.Length; i++)
				    {
					    try
					    {
						    // send a cleanup message to all executors handling wu from this application
						    ApplicationCleanUpMessage cleanUpMessage = 
							    new ApplicationCleanUpMessage(SchedulingHandler.SchedulerServiceName,
								    SchedulingHandler.ExecutorServiceName, applicationId);
                            // Marked internal so that the executor does not apply the external
                            // permission check.
                            cleanUpMessage.InternalMessage = true;
						    Message ack = 
							    MessageDispatcher.SendMessage(Container.NodeInfo.Uri, nodes[i].Uri, cleanUpMessage);
						    if (ack is ErrorMessage)
						    {
							    ErrorMessage error = (ErrorMessage)ack;
							    if (error.Cause != null) 
							    {
								    logger.Error(String.Format("SchedulerService: Cleanup [AppId:{0}, Node:{1}] - Cause: {2}",
									    applicationId, nodes[i].Id, error.Cause.Message), error.Cause);
							    } 
							    else 
							    {
								    logger.Error(String.Format("Schedulerservice: Cleanup [AppId:{0}, node:{1}] - Cause: Unspecified error",
									applicationId, nodes[i].Id), null);
							    }

						    }
					    }
					    catch(Exception e)
					    {
						    logger.Error(String.Format("SchedulerService: Cleanup [AppId:{0}] to {1}", 
							    applicationId, nodes[i].Id), e);
					    }
				    }
                }
			}
			catch(Exception e)
			{
				logger.Error(String.Format("SchedulerService: Cannot cleanup [AppId:{0}]", applicationId), e);
			}
	    }

		/// <summary>
		/// Runs entirely under synchLock, so completions for the same application are processed one
		/// at a time. The file is matched by name within the owner's files of the given type; if
		/// none matches, the sender gets an error. For shared input, the owner is an application;
		/// for executable and direct input, the owner is a work unit.
		/// </summary>
		protected virtual Message HandleFileTransferCompleted(Valdero.Entity.FileTransferMessage fileTransferMessage)
		{
			lock (synchLock)
			{
				int debug = DebugUtil.EnterLock();
				logger.Info("{3}: File Transfer Completed: [{0}, {1}, {2}]", fileTransferMessage.FileType,
					fileTransferMessage.OwnerId, fileTransferMessage.FilePath, this.schedulingHandler.SchedulerServiceName);

				// Get some variables
				String ownerId = fileTransferMessage.OwnerId;
				String filePath = fileTransferMessage.FilePath;
				FileDataType fileType = fileTransferMessage.FileType;

				// Try to get it from the store
				IList<FileData> files = this.applicationStore.GetFiles(ownerId, fileType);

				// If the list is there, search for the specific file that is being transfered
				FileData file = this.GetFileByName(files, filePath);

				if (file != null) 
				{
					// Shared input affects the whole application: once every shared file is ready
					// and the application is not already Running, work units that are waiting and
					// have no input files of their own can be queued.
					if (fileTransferMessage.FileType == FileDataType.SharedInput) 
					{
						// Update to the Persistence Layer if they are all in the storage server now and look for changes
						this.SetFileDataReady(file, fileTransferMessage.StorageServer);

						// Check if all one can go for queueing
						bool needFiles = !this.applicationStore.AreFilesReady(ownerId, FileDataType.SharedInput);
						ApplicationState appState = this.applicationStore.GetApplicationState(ownerId);
						if (!needFiles && appState != ApplicationState.Running )
						{
							// Queue all work units with no input files that are ready for queueing
							IList<WorkUnit> readyWorkUnits = this.GetWorkUnitsWithNoInputFiles(ownerId);
							foreach (WorkUnit unit in readyWorkUnits)
							{
								logger.Info("Queueing [WU:{0}, {1}]", unit.Id, unit.ApplicationId);
								this.QueueWorkUnit(unit);
							}
						}
					}
					else 
					{
						// Try to get the WorkUnit from the store with no files and change its state
						WorkUnit wu = this.ApplicationStore.GetWorkUnit(ownerId, false, true);
						// The file is marked ready only when the owning work unit exists.
						if (wu != null)
						{
							this.SetFileDataReady(file, fileTransferMessage.StorageServer);
						}
						// Files that arrive for a work unit in any other state are recorded as
						// ready but do not change the work unit's state.
						if ( wu != null && (wu.State == WorkUnitState.DispatchedWaitingForFiles || 
							wu.State == WorkUnitState.FailedWaitingForFiles) )
						{
							if (fileTransferMessage.FileType == FileDataType.ExecutableInput) 
							{
								// It just received its executable
								bool hasSharedInput = 
									this.applicationStore.AreFilesReady(wu.ApplicationId, FileDataType.SharedInput);
								bool hasExeInput = this.applicationStore.AreFilesReady(wu.Id, FileDataType.ExecutableInput);
								// Both conditions are needed: the work unit's executable files and
								// the application's shared inputs. For example, if the executable
								// arrives before the shared inputs, nothing is queued yet.
								if (hasExeInput && hasSharedInput)
								{
									this.QueueWorkUnit(wu);
								}
							}
							else if (fileTransferMessage.FileType == FileDataType.DirectInput) 
							{
								// It just received its input that is direct
								bool hasExeInput = this.applicationStore.AreFilesReady(wu.Id, FileDataType.DirectInput);
								// Direct input moves the work unit to ReadyForDispatch and
								// persists it, but does not call QueueWorkUnit here.
								if (hasExeInput)
								{
									logger.Info("All files are ready: Updating WU {0}: [{1} ==> {2}].", wu.Id, 
										wu.State, WorkUnitState.ReadyForDispatch);
									wu.State = WorkUnitState.ReadyForDispatch;
									// It is ready to queue and de dispatched
									this.applicationStore.UpdateWorkUnit(wu);
								}
							}
						}
					}
				}
				else 
				{
					String reason = String.Format("File not found in store: [{1}, {0}]", filePath, ownerId);
					logger.Info("{0}: {1}", this.schedulingHandler.ExecutorServiceName, reason);						
					Message notFound = new ErrorMessage(SchedulingHandler.SchedulerServiceName,
						fileTransferMessage.SourceService, reason);
					// The debug lock marker is released before this early return, as it is on the
					// normal path below.
					DebugUtil.ExitLock(debug);
					return notFound;
				}
				DebugUtil.ExitLock(debug);
			}

			Message ack = new EmptyMessage();
			return ack;
		}

		/// <summary>
		/// Aborts each work unit of the application with record set to false, then stores the
		/// Paused state. The ApplicationId check skips any returned unit that belongs to another
		/// application.
		/// </summary>
		protected void PauseApplication(string applicationId)
		{
			logger.Info("SchedulerService: Pause Application {0}.", applicationId);

			byte[] userCredentials = this.ApplicationStore.GetUserCredentials(applicationId);

			// Only work units belonging to this application are aborted
			IList<WorkUnit> toCancel = this.ApplicationStore.GetWorkUnits(applicationId);

			for (int i = 0; i < toCancel.Count; i++) 
			{
				WorkUnit wu = toCancel[i];

				if (wu.ApplicationId != null && wu.ApplicationId.Equals(applicationId))
					this.AbortWorkUnit(wu.Id, userCredentials, false);
			}

			// Finally update Application Record
			this.applicationStore.UpdateApplicationState(applicationId, ApplicationState.Paused);
		}

		// This method is called for an application which is canceled.
		protected void AbortApplication(string applicationId)
		{
			logger.Info("SchedulerService: Abort Application {0}.", applicationId);

			byte[] userCredentials = this.applicationStore.GetUserCredentials(applicationId);

			// Only work units belonging to this application are aborted
			IList<WorkUnit> toCancel = this.ApplicationStore.GetWorkUnits(applicationId);

			for (int i = 0; i < toCancel.Count; i++) 
			{
				WorkUnit wu = toCancel[i];

				if (wu.ApplicationId != null && wu.ApplicationId.Equals(applicationId))
					this.AbortWorkUnit(wu.Id, userCredentials, true);
			}

			// Finally update Application Record
			this.applicationStore.UpdateApplicationState(applicationId, ApplicationState.Completed);
		}

		/// <summary>
		/// An empty or null id is ignored; otherwise any earlier state for the id is overwritten.
		/// </summary>
		protected void UpdateApplicationStateCache(string appId, ApplicationState state)
		{
			if (!String.IsNullOrEmpty(appId))
			{
				lock (this.appStateCache)
				{
					this.appStateCache[appId] = state;
				}
			}
		}

		/// <summary>
		/// Returns Unknown for an empty id or an id that was never cached.
		/// </summary>
		protected ApplicationState GetApplicationStateFromCache(string appId)
		{
			ApplicationState state = ApplicationState.Unknown;

			lock (this.appStateCache)
			{
				if (!String.IsNullOrEmpty(appId) && this.appStateCache.ContainsKey(appId))
				{
					state = this.appStateCache[appId];
				}
			}

			return state;
		}

		/// <summary>
		/// Removes the entry only when its cached state is Completed. Entries in any other state
		/// stay in the cache.
		/// </summary>
		protected void RemoveApplicationStateCache(string appId)
		{
			if (!String.IsNullOrEmpty(appId) && appStateCache.ContainsKey(appId))
			{
				if (this.appStateCache[appId] == ApplicationState.Completed)
				{
					this.appStateCache.Remove(appId);
				}
			}
		}
		#endregion

		#region private methods
		/// <summary>
		/// Broadcasts a cleanup message to every storage node, carrying the application's stored
		/// user credential as the security token. Does nothing if the application is no longer in
		/// the store. An error reply or exception from one node is logged and the remaining nodes
		/// are still contacted.
		/// </summary>
		protected virtual void CleanStorageServers(string applicationId)
		{
			ApplicationData appData = this.ApplicationStore.GetApplication(applicationId);
			if (appData != null) 
			{
				byte[] userCredentials = appData.UserCredential;
				// need to broadcast the cancellation message to all storage servers
				logger.Info("SchedulerService: Cleaning the related files on the storage service for ownerId {0}", applicationId);
				IList<NodeInfo> nodes = this.NodeStore.FindMembers(Constants.StorageService);
				foreach(NodeInfo node in nodes)
				{
					try
					{
                        Message cleanUpMessage = new ApplicationCleanUpMessage(SchedulingHandler.SchedulerServiceName,
                            Constants.StorageService, applicationId);
                        cleanUpMessage.SecurityToken = userCredentials;
                        Message dummy = 
                            MessageDispatcher.SendMessage(Container.NodeInfo.Uri, node.Uri, cleanUpMessage);
                        if (dummy is ErrorMessage)
                        {
                            ErrorMessage err = dummy as ErrorMessage;

                            String msg = err.Cause != null ? err.Cause.Message : "<NULL>";
                            String type = err.Cause != null ? err.Cause.GetType().FullName : "<NULL>";

                            logger.Error(String.Format("SchedulerService: received error message from; {0}. [Msg:{1}, Type:{2}].", 
                                node.Uri, msg, type), err.Cause);
                        }
					}
					catch(Exception e)
					{
                        logger.Error(String.Format("SchedulerService: could not contact StorageService [{0}]", node.Uri), e);
					}
				}
			}

		}

		/// <summary>
		/// Builds the view from the security token. If the token cannot be deserialised as an
		/// ICredential with a string id, the user is recorded as Anonymous. The same message goes
		/// to every accounting node, and a failure to reach one does not stop the others.
		/// </summary>
		private void RecordApplication(string applicationId, byte[] securityToken)
		{
			// need to build the AppView first
			ApplicationView appView = new ApplicationView();
			appView.Id = applicationId;
			appView.MasterService = this.SchedulingHandler.SchedulerServiceName;
			try
			{
				appView.User = (string)((ICredential)IOUtil.Deserialize(securityToken)).Id;
			}
			catch (Exception)
			{
				appView.User = "Anonymous";
			}

            RecordApplicationMessage recordApp = new RecordApplicationMessage(appView);
            recordApp.SecurityToken = securityToken;
			// look for the AccountingService.
			// call all accounting service with the completed application
			logger.Info("SchedulerService: Record application in the accounting system {0}", applicationId);
			IList<NodeInfo> accountingNodes = this.NodeStore.FindMembers(Constants.AccountingService);

			foreach(NodeInfo node in accountingNodes)
			{
				try
				{
					// call the accounting service for this application
					Message response = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, node.Uri, recordApp);

				}
				catch(Exception)
				{
				}
			}
		}

		/// <summary>
		/// Only work units in DispatchedWaitingForFiles are considered, and of those only units
		/// with an empty input file list are returned.
		/// </summary>
		private IList<WorkUnit> GetWorkUnitsWithNoInputFiles(string appId)
		{
			IList<WorkUnit> readyWorkUnits = new List<WorkUnit>();

			// Get all work units waiting for files and keep those without input files.
			IList<WorkUnit> workUnitsWaitingForInputFiles =
				this.applicationStore.GetWorkUnits(appId, WorkUnitState.DispatchedWaitingForFiles, false);

			foreach (WorkUnit unit in workUnitsWaitingForInputFiles) 
			{
				if (unit.InputFiles.Count == 0)
				{
					readyWorkUnits.Add(unit);
				}
			}

			return readyWorkUnits;
		}

		/// <summary>
		/// True when the store holds direct-input files for the given work unit id.
		/// </summary>
		protected bool IsStagingOutFilesRequired(string workUnitId)
		{
			return this.applicationStore.ContainsFiles(workUnitId, FileDataType.DirectInput);
		}
		
		/// <summary>
		/// Updates the in-memory FileData before persisting it, so the caller's object and the
		/// store agree.
		/// </summary>
		private void SetFileDataReady(FileData fileData, string storageServer)
		{
			fileData.StorageServer = storageServer;
			fileData.Ready = true;
			this.applicationStore.UpdateFileData(fileData);
		}

		/// <summary>
		/// Case-insensitive comparison; the first match wins, and null is returned when none
		/// matches or the list is empty.
		/// </summary>
		private FileData GetFileByName(IList<FileData> files, string fileName)
		{
			foreach (FileData file in files) 
			{
				if (String.Compare(file.FileName, fileName, true) == 0)
				{
					return file;
				}
			}
			return null;
		}

		/// <summary>
		/// Registers the request, then sends it as an internal message to this same node. An error
		/// reply is reported to listeners as Rejected, and an exception as Unreachable, so a failed
		/// send still raises the processed event. Request ids must be unique among pending
		/// requests, because Dictionary.Add throws on a duplicate key.
		/// </summary>
		protected virtual void SendProvisionRequest(ProvisionRequest request)
		{
			// cache requests before sending: the response may arrive before the send returns
			lock (this.synchLock)
			{
				this.requests.Add(request.RequestId, request);
			}

			ProvisionRequestMessage message = new ProvisionRequestMessage(this.SchedulingHandler.SchedulerServiceName, request);
			message.InternalMessage = true;
			try
			{
				// local message, send to the PRM
				Message ack = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, Container.NodeInfo.Uri, message);
				if (ack is ErrorMessage)
				{
					// the PRM does not exist, so we inform it to the resource provisioning service
					ProvisionEventArgs args = new ProvisionEventArgs(
						request, new ProvisionResponse(request.RequestId, ProvisionFailure.Rejected, null));
					FireResourceProvisionProcessed(args);
				}
			} 
			catch (Exception e)
			{
				// there has been an exception in delivering the message to the result provider
				// mapping the exception type to the error
				// notify the scheduler of the resource provision request
				ProvisionEventArgs args = new ProvisionEventArgs(
					request, new ProvisionResponse(request.RequestId, ProvisionFailure.Unreachable, e));
				FireResourceProvisionProcessed(args);
			}
		}

		/// <summary>
		/// When permissions are required, it deserialises the credentials, asks this node for the
		/// user's groups, and returns a re-serialised copy that includes them. The original bytes
		/// are returned unchanged if permissions are not required, if the reply is of another type,
		/// or if any step throws.
		/// </summary>
		private byte[] AssociateGroups(byte[] userCredentials)
		{
			byte[] answer = userCredentials;
			if (Container.AuthorisationProvider.IsPermissionRequired())
			{
				try
				{
					UserCredentials creds = (UserCredentials)IOUtil.Deserialize(userCredentials);
					if (creds != null)
					{
						QueryUserGroupMessage request = new QueryUserGroupMessage(creds.Username);
						request.SecurityToken = userCredentials;
						Message response = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, Container.NodeInfo.Uri, request);
						if (response is QueryUserGroupResponseMessage)
						{
							QueryUserGroupResponseMessage tmp = response as QueryUserGroupResponseMessage;
							creds.Groups = tmp.Groups;
							answer = IOUtil.Serialize(creds);
						}
					}
				}
				catch (Exception)
				{
					answer = userCredentials;
				}
			}
			return answer;
		}

		/// <summary>
		/// Accepts every QoS as shown, so the infeasible branch in HandleSubmitApplication is not
		/// reached.
		/// </summary>
		private bool CheckFeasibility(QoS qos)
		{
			return true;
		}

		/// <summary>
		/// Resolves the catalogue from the container on each call rather than using NodeStore.
		/// </summary>
		protected IList<NodeInfo> GetServices(string svcName)
		{
			MembershipCatalogue catalogue = (MembershipCatalogue)Container.GetService(Constants.MembershipCatalogue);
			IList<NodeInfo> available = catalogue.FindMembers(svcName);
			return available;
		}

		/// <summary>
		/// Returns the first matching node, or null when there is none.
		/// </summary>
		protected NodeInfo GetService(string svcName)
		{
			NodeInfo node = null;
			IList<NodeInfo> nodes = this.GetServices(svcName);
			if (nodes != null && nodes.Count > 0)
			{
				node = nodes[0];
			}
			return node;
		}
		#endregion

		/// <summary>
		/// Called through IMembershipEventSink when a node's membership changes; subclasses decide
		/// what to do with it.
		/// </summary>
		public abstract void ReceiveMembershipEvent(NodeInfo node);
		
		// Handle any message released by the scheduler
		protected abstract Message HandleMessageForScheduler(Message input);

		// Abstract method used by SchedulerService
		protected abstract void QueueWorkUnit(WorkUnit workUnit);
	
		// Abstract method used by SchedulerService
		protected abstract WorkUnit AbortWorkUnit(string workUnitId, byte[] securityToken, 
			bool record);

		/// <summary>
		/// Returns true when the lifecycle operation succeeded; Wrap uses the result to choose the
		/// final status.
		/// </summary>
		protected delegate bool ServiceOperationCallback();

		#region Following are properties used by subclazz.
		/// <summary>
		/// Created empty and named Metadata in the constructor; subclasses may read or replace it.
		/// </summary>
		protected PropertyGroup metadata;

		public PropertyGroup Metadata
		{
			get { return this.metadata; }
			set { this.metadata = value; }
		}
		#endregion
		
		#region Following are internal properties and member fields
		/// <summary>
		/// Set only through the SchedulingHandler property. The handlers read service names from
		/// it, so it must be assigned before messages arrive.
		/// </summary>
		private ISchedulingHandler schedulingHandler;
		private IMembershipCatalogue nodeStore;
		/// <summary>
		/// Not resolved lazily, unlike nodeStore, so it must be assigned before any handler runs.
		/// </summary>
		private IApplicationStore applicationStore;
		#endregion
	
		#region Member fields and properties
		protected string name;
		/// <summary>
		/// Starts as Unknown, which is one of the states from which Start is allowed.
		/// </summary>
		protected ServiceStatus status = ServiceStatus.Unknown;
		#endregion
	}
}
