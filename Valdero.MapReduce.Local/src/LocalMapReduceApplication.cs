using Valdero.Entity;
using Valdero.MapReduce.Internal;

namespace Valdero.MapReduce.Local
{
    /// <summary>
    /// This class defines a <see cref="MapReduceApplication{M, R, C}"/> that uses <see cref="LocalMapReduceManager{M, R, C}"/>
    /// as ApplicationManager for executing the MapReduce job locally.
    /// </summary>
    /// <typeparam name="M">The type of the Mapper class that defines the map the tasks for the MapReduce job.</typeparam>
    /// <typeparam name="R">The type of the Reducer class that defines the reduce tasks for the MapReduce job.</typeparam>
    /// <typeparam name="C">The type of the Combiner class that defines the local reduce tasks for the MapReduce job.</typeparam>
    public class LocalMapReduceApplication<M, R, C> : MapReduceApplicationBase<M, R, C, LocalMapReduceManager<M, R, C>>
        where M : MapperBase
        where R : ReducerBase
        where C : ReducerBase
    {
        /// <summary>
        /// Creates a new instance of <see cref="LocalMapReduceApplication{M, R, C}"/>.
        /// </summary>
        /// <param name="configuration">
        /// A <see cref="Configuration"/> containing the necessary information for accessing Valdero and for setting
        /// behavioural attributes of the application.
        /// </param>
        public LocalMapReduceApplication(Configuration configuration) : this("MapReduceApplication", configuration) { }

        /// <summary>
        /// Creates a new instance of <see cref="LocalMapReduceApplication{M, R, C}"/>.
        /// </summary>
        /// <param name="displayName">A display name for this application instance. This is useful in case of multiple applications.</param>
        /// <param name="configuration">
        /// A <see cref="Configuration"/> containing the necessary information for accessing Valdero and for setting
        /// behavioural attributes of the application.
        /// </param>
        public LocalMapReduceApplication(string displayName, Configuration configuration)
            : base(displayName, configuration) { }
    }
}
