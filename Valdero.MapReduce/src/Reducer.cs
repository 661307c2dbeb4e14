/*
 * Adapts the untyped reducer entry point to a typed one: an input enumerator that already yields V
 * is used directly, any other is wrapped in a proxy, then the emit delegate is stored and the
 * subclass's typed Reduce runs. The untyped override is sealed, so subclasses always go through
 * this path, and K and V are reported back as key and value types.
 */
using System;

using Valdero.MapReduce.Common;
using Valdero.MapReduce.Internal;

namespace Valdero.MapReduce
{
    public abstract class Reducer<K, V>: ReducerBase
    {
        protected abstract void Reduce(IReduceInputEnumerator<V> input);
        public sealed override void Reduce(IReduceInputEnumerator input, ReduceEmitDelegate emit)
        {
            IReduceInputEnumerator<V> reduceInput = null;
            
            if (input is IReduceInputEnumerator<V>)
            {
                reduceInput = (IReduceInputEnumerator<V>) input;
            }
            else
            {
                reduceInput = new ReduceInputEnumeratorProxy<V>(input);
            }
                      
            //Call user's logic
            this.doEmit = emit;
            this.Reduce(reduceInput);          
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
