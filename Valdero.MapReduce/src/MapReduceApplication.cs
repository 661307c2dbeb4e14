/*
 * Pairs a mapper type with a reducer type, reusing the reducer type as the combiner type and
 * MapReduceManager as the manager; all setup is left to the base class.
 */
#region Using directives


using Valdero;
using Valdero.Entity;
using Valdero.MapReduce.Common;
using Valdero.MapReduce.Internal;

#endregion

namespace Valdero.MapReduce
{
    public class MapReduceApplication<M, R> : MapReduceApplicationBase<M, R, R, MapReduceManager<M, R, R>>
        where M : MapperBase
        where R : ReducerBase	
    {
        /// <summary>
        /// Supplies a default display name and forwards to the two-argument form.
        /// </summary>
        public MapReduceApplication(Configuration configuration)
            :this("MapReduceApplication", configuration)
        {
        }

        public MapReduceApplication(string displayName, Configuration configuration)
            : base(displayName, configuration)
        {
        }
    }
}
