/*
 * Common base of the sequence readers: it opens the file through DiskFile, wraps its FileStream in
 * a BufferedStream and leaves parsing to subclasses. The constructor calls the virtual Initialize,
 * so a subclass override runs before the subclass constructor body and must set up its own state
 * there.
 */
using System;
using System.IO;

using Valdero.MapReduce.Common;

namespace Valdero.MapReduce.IO
{
	public abstract class SeqReaderBase
	{
		protected DiskFile diskFile;
		protected BufferedStream buffer;
		protected Type keyType;
		protected Type valueType;

		public Type KeyType
		{
			get{ return keyType;}
		}

		public Type ValueType
		{
			get { return valueType;}
		}

		public SeqReaderBase(string file, Type keyType, Type valueType)
			:this(file, keyType, valueType, SequenceFile.DefaultBufferSize)
		{}

		public SeqReaderBase(string file, Type keyType, Type valueType, int bufferSize)
		{
			this.keyType = keyType;
			this.valueType = valueType;
			this.diskFile = new DiskFile(file);
			if (diskFile.Open())
			{
				Initialize(bufferSize);
			}
			else
			{
				throw new SequenceFileException("Cannot open sequence file: " + file);
			}
		}

		public long CurrentPosition()
		{
			return buffer.Position;
		}

		public long StreamLength()
		{
			return diskFile.Length();
		}

		public long Seek(long position)
		{
			// A position of zero or less does not move the stream and only reports the current
			// position. A positive position counts bytes from the file start, header included, and
			// must land on a record boundary for SeqReader to stay aligned.
			if (position > 0)
			{
				return buffer.Seek(position, SeekOrigin.Begin);
			}
			else
			{
				return CurrentPosition();
			}
		}

		public abstract bool HaxNext();

		public abstract object NextKey();
		
		public abstract object NextValue();

		public abstract BufferInMemory NextRawKey();
		
		public abstract BufferInMemory NextRawValue();

		public virtual void Close()
		{
			if (buffer != null)
				buffer.Close();
			if (diskFile != null)
				diskFile.Close();
		}

		protected virtual void Initialize(int bufferSize)
		{
			if (bufferSize <= 0)
				buffer = new BufferedStream(this.diskFile.GetStream(), SequenceFile.DefaultBufferSize);
			else
				buffer = new BufferedStream(this.diskFile.GetStream(), bufferSize);
		}
	}
}
