/*
 * Presents a text file as records whose key is a line's starting byte offset (long) and whose
 * value is the line without its separator. The default separator uses StreamReader.ReadLine. Any
 * other NewLine switches to CustomReadLine, which scans a 512-character buffer and holds back
 * trailing characters that might begin a separator split across two reads.
 */
using System;
using System.IO;
using System.Text;
using Valdero.MapReduce.Common;

namespace Valdero.MapReduce.IO
{
	public class TextSeqReader: SeqReaderBase
	{
		private StreamReader reader;
		private ReadLine DoReadLine;

		private char[] textBuffer;
		/// <summary>
		/// textPointer is the next unscanned index, textEnd is the end of the characters read, and
		/// cache counts the characters held back just before textPointer.
		/// </summary>
		private int textPointer;
		private int cache;
		private int textEnd;

		private string line;
		private long pointer;

		public string NewLine
		{
			get
			{
				return newLine;
			}
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new InvalidOperationException("New line cannot be null or empty");
				}

				if (newLine != value)
				{
					newLine = value;
					UpdateLineReader();
				}
			}
		}
		private string newLine = Environment.NewLine;

		#region ctor
		public TextSeqReader(string file)
			: base(file, typeof(long), typeof(string))
		{
		}

		public TextSeqReader(string file, int bufferSize)
			: base(file, typeof(long), typeof(string), bufferSize)
		{
		}
		#endregion

		/// <summary>
		/// For example, with separator "\n" and UTF-8 text read from the start, lines "ab" and
		/// "cde" get keys 0 and 3.
		/// </summary>
		public override bool HaxNext()
		{
			// A key is the line's byte offset. The reader reads the stream ahead, so the offset
			// counts on from the previous line and its separator.
			pointer = line == null ? CurrentPosition() : pointer + reader.CurrentEncoding.GetByteCount(line + newLine);
			line = DoReadLine();
			return line != null;
		}

		public override object NextKey()
		{
			return pointer;
		}
		
		public override object NextValue()
		{
			return line;
		}

		/// <summary>
		/// Raw keys are the 8 BitConverter bytes of the offset, and raw values are the UTF-8 bytes
		/// of the line whatever the file's encoding; each call builds new buffers.
		/// </summary>
		public override BufferInMemory NextRawKey()
		{
			byte[] k = BitConverter.GetBytes(pointer);
			BufferInMemory bm = new BufferInMemory();
			bm.Reset(k, 0, k.Length);
			return bm;
		}
		
		public override BufferInMemory NextRawValue()
		{
			byte[] k = Encoding.UTF8.GetBytes(line);
			BufferInMemory bm = new BufferInMemory();
			bm.Reset(k, 0, k.Length);
			return bm;
		}

		public override void Close()
		{
			if (reader != null)
				reader.Close();
			base.Close();
		}

		protected override void Initialize(int bufferSize)
		{
			base.Initialize(bufferSize);

			reader = new StreamReader(this.buffer);
			line = null;
			pointer = -1;
			UpdateLineReader();
		}

		private void UpdateLineReader()
		{
			if (newLine == Environment.NewLine)
			{
				this.DoReadLine = reader.ReadLine;
				textBuffer = null;
			}
			else
			{
				DoReadLine = CustomReadLine;
				textPointer = 0;
				cache = 0;
				textEnd = 0;
				textBuffer = new char[512];
			}
		}

		private string CustomReadLine()
		{
			StringBuilder sb = new StringBuilder();
			bool fin = false;

			while (!fin)
			{
				int buffLeft = textBuffer.Length - textPointer;
				if (buffLeft == 0)
				{
					// When the buffer is full, the held-back characters move to the front of a new
					// buffer and scanning continues after them.
					if (cache == 0)
					{
						textPointer = 0;
					}
					else
					{
						char[] newBuffer = new char[512];
						Array.Copy(textBuffer, textPointer - cache, newBuffer, 0, buffLeft + cache);
						textPointer = cache;
						textBuffer = newBuffer;
					}
					textEnd = textPointer;
					buffLeft = textBuffer.Length - textPointer;
				}

				int rd = textEnd - textPointer;
				if (rd == 0)
				{
					rd = reader.Read(textBuffer, textPointer, buffLeft);
					textEnd = textPointer + rd;
				}
				if (rd > 0)
				{
					int nl = SearchNewLine(this.textBuffer, this.textPointer - cache, rd + cache);
					if (nl != -1)
					{
						sb.Append(textBuffer, this.textPointer - cache, nl);
						
						textPointer += nl - cache + newLine.Length;
						cache = 0;
						fin = true;
					}
					else
					{
						// Without a match, all but the last separator-length-minus-one characters
						// go into the line. For example, with separator "||", a read of "ab|"
						// appends "ab" and holds back "|". The next read of "|cd" then matches at
						// offset 0, so the line is "ab" and textPointer lands on c.
						int copyLen = Math.Max(rd + cache - newLine.Length + 1, 0);
						sb.Append(textBuffer, textPointer - cache, copyLen);

						textPointer += rd;
						cache += rd - copyLen;
					}
				}
				else
				{
					if (reader.EndOfStream)
					{
						// The characters kept back in case they began a separator end the last line.
						sb.Append(textBuffer, textPointer - cache, cache);
						cache = 0;
						break;
					}
				}

			}

			// An empty line between separators returns an empty string; null means the input ended
			// with nothing left.
			string ret = sb.Length == 0 && !fin ? null : sb.ToString();
			return ret;
		}

		/// <summary>
		/// Returns the offset from start where the matched separator begins, or -1; for example,
		/// "x||y" with separator "||" gives 1.
		/// </summary>
		private int SearchNewLine(char[] lineBuffer, int start, int count)
		{
			if (count < newLine.Length)
				return -1;

			int where = -1;

			int status = 0;
			
			for (int i = start, j=0; i < start + count; i++)
				{
					switch (status)
					{
						case 0:
							if (lineBuffer[i] == newLine[j])
							{
								j++;
								status = 1;
							}
							break;
						case 1:
							if (lineBuffer[i] == newLine[j])
							{
								j++;
								if (j == newLine.Length)
								{
									where = i - j + 1 - start;
									return where;
								}
							}
							else
							{
								status = 0;
								j = 0;
							}
							break;
					}
				}

			return where;
		}
	
		delegate string ReadLine();
	}
}
