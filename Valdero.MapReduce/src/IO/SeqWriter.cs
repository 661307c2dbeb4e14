/*
 * Writes the binary format that SeqReader reads. Initialize writes the VERSION header, then each
 * Append or AppendRaw adds a record: a 32-bit total length, a 32-bit key length, the key bytes and
 * the value bytes. Close flushes the writer and its stream before the base closes the buffer and
 * the file.
 */
#region Using directives
using System;
using System.IO;
using Valdero.MapReduce.Common;
using System.Runtime.Serialization.Formatters.Binary;
#endregion

namespace Valdero.MapReduce.IO
{
	public class SeqWriter :SeqWriterBase
	{
		
		
		private BinaryWriter writer;

		#region ctor
		public SeqWriter(string file): this(file, SequenceFile.DefaultBufferSize)
		{
			
		}
		#endregion

		private BuiltInTypeConverterFactory.TypeToByteArrayConverter keyConvertor = null;
		private BuiltInTypeConverterFactory.TypeToByteArrayConverter valueConvertor = null;

		public SeqWriter(string file, int bufferSize): base(file, bufferSize)
		{
		}
		
		public override void Append(Object key, Object value)
		{
			byte[] keyBytes = null;
			byte[] valueBytes = null;

			if (key  is IPersistent)
			{
				MemoryStream ms = new MemoryStream();
				BinaryFormatter bf=new BinaryFormatter();
				bf.Serialize(ms, key);
				keyBytes = ms.ToArray();
			}
			else
			{
				// The converter is chosen from the first non-IPersistent key and reused for every
				// later one, so those keys need that same type; values follow the same rule.
				if (this.keyConvertor == null)
				{
					if (BuiltinTypeCache.IsBuiltinType(key.GetType()))
						this.keyConvertor = BuiltInTypeConverterFactory.GetByteConverter(key.GetType());
				}

				keyBytes = this.keyConvertor(key);
			}

			if (value  is IPersistent)
			{
				MemoryStream ms = new MemoryStream();
				BinaryFormatter bf=new BinaryFormatter();
				bf.Serialize(ms, value);
				valueBytes = ms.ToArray();
			}
			else
			{	
				if (this.valueConvertor == null)
				{
					if (BuiltinTypeCache.IsBuiltinType(value.GetType()))
						this.valueConvertor = BuiltInTypeConverterFactory.GetByteConverter(value.GetType());
				}
				valueBytes = this.valueConvertor(value);
			}

			// For example, a 4-byte key and an 8-byte value write 12, then 4, then 12 bytes of
			// data, 20 bytes in all.
			int length = keyBytes.Length + valueBytes.Length;

			writer.Write(length);
			writer.Write(keyBytes.Length);
			writer.Write(keyBytes, 0, keyBytes.Length);
			writer.Write(valueBytes, 0, valueBytes.Length);
		}

		/// <summary>
		/// Raw forms write the bytes as given, so they must already be in the encoding the reader
		/// will decode.
		/// </summary>
		public override void AppendRaw(byte[] key, byte[] value)
		{
			writer.Write(key.Length + value.Length);
			writer.Write(key.Length);
			writer.Write(key, 0, key.Length);
			writer.Write(value, 0, value.Length);
		}

		public override void AppendRaw(byte[] key, int keyPos, int keyLen, byte[] value, int valuePos, int valueLen)
		{
			writer.Write(keyLen + valueLen);
			writer.Write(keyLen);
			writer.Write(key, keyPos, keyLen);
			writer.Write(value, valuePos, valueLen);
		}

		public override void Close()
		{
			if (this.writer != null)
			{
				this.writer.Flush();
				this.writer.BaseStream.Flush();
				this.writer.Close();
			}
			base.Close();
		}

		protected override void Initialize(int bufferSize)
		{
			base.Initialize(bufferSize);

			this.writer = new BinaryWriter(this.buffer);
			writer.Write(SequenceFile.VERSION, 0, SequenceFile.VERSION.Length);
		}
	}
}
