using System;

using Valdero.MapReduce.Internal;

namespace Valdero.MapReduce
{
    /// <summary>
    /// Typed mapper base: converts the untyped runtime input into IMapInput&lt;K,V&gt; before
    /// calling the user's Map.
    /// </summary>
    public abstract class Mapper<K, V> : MapperBase
    {
        /// <summary>
        /// Override this method to deal with different input splits.
        /// </summary>
        /// <param name="input">Input record assigned to this mapper.</param>
        protected abstract void Map(IMapInput<K,V> input);
        
        /// <summary>
        /// Implement the abstract method from base class MapperBase to deal with the input from Valdero runtime
        /// </summary>
        /// <param name="input">Wrapper object of input split</param>
        /// <param name="emit">Delegate object to emit results</param>
        public override void Map(IMapInput input, MapEmitDelegate emit)
        {
            IMapInput<K,V> mapInput = null;
            
            // Input that is already typed is used as is; anything else is wrapped in a proxy.
            if (input is IMapInput<K,V>)
            {
                mapInput = (IMapInput<K,V>) input;
            }
            else
            {
                mapInput = new MapInputProxy<K,V>(input);
            }
            
            //Call user's logic
            this.doEmit = emit;
            // doEmit must be set first, because user code emits through it while Map runs.
            this.Map(mapInput);
        }

        public override Type GetKeyType()
        {
            return typeof(K);
        }

        public override Type GetValueType()
        {
            return typeof(V);
        }
    }
}
