// STAND-IN: the accounting service of the platform is not part of this source. This service,
// hosted by the master as "AccountingService", keeps the records of the finished applications
// that the schedulers send (RecordApplicationMessage), completes each from the scheduler's own
// answer to ApplicationBindMessage, and answers the queries, removals and clearing that
// AccountingManager (003 Accounting) sends, and the query of the active applications.
using System;
using System.Collections.Generic;
using System.Threading;
using Valdero.Entity;
using Valdero.Runtime;
using Valdero.Scheduling.Service;
using Valdero.Security;

namespace Valdero.Accounting
{
    /// <summary>
    /// The accounting service: the views of the recorded applications, their work units and the
    /// nodes they ran on, kept in memory by application identifier.
    /// </summary>
    public class AccountingService : ServiceBase
    {
        /// <summary>
        /// The states of an application the schedulers still run.
        /// </summary>
        private const ApplicationState Active = ApplicationState.Submitted | ApplicationState.Running | ApplicationState.Paused;

        private readonly List<AccountingRecord> records = new List<AccountingRecord>();

        /// <summary>
        /// Answers the accounting messages; a record is answered at once and completed after.
        /// </summary>
        public override Message HandleMessage(Message input)
        {
            if (input is RecordApplicationMessage)
            {
                Save(new AccountingRecord(((RecordApplicationMessage)input).ApplicationView));
                ThreadPool.QueueUserWorkItem(Complete, input);
                return new EmptyMessage();
            }
            if (input is AccountingQueryMessage)
            {
                return new AccountingQueryResponseMessage(Query((AccountingQueryMessage)input));
            }
            if (input is RemoveApplicationMessage)
            {
                lock (records)
                {
                    records.RemoveAll(r => Array.IndexOf(((RemoveApplicationMessage)input).Ids, r.Application.Id) >= 0);
                }
                return new EmptyMessage();
            }
            if (input is ClearAccountingDataRequestMessage)
            {
                lock (records)
                {
                    records.Clear();
                }
                return new EmptyMessage();
            }
            if (input is QueryActiveApplicationMessage)
            {
                return new QueryActiveApplicationResponseMessage(GetActiveApplications(((QueryActiveApplicationMessage)input).User));
            }
            return base.HandleMessage(input);
        }

        /// <summary>
        /// Keeps the record in place of the one of the same application, or adds it.
        /// </summary>
        private void Save(AccountingRecord record)
        {
            lock (records)
            {
                int index = records.FindIndex(r => r.Application.Id == record.Application.Id);
                if (index >= 0)
                {
                    records[index] = record;
                }
                else
                {
                    records.Add(record);
                }
            }
        }

        /// <summary>
        /// Asks the scheduler that sent the record for the application and its units, and keeps
        /// the record completed from them while the application is still recorded.
        /// </summary>
        private void Complete(object state)
        {
            RecordApplicationMessage message = (RecordApplicationMessage)state;
            // A copy is completed: the view recorded may be read by a query meanwhile.
            ApplicationView view = (ApplicationView)IOUtil.Deserialize(IOUtil.Serialize(message.ApplicationView));
            ApplicationBindMessage bind = new ApplicationBindMessage(Name, view.MasterService, view.Id);
            bind.SecurityToken = message.SecurityToken;
            ApplicationRestoreMessage answer = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, message.SourceNode, bind) as ApplicationRestoreMessage;
            if (answer == null || answer.Application == null)
            {
                logger.Warn(String.Format("AccountingService: the scheduler {0} gave no data of the application {1}.", view.MasterService, view.Id));
                return;
            }
            AccountingRecord record = Build(view, answer.Application, answer.Application.WorkUnits);
            lock (records)
            {
                if (records.Exists(r => r.Application.Id == view.Id))
                {
                    Save(record);
                }
            }
        }

        /// <summary>
        /// Fills the view from the application and its units and makes the views of the units
        /// and of the nodes they ran on.
        /// </summary>
        private static AccountingRecord Build(ApplicationView view, ApplicationData application, IList<WorkUnit> units)
        {
            AccountingRecord record = new AccountingRecord(view);
            view.Description = application.DisplayName;
            view.StartTime = application.CreatedDateTime;
            view.FinishTime = application.FinishedDateTime;
            view.IsActive = (application.State & Active) != 0;
            view.Total = units.Count;
            foreach (WorkUnit unit in units)
            {
                WorkUnitView unitView = WorkUnitView.GetWorkUnitView(application.DisplayName, unit);
                record.WorkUnits.Add(unitView);
                ResourceView resource = null;
                if (!String.IsNullOrEmpty(unit.NodeId))
                {
                    resource = record.Resources.Find(r => r.Resource == unit.NodeId);
                    if (resource == null)
                    {
                        resource = new ResourceView();
                        resource.Resource = unit.NodeId;
                        resource.Application = application.Id;
                        record.Resources.Add(resource);
                    }
                }
                switch (unitView.Status)
                {
                    case WorkUnitStatus.Done:
                        view.Completed++;
                        if (resource != null)
                        {
                            resource.CompletedTasks++;
                            resource.Consumption += unitView.TotalExecutionTime.TotalSeconds;
                        }
                        break;
                    case WorkUnitStatus.Failed:
                        view.Failed++;
                        if (resource != null)
                        {
                            resource.FailedTasks++;
                        }
                        break;
                    case WorkUnitStatus.Aborted:
                        view.Aborted++;
                        if (resource != null)
                        {
                            resource.AbortedTasks++;
                        }
                        break;
                    case WorkUnitStatus.Running:
                        view.Running++;
                        break;
                    case WorkUnitStatus.Queued:
                        view.Queued++;
                        break;
                    case WorkUnitStatus.StagingIn:
                        view.StagingIn++;
                        break;
                    case WorkUnitStatus.StagingOut:
                        view.StagingOut++;
                        break;
                    default:
                        view.Unsubmitted++;
                        break;
                }
            }
            view.Resources = record.Resources.Count;
            return record;
        }

