/*
 * Holds one key/value pair for the map step; Reset lets MapStreamEnumerator refill a single
 * instance for every record.
 */
#region Using directives

using Valdero.MapReduce.Internal;
#endregion

namespace Valdero.MapReduce.Executor
{
	public class MapEntry : IMapInput
	{
		private object key;
		private object value;

		public object Key
		{
			get { return this.key; }
		}

		public object Value
		{
			get { return this.value; }
		}

		public MapEntry(object key, object value)
		{
			this.key = key;
			this.value= value;
		}

		public MapEntry()
		{
		}

		public void Reset(object key, object value)
		{
			this.key = key;
			this.value = value;
		}
	}
}
