namespace Valdero
{
    /// <summary>
    /// An interface declaring service names, in our configuration files its useful
    /// to define service implementation strictly bound to some remote service.
    /// For example an IApplicationManager might use the IExecutorService and 
    /// ISchedulerService: with such an interface we can automatically configure
    /// and link the names of our service on the GridClient in a separate logical
    /// block away from Middleware.Util.Configuration.
    /// </summary>
    public interface IServiceNameAware
    {
        /// <summary>
        /// Names of the remote executor and scheduler services that an implementing client binds
        /// to.
        /// </summary>
        string ExecutorServiceName {
            get;
        }
        
        string SchedulerServiceName
        {
            get;
        }
    }
}