        /// <summary>
        /// Gives the page the request asks for of the views of the message's kind it selects:
        /// pages count from 1 (0 reads as the first) and hold FetchSize views.
        /// </summary>
        private List<IAccountable> Query(AccountingQueryMessage query)
        {
            AccountingQueryRequest request = query.QueryRequest;
            List<IAccountable> found = new List<IAccountable>();
            lock (records)
            {
                foreach (AccountingRecord record in records)
                {
                    ApplicationView app = record.Application;
                    List<string> nodes = record.Resources.ConvertAll(r => r.Resource);
                    if (query is QueryApplicationMessage && Selects(request, app, app.Id, nodes, app.StartTime, app.FinishTime))
                    {
                        found.Add(app);
                    }
                    else if (query is QueryWorkUnitMessage)
                    {
                        found.AddRange(record.WorkUnits.FindAll(u => Selects(request, app, u.Id,
                            new List<string> { u.SubmittedNode }, u.SubmitTime, u.CompletionTime)).ConvertAll(u => (IAccountable)u));
                    }
                    else if (query is QueryResourceMessage)
                    {
                        found.AddRange(record.Resources.FindAll(r => Selects(request, app, r.Resource,
                            new List<string> { r.Resource }, app.StartTime, app.FinishTime)).ConvertAll(r => (IAccountable)r));
                    }
                }
            }
            int first = Math.Max(request.PageNumber - 1, 0) * request.FetchSize;
            return found.GetRange(Math.Min(first, found.Count), Math.Max(Math.Min(request.FetchSize, found.Count - first), 0));
        }

        /// <summary>
        /// Tells whether the request selects a view: by the user of its application (USER), the
        /// application's identifier (APPLICATION), a node it ran on (RESOURCE), its own
        /// identifier (SINGLE_UNIT) or a time span meeting the period (PERIOD).
        /// </summary>
        private static bool Selects(AccountingQueryRequest request, ApplicationView application, string id, List<string> nodes, DateTime start, DateTime end)
        {
            switch (request.Mode)
            {
                case QueryMode.USER:
                    return application.User == request.UnitId;
                case QueryMode.APPLICATION:
                    return application.Id == request.UnitId;
                case QueryMode.RESOURCE:
                    return nodes.Contains(request.UnitId);
                case QueryMode.PERIOD:
                    return start <= request.ToDate && end >= request.FromDate;
                default:
                    return id == request.UnitId;
            }
        }

        /// <summary>
        /// Gives the views of the active applications of the user (of every user when none is
        /// given) held by the schedulers of this node.
        /// </summary>
        private static List<IAccountable> GetActiveApplications(string user)
        {
            List<IAccountable> active = new List<IAccountable>();
            foreach (string name in Container.NodeInfo.GetServices())
            {
                SchedulerService scheduler = Container.GetService(name) as SchedulerService;
                if (scheduler == null)
                {
                    continue;
                }
                foreach (ApplicationData application in scheduler.ApplicationStore.GetApplications())
                {
                    ApplicationView view = new ApplicationView();
                    view.Id = application.Id;
                    view.MasterService = name;
                    view.User = GetUser(application.UserCredential);
                    // The schedulers may share one store: each answers for the applications it manages.
                    bool own = application.ManagerInfo == null || application.ManagerInfo.SchedulingService == name;
                    if (own && (application.State & Active) != 0 && (String.IsNullOrEmpty(user) || user == view.User))
                    {
                        active.Add(Build(view, application, scheduler.ApplicationStore.GetWorkUnits(application.Id)).Application);
                    }
                }
            }
            return active;
        }

        /// <summary>
        /// Gives the user of a credential as the scheduler records it: "Anonymous" without one.
        /// </summary>
        private static string GetUser(byte[] credential)
        {
            try
            {
                return (string)((ICredential)IOUtil.Deserialize(credential)).Id;
            }
            catch (Exception)
            {
                return "Anonymous";
            }
        }

        protected override bool DoStart()
        {
            return true;
        }

        protected override bool DoStop()
        {
            return true;
        }

        protected override bool DoPause()
        {
            return true;
        }

        protected override bool DoContinue()
        {
            return true;
        }

        /// <summary>
        /// The record of an application: its view and the views of its units and nodes.
        /// </summary>
        private class AccountingRecord
        {
            public readonly ApplicationView Application;
            public readonly List<WorkUnitView> WorkUnits = new List<WorkUnitView>();
            public readonly List<ResourceView> Resources = new List<ResourceView>();

            public AccountingRecord(ApplicationView application)
            {
                Application = application;
            }
        }
    }
}
