using System;
using System.Collections.Generic;
using Valdero.Accounting;

namespace Valdero.Entity
{
    /// <summary>
    /// This interface represents the public profile of the client 
    /// application manager. 
    /// An application manager is a proxy object which allows the local
    /// programmer to submit, query, get status and perform every
    /// possible operations on a submitted application. The application 
    /// manager allows for uploading and downloading input and output files.
    /// Each application manager is composed of a 
    /// <see cref="Valdero.Entity.ApplicationData"/> which represents the 
    /// internal data structure, a 
    /// <see cref="Valdero.Entity.Configuration"/> object and a list of 
    /// all the files which are involved in the application execution.
    /// <p>
    /// Each application eventually produces a <see cref="ApplicationResult"/>.
    /// You can provide handlers for the <see cref="Error"/> and 
    /// <see cref="Finished"/> events. Specially the 
    /// <see cref="Valdero.Entity.IApplicationManager.Finished"/> event might allow
    /// to access the <see cref="Valdero.Entity.ApplicationResult"/> by providing
    /// the property <see cref="Valdero.Entity.ApplicationEventArgs.Data"/>
    /// casted to an <see cref="Valdero.Entity.ApplicationResult"/>.
    /// </p>
    /// </summary>
    public interface IApplicationManager
    {
        Configuration Configuration
        {
            get;
            set;
        }

        ApplicationData ApplicationData
        {
            get;
            set;
        }

        /// <summary>
        /// Raised when the application fails. Finished may carry an ApplicationResult in its event
        /// data.
        /// </summary>
        event EventHandler<ApplicationEventArgs> Error;

        event EventHandler<ApplicationEventArgs> Finished;

        void SubmitApplication();
        void UpdateApplication(ApplicationState state);
        void StopApplication();
        
        /// <summary>
        /// Dependencies supplied at runtime, in addition to the statically configured modules.
        /// </summary>
        void ProvideDynamicDependencies(IList<ModuleDependency> dynamicModuleDependencies);
        
        /// <summary>
        /// Attaches this manager to an application that already exists, identified by appId,
        /// instead of submitting a new one.
        /// </summary>
        void BindApplication(String appId);
        /// <summary>
        /// This method sends a pause command to application instance
        /// </summary>
        void PauseApplication();
        /// <summary>
        /// This method sends a resume command to paused application instance
        /// </summary>
        void ResumeApplication();
        void Initialize();

        /// <summary>
        /// Only the named properties are queried.
        /// </summary>
        QoS QueryQoSProperties(List<string> properties);
        void UpdateQoSProperties(Dictionary<string, string> properties);

        string SchedulerService
        {
            get;
        }
    }
}
