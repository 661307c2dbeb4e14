/*
 * Groups a key-sorted stream of raw key/value pairs into runs of equal keys for a reduce step. The
 * source's Key and Value must be BufferInMemory. Each pair is decoded with BinaryFormatter for
 * IPersistent types, or with a built-in converter otherwise. The class always holds one decoded
 * pair ahead: GetNext loads the next pair and marks whether its key equals the previous one. Reset
 * must run first, because it allocates the buffers and loads the first pair.
 */
#region Using directives
using System;
using System.IO;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
#endregion

namespace Valdero.MapReduce.Common
{
	public class ValuesEnumerator : IReduceInputEnumerator
	{
		private IDictionaryEnumerator source = null;
		/// <summary>
		/// bMoreKey is true while the source still had a pair on the last read; bHasNextKey is true
		/// while the loaded pair belongs to the current key group.
		/// </summary>
		private bool bMoreKey = false;
		private bool bHasNextKey = false;

		private Type keyType;
		private object lastKey;
		private object key;
		private BufferInMemory rawLastKey;
		private BufferInMemory rawKey;

		private Type valueType;
		private BufferInMemory rawValue;
		private object value;
		private ITypeComparator	comparator;
		private BuiltInTypeConverterFactory.ByteArrayToTypeConverter keyConverter = null;
		private BuiltInTypeConverterFactory.ByteArrayToTypeConverter valueConverter = null;

		public object CurrentKey
		{
			get { return key; }
		}

		public object Current
		{
			// Returns the pair already loaded and then loads the next one, so each read consumes
			// one value. After the last value of a group, the loaded pair already holds the next
			// group's first key and value.
			get 
			{
				object v = value;
				GetNext();
				return v;
			}
		}

		public ValuesEnumerator(IDictionaryEnumerator source, Type keyType, Type valueType)
		{
			this.keyType = keyType;
			this.valueType = valueType;
			this.source = source;

			if (BuiltinTypeCache.IsBuiltinType(keyType))
			{
				this.keyConverter = BuiltInTypeConverterFactory.GetTypeConverter(keyType);
				this.comparator = BuiltInTypeComparatorFactory.GetBuitInTypeComparator(keyType);
			}
			
			if (BuiltinTypeCache.IsBuiltinType(valueType))
			{
				this.valueConverter = BuiltInTypeConverterFactory.GetTypeConverter(valueType);
			}
		}


		public void Reset()
		{
			this.source.Reset();
			key = null; value = null;
			lastKey = null;
			rawLastKey = new BufferInMemory();
			rawKey = new BufferInMemory();
			rawValue = new BufferInMemory();
			bMoreKey = false;
			bHasNextKey = false;
			GetNext();
		}
		
		public bool MoveNext()
		{
			return bHasNextKey;
		}

		public bool MoreKey()
		{
			return bMoreKey;
		}
		//位置移至下一个键
		public void NexKey()
		{
			// Drains what is left of the current group, then makes the already-loaded pair the
			// start of the next group. For keys a, a, b, once both a values are read, b becomes
			// readable if the source had it.
			while (bHasNextKey)
			{
				GetNext();
			}
			bHasNextKey = bMoreKey;
		}
		

		private static bool RawEquals(BufferInMemory a, BufferInMemory b)
		{
			if (a.Length != b.Length)
				return false;
			for (int i = 0; i < a.Length; i++)
			{
				if (a.Data[a.Position + i] != b.Data[b.Position + i])
					return false;
			}
			return true;
		}

		private void GetNext()
		{
			bMoreKey = source.MoveNext();
			
			if (bMoreKey)
			{
				this.lastKey = this.key;
				if (rawKey != null)
				{
					rawLastKey.Reset(rawKey.Data, rawKey.Position, rawKey.Length); 
				}
				
				rawKey.Reset((BufferInMemory)source.Key);
				rawValue.Reset((BufferInMemory)source.Value);

				if (typeof(IPersistent).IsAssignableFrom(keyType))
				{
					MemoryStream ms = new MemoryStream(rawKey.Data, rawKey.Position, rawKey.Length);
					BinaryFormatter bf = new BinaryFormatter(); 
					key = bf.Deserialize(ms);
				}
				else
				{
					key = keyConverter(rawKey.Data, rawKey.Position, rawKey.Length);
				}

				if (typeof(IPersistent).IsAssignableFrom(valueType))
				{
					MemoryStream ms = new MemoryStream(rawValue.Data, rawValue.Position, rawValue.Length);
					BinaryFormatter bf = new BinaryFormatter(); 
					value = bf.Deserialize(ms);
				}
				else
				{
					value = valueConverter(rawValue.Data, rawValue.Position, rawValue.Length);
				}
				

				if (lastKey == null)
				{
					bHasNextKey = true;
				}
				else
				{
					// Keys of built-in types compare through their comparator; other keys match
					// only when their serialized bytes are equal.
					if (comparator != null
						? comparator.Compare(rawLastKey.Data, rawLastKey.Position, rawLastKey.Length, rawKey.Data, rawKey.Position, rawKey.Length) == 0
						: RawEquals(rawLastKey, rawKey))
					{
						bHasNextKey = true;
					}
					else
					{
						bHasNextKey = false;
					}
				}
			}
			else
			{
				bHasNextKey = false;
			}
		}
	}
}
