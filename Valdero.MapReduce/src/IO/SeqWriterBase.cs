/*
 * Common base of the sequence writers: it creates or truncates the file through DiskFile, wraps
 * its FileStream in a BufferedStream and leaves the record layout to subclasses. As in
 * SeqReaderBase, the constructor calls the virtual Initialize, so subclass writers are built
 * there.
 */
using System;
using System.IO;

namespace Valdero.MapReduce.IO
{
	public abstract class SeqWriterBase
	{
		protected DiskFile diskFile;
		protected BufferedStream buffer;

		#region ctor
		public SeqWriterBase(string file)
			: this(file, SequenceFile.DefaultBufferSize)
		{
		}

		public SeqWriterBase(string file, int bufferSize)
		{
			diskFile = new DiskFile(file);
			
			if (diskFile.Create())
			{
				Initialize(bufferSize);
			}
			else
			{
				throw new SequenceFileException("Cannot create sequence file: " + file);			
			}
		}
		#endregion

		public abstract void Append(Object key, Object value);

		public abstract void AppendRaw(byte[] key, byte[] value);

		public abstract void AppendRaw(byte[] key, int keyPos, int keyLen, byte[] value, int valuePos, int valueLen);

		public long Length()
		{
			if (buffer != null)
				return buffer.Length;
			return 0;
		}

		public virtual long FileLength()
		{
			return diskFile.Length();
		}

		public virtual void Close()
		{
			// Pending bytes are flushed only while the buffer still accepts writes, and the buffer
			// closes before the file.
			if (buffer != null)
			{
				if (buffer.CanWrite)
					buffer.Flush();
				buffer.Close();
			}
		
			if (diskFile != null)
				diskFile.Close();
		}

		protected virtual void Initialize(int bufferSize)
		{
			// A bufferSize of zero or less falls back to SequenceFile.DefaultBufferSize.
			if (bufferSize <= 0)
				this.buffer = new BufferedStream(this.diskFile.GetStream(), SequenceFile.DefaultBufferSize);
			else
				this.buffer = new BufferedStream(this.diskFile.GetStream(), bufferSize);
		}
	}
}
