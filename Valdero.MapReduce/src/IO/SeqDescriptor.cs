/*
 * Tracks one input file during a merge. It owns a SeqReader opened without key or value types, so
 * only the raw accessors apply, and keeps the raw key and value of the record read last. SeqMerger
 * orders descriptors by that key, calls NextRawKey to advance one, and reads the pair back through
 * GetRawKey and GetRawValue. Initialization must succeed before NextRawKey or SetStartPosition.
 */
#region Using directives

using Valdero.MapReduce.Common;
#endregion

namespace Valdero.MapReduce.IO
{
	public class SeqDescriptor
	{
		private string file;
		private BufferInMemory currentRawKey;
		private BufferInMemory currentRawValue;
		private SeqReader seqReader;
		
		public string FileName
		{
			get { return this.file; }
		}

		#region ctor
		public SeqDescriptor(string file)
		{
			this.file = file;
			this.currentRawKey = new BufferInMemory();
			this.currentRawValue = new BufferInMemory();
			this.seqReader = null;
		}
		#endregion

		public bool Initialization(int bufferSize)
		{
			bool success = true;
			try
			{
				seqReader = new SeqReader(file, bufferSize);
			}
			catch(SequenceFileException)
			{
				// A file rejected as a sequence file, including one with another version, yields
				// false instead of throwing.
				success = false;
			}
			return success;
		}

		public bool NextRawKey()
		{
			bool moreKey = seqReader.HaxNext();
			if (moreKey)
			{
				currentRawKey.Reset(seqReader.NextRawKey());
				currentRawValue.Reset(seqReader.NextRawValue());
				return true;
			}
			return false;
		}

		public BufferInMemory GetRawKey()
		{
			return currentRawKey;
		}

		public BufferInMemory GetRawValue()
		{
			return currentRawValue;
		}

		public void Close()
		{
			if (this.seqReader != null)
				this.seqReader.Close();
		}

		public long StreamLength()
		{
			if (this.seqReader != null)
				return this.seqReader.StreamLength();
			return 0;
		}

		public long SetStartPosition(long position)
		{
			return this.seqReader.Seek(position);
		}

		public long CurrentPosition()
		{
			if (seqReader != null)
				return seqReader.CurrentPosition();
			return 0;
		}
	}
}
