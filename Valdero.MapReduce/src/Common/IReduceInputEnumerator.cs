using System.Collections;
using System.Collections.Generic;

namespace Valdero.MapReduce.Common
{
    /// <summary>
    /// Iterates the values of one reduce key. MoveNext tells whether a value of the current key
    /// remains; reading Current returns that value and moves on to the next record.
    /// </summary>
    public interface IReduceInputEnumerator : IEnumerator
    {
    }

    /// <summary>
    /// Typed form of IReduceInputEnumerator, the input the user's reducer iterates.
    /// </summary>
    public interface IReduceInputEnumerator<V> : IEnumerator<V>
    {
    }
}
