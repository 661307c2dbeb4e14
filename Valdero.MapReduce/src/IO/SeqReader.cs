/*
 * Reads the binary format that SeqWriter writes. After a header checked in Initialize, each record
 * holds a 32-bit total length, a 32-bit key length and that many bytes, key first and value after.
 * HaxNext loads one record into pair. NextKey and NextValue decode it with BinaryFormatter for
 * IPersistent types or with a built-in converter, while NextRawKey and NextRawValue expose slices
 * without decoding. With null key or value types, as from the buffer-size-only constructor, only
 * the raw accessors apply.
 */
#region Using directives
using System;
using System.IO;
using Valdero.MapReduce.Common;
using System.Runtime.Serialization.Formatters.Binary;
#endregion

namespace Valdero.MapReduce.IO
{
	public class SeqReader: SeqReaderBase
	{
		private BinaryReader reader;
		private BinaryFormatter formatter;

		//cache the pair
		private BufferInMemory keyBuffer;
		private BufferInMemory valueBuffer;
		private int allLength = 0;
		private int keyLength = 0;
		private byte[] pair = null;

		#region ctor
		public SeqReader(string file)
			: this(file, null, null)
		{
		}

		public SeqReader(string file, int bufferSize)
			: this(file, null, null, bufferSize)
		{
		}

		public SeqReader(string file, Type keyType, Type valueType)
			: this(file, keyType, valueType, SequenceFile.DefaultBufferSize)
		{

		}
		#endregion

		private BuiltInTypeConverterFactory.ByteArrayToTypeConverter keyConvertor = null;
		private BuiltInTypeConverterFactory.ByteArrayToTypeConverter valueConvertor = null;

		public SeqReader(string file, Type keyType, Type valueType, int bufferSize): base(file, keyType, valueType, bufferSize)
		{
		}

		public override bool HaxNext()
		{
			bool r = true;
			try
			{
				allLength = reader.ReadInt32();
				keyLength = reader.ReadInt32();
				pair = reader.ReadBytes(allLength);
			}
			catch(EndOfStreamException)
			{
				//end of file
				r = false;
			}
			// Reading also stops when either length is not positive or the value would be empty,
			// for example a total of 12 with a key length of 12.
			if (allLength <= 0 || keyLength <= 0 || allLength <= keyLength)
			{
				r = false;
			}
			return r;
		}

		/// <summary>
		/// With a total length of 12 and a key length of 4, the key is bytes 0 to 3 of pair and the
		/// value is bytes 4 to 11.
		/// </summary>
		public override object NextKey()
		{
			object key = null;

			if (typeof(IPersistent).IsAssignableFrom(keyType))
			{
				MemoryStream ms = new MemoryStream(pair, 0, keyLength);
				key = formatter.Deserialize(ms);
			}
			else
			{
				
				  key = keyConvertor(pair, 0, keyLength);
			}
			return key;
		}

		public override object NextValue()
		{
			object v = null;

			if (typeof(IPersistent).IsAssignableFrom(valueType))
			{
				MemoryStream ms = new MemoryStream(pair, keyLength, allLength - keyLength);
				BinaryFormatter bf = new BinaryFormatter(); 
				v = bf.Deserialize(ms);
			}
			else
			{
				
				   v = valueConvertor(pair, keyLength, allLength - keyLength);       
			}
			return v;
		}

		/// <summary>
		/// Both raw accessors return the same BufferInMemory instance on every call, re-pointed at
		/// the current record.
		/// </summary>
		public override BufferInMemory NextRawKey()
		{
			keyBuffer.Reset(pair, 0, keyLength);
			return keyBuffer;
		}

		public override BufferInMemory NextRawValue()
		{
			valueBuffer.Reset(pair, keyLength, allLength - keyLength);
			return valueBuffer;
		}

		public override void Close()
		{
			if (this.reader != null)
				this.reader.Close();
			base.Close();
		}

		protected override void Initialize(int bufferSize)
		{
			base.Initialize(bufferSize);

			byte[] versionBuffer = new byte[SequenceFile.VERSION.Length];
			this.reader = new BinaryReader(base.buffer); 

			reader.Read(versionBuffer, 0, SequenceFile.VERSION.Length);

			// The first three header bytes must match VERSION; the fourth is the format version
			// and must equal VERSION_NUMBER.
			if (versionBuffer[0] != SequenceFile.VERSION[0] 
				|| versionBuffer[1] != SequenceFile.VERSION[1] 
				|| versionBuffer[2] != SequenceFile.VERSION[2])
			{
				throw new SequenceFileException(diskFile.ToString() + "is NOT a SequenceFile!");
			}

			byte version = versionBuffer[3];
			if (version != SequenceFile.VERSION_NUMBER)
			{
				throw new VersionMismatchException(SequenceFile.VERSION_NUMBER, version);
			}

			if (keyType != null && BuiltinTypeCache.IsBuiltinType(keyType))
			{
				this.keyConvertor = BuiltInTypeConverterFactory.GetTypeConverter(keyType);
			}
			
			if (valueType != null && BuiltinTypeCache.IsBuiltinType(valueType))
			{
				this.valueConvertor = BuiltInTypeConverterFactory.GetTypeConverter(valueType);
			}
			
			keyBuffer = new BufferInMemory();
			valueBuffer = new BufferInMemory();
			formatter = new BinaryFormatter(); 
		}
	}
}
