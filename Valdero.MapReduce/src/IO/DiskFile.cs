/*
 * Thin wrapper around one FileStream. Create makes or truncates the file, Open requires it to
 * exist, and Position, Length, Seek and Close act on that stream.
 */
#region Using directives
using System.IO;
#endregion

namespace Valdero.MapReduce.IO
{
	public class DiskFile
	{
		private string name;

		private FileStream fileStream;

		public DiskFile(string path)
		{
			this.name = path;
		}

		public bool Create()
		{
			fileStream = File.Open(name, FileMode.Create);
			return true;
		}

		public bool Exists()
		{
			return File.Exists(name);
		}

		public bool Open()
		{
			fileStream = File.Open(name, FileMode.Open);
			return true;
		}

		public void Close()
		{
			fileStream.Close();
		}

		public FileStream GetStream()
		{
			return fileStream;
		}

		/// <summary>
		/// Without an open stream, Position reports -1 and Length reports 0; Close and Seek need
		/// the stream open.
		/// </summary>
		public long Position()
		{
			if (fileStream != null)
				return fileStream.Position;

			return -1;
		}

		public long Length()
		{
			if (fileStream != null)
				return fileStream.Length;

			return 0;
		}

		public long Seek(long position)
		{
			return fileStream.Seek(position, SeekOrigin.Begin);
		}
	}
}
