/*
 * Adapts a MapStream's reader to IEnumerator, refilling one MapEntry for every record. Current is
 * therefore the same object each time, so callers must keep key and value before moving on. Reset
 * leaves the reader's position unchanged.
 */
#region Using directives
using System.Collections;
using System.Collections.Generic;
#endregion

namespace Valdero.MapReduce.Executor
{
	public class MapStreamEnumerator : IEnumerator<MapEntry>
	{
		private MapStream mapStream;
		private MapEntry entry;

		public MapStreamEnumerator(MapStream stream)
		{
			this.mapStream = stream;
			entry = new MapEntry();
		}

		public MapEntry Current
		{
			get 
			{ 
				return entry;
			}
		}

		object System.Collections.IEnumerator.Current
		{
			get
			{
				return entry;
			}
		}

		public bool MoveNext()
		{
			bool next = mapStream.Reader.HaxNext();
			if (next)
			{
				object key = mapStream.Reader.NextKey();
				object value = mapStream.Reader.NextValue();
				this.entry.Reset(key, value);
			}
			return next;
		}

		public void Reset()
		{
		}

		public void Dispose()
		{
		}
	}
}
