/*
 * Opens one map input file and hands out its records as MapEntry objects. Initialize picks a
 * TextSeqReader when the job context sets the input format to text, and otherwise a binary
 * SeqReader with the given key and value types. Initialize must run before enumerating, seeking or
 * closing. Every enumerator this class returns reads through the same reader, so two enumerators
 * advance one shared position.
 */
#region Using directives
using System;
using System.Collections;
using System.Collections.Generic;

using Valdero;
using Valdero.MapReduce.IO;
#endregion

namespace Valdero.MapReduce.Executor
{
	public class MapStream :  IEnumerable<MapEntry>
	{
		private string inputFile;
		private SeqReaderBase seqReader;
		private Exception error;
		private Type keyType;
		private Type valueType;

		public SeqReaderBase Reader
		{
			get { return seqReader; } 
		}

		public Exception Error
		{
			get { return error ; }
		}

		public MapStream(string inputFile, Type keyType, Type valueType)
		{
			this.inputFile= inputFile;
			this.keyType = keyType;
			this.valueType = valueType;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="context">job-framework-defined, it may be null</param>
		/// <returns></returns>
		public bool Initialize(PropertyGroup context)
		{
			bool textFormat = false;
			// A missing or unreadable context setting leaves the binary format in place.
			try
			{
				if (context != null)
				{
					string format = context["Input.Format"];
					textFormat = format == "text";
				}
			}
			catch(Exception)
			{
			}

			bool r = true;
			// Only sequence-file errors become a false result with Error set; other exceptions,
			// such as a missing file, propagate.
			try
			{
				if (textFormat)
				{
					string newLine = null;
					try
					{
						newLine = context["Input.NewLine"];
					}
					catch(Exception)
					{
					}

					TextSeqReader textReader = new TextSeqReader(inputFile);
					if (!string.IsNullOrEmpty(newLine))
						textReader.NewLine = newLine;
					seqReader = textReader;
				}
				else
				{
					seqReader = new SeqReader(inputFile, keyType, valueType);
				}
			}
			catch(SequenceFileException e)
			{
				this.error = e;
				r = false;
			}
			return r;
		}

		/// <summary>
		/// Before Initialize, Position reports -1 and Length reports 0.
		/// </summary>
		public long Position()
		{
			if (seqReader != null)
				return seqReader.CurrentPosition();
			return -1;
		}

		public long Length()
		{
			if (seqReader != null)
				return seqReader.StreamLength();
			return 0;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new MapStreamEnumerator(this);
		}

		public long SetStartPosition(long position)
		{
			return this.seqReader.Seek(position);
		}

		public void Close()
		{
			if (seqReader != null)
				this.seqReader.Close();	
		}

		#region IEnumerable Members

		public IEnumerator<MapEntry> GetEnumerator()
		{
			return new MapStreamEnumerator(this);
		}

		#endregion
	}
}
