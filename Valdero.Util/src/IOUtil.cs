/*
 * Provides static helpers for whole-buffer stream and file I/O, BinaryFormatter serialization,
 * directory housekeeping and plain-text error reports. Failures in WriteToDisk, the single-buffer
 * Deserialize, the file read and write helpers and WriteStringToFile are caught and passed as
 * warnings to the static Logger, which only queues them. Callers of those methods get an empty
 * array, a null or nothing, not an exception. Error reports go from DumpErrorReport through a file
 * or a TextWriter into WriteException, which recurses through inner and nested exceptions.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;

namespace Valdero
{
	/// <summary> Helper class for basic IO operations. </summary>
	public static class IOUtil
	{
		/// <summary>
		/// 	<para>
		/// 		Reads the specified stream.
		/// 	</para>
		/// </summary>
		/// <param name="stream"> The stream. </param>
		/// <returns> Stream content. </returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays" )]
		public static byte[] Read(Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			// The result is sized from Length before any read, so the stream must report a length.
			// Bytes are read from the current position, and if fewer than Length arrive, the tail
			// of the array stays zero.
			byte[] outcome = new byte[stream.Length];

			// Disposing the BinaryReader also closes the caller's stream, so the stream cannot be
			// used after Read returns.
			using (BinaryReader reader = new BinaryReader(stream))
			{
				int bufferSize = 1024;

				// read next bytes only if there are any.
				byte[] buffer = null;
				long readBytes = 0;
				long totalBytes = reader.BaseStream.Length;

				// Reads 1024-byte chunks until Length bytes are copied or a chunk comes back
				// empty. For 2500 bytes the chunks are 1024, 1024 and 452, leaving readBytes at
				// 2500.
				while (readBytes < totalBytes)
				{
					buffer = reader.ReadBytes(bufferSize);
					if (buffer.Length == 0)
					{
						// read everything to end-of-stream
						break;
					}

					// dump next bytes in outcome
					buffer.CopyTo(outcome, readBytes);
					readBytes += buffer.Length;
				}
			}

			return outcome;
		}

		/// <summary>
		/// 	<para>
		/// 		Serializes the specified graph.
		/// 	</para>
		/// </summary>
		/// <param name="graph"> The graph. </param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays" )]
		public static byte[] Serialize(object graph)
		{
			if (graph == null)
			{
				throw new ArgumentNullException("graph");
			}

			// Every object reachable from the graph must be serializable, otherwise Serialize
			// throws to the caller.
			BinaryFormatter serializer = new BinaryFormatter();

			byte[] outcome = null;

			using (MemoryStream buffer = new MemoryStream())
			{
				// serialize graph straight to buffer
				serializer.Serialize(buffer, graph);

				// read buffer reading
				outcome = buffer.ToArray();
			}

			return outcome;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
		public static void WriteToDisk(string fileName, byte[] content)
		{
			// The null checks sit inside the try, so a null argument is logged as a warning like
			// any write failure and nothing is thrown.
			try
			{
				if (fileName == null)
				{
					throw new ArgumentNullException("fileName");
				}

				if (content == null)
				{
					throw new ArgumentNullException("content");
				}
			
				File.WriteAllBytes(fileName, content);
			}
			catch (Exception ex)
			{
				logger.Warn("IOUtil::WriteToDisk : Failed to write file to the disk due to " + ex.Message);
			}
		}

		
		/// <summary>
		/// 	<para>
		/// 		Deserializes the specified serialized object.
		/// 	</para>
		/// </summary>
		/// <param name="serializedObject"> The serialized object. </param>
		/// <returns> The deserialized object or null in case of exception. </returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
		public static object Deserialize(byte[] serializedObject)
		{
			// Returns null both for null input and for any failure while deserializing, so the
			// result alone does not tell the two apart.
			object outcome = null;

			if (serializedObject != null)
			{
				try
				{
					BinaryFormatter deserializer = new BinaryFormatter();
					// We need this always since we deserialize object received from another
					// apps (the scheduler) and it needs to use the dynamic type binder in
					// order to resolve dynamically loaded types on our part (loading from
					// //framework folder).
					deserializer.Binder = new DynamicTypeBinder();

					// deserialize from the serialized buffer
					using (MemoryStream buffer = new MemoryStream(serializedObject))
					{
						outcome = deserializer.Deserialize(buffer);
					}
				}
				catch (Exception ex)
				{
					logger.Warn("IOUtil::Deserialize : cannot deserialize byte stream due to " + ex.Message);
				}
			}

			return outcome;
		}
		
		
		/// <summary>
		/// 	<para>
		/// 		Returns a serializable exception that wraps the name of
		/// 		the exception and its error message.
		/// 	</para>
		/// </summary>
		/// <param name="error"> The 'not serializable' exception. </param>
		/// <returns> New instance of the serializable exception. </returns>
		public static Exception GetSerializableException(Exception error)
		{
			if (error == null)
			{
				throw new ArgumentNullException("error");
			}

			// A type marked serializable is returned as the same instance; any other exception is
			// wrapped.
			System.Type errorType = error.GetType();
			
			if (!errorType.IsSerializable)
			{
				SerializableException ex = new SerializableException(error);
				return ex;
			}
			else
			{
				return error;
			}
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
		public static object[] Deserialize( IList<byte[]> serialisedObjectList )
		{
			// A null list and an empty list both yield null, not an empty array. Otherwise there
			// is one slot per buffer in list order, so three buffers give a three-element array.
			object[] outcome = null;

			if( serialisedObjectList != null )
			{
				// One formatter and binder serve every buffer. This overload has no catch, so a
				// corrupt or null buffer throws out and no partial array is returned.
				BinaryFormatter deserializer = new BinaryFormatter();
				deserializer.Binder = new DynamicTypeBinder();
				int index = 0;
				if( serialisedObjectList.Count > 0 )
				{
					outcome = new object[serialisedObjectList.Count];
					foreach( byte[] serialisedObject in serialisedObjectList )
					{
						// deserialize from the serialized buffer
						using( MemoryStream buffer = new MemoryStream( serialisedObject ) )
						{
							// dump the deserialized object
							outcome[index] = deserializer.Deserialize( buffer );
							index++;
						}
					}
				}
			}
			return outcome;
		}

		public static string ReadBase64EncodedFromFile( string fileLocation )
		{
			// An unreadable file gives an empty array, which encodes to an empty string.
			byte[] fileContent = ReadByteArrayFromFile( fileLocation );
			Console.WriteLine( Convert.ToString( fileContent ) );
			return Convert.ToBase64String( fileContent );
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
		public static byte[] ReadByteArrayFromFile( string fileLocation )
		{
			// Starts empty so that any failure, logged below, returns a zero-length array instead
			// of null.
			byte[] byteArray = new byte[ 0 ];
			try
			{
				// FileShare.Read lets other readers open the file at the same time but blocks
				// writers while it is open.
				using( FileStream fileStream = new FileStream( fileLocation, FileMode.Open, FileAccess.Read, FileShare.Read ) )
				{
					int numBytes = ( int ) fileStream.Length;
					BinaryReader binaryReader = new BinaryReader( fileStream );
					byteArray = new byte[ numBytes ];
					binaryReader.Read( byteArray, 0, numBytes );
					binaryReader.Close();
					fileStream.Close();
				}
			}
			catch( Exception ex )
			{
				logger.Warn("IOUtil::ReadByteArrayFromFile : Failed to read content from file " + fileLocation + " due to " + ex.Message);
			}

			return byteArray;
		}
		
		public static void WriteBase64EncodedToFile( string fileLocation, string base64EncodedData )
		{
			// A malformed base64 string throws FormatException here, before the file is touched.
			// Write failures after that point are only logged.
			byte[] byteArray = Convert.FromBase64String(base64EncodedData);
			WriteByteArrayToFile( fileLocation, byteArray );
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
		public static void WriteByteArrayToFile( string fileLocation, byte[] byteArray, bool append )
		{
			try
			{
				// Create truncates an existing file and Append adds to its end; both create the
				// file if it is missing.
				FileMode fileMode = FileMode.Create;
				if( append )
				{
					fileMode = FileMode.Append;
				}
				
				using( Stream fileStream = new FileStream( fileLocation,fileMode ) )
				{
					BinaryWriter binaryWriter = new BinaryWriter( fileStream );
					// A null array fails here and, like any other write error, is only logged.
					binaryWriter.Write( byteArray, 0, byteArray.Length );
					binaryWriter.Close();
				}
			}
			catch ( Exception ex )
			{
				logger.Warn("IOUtil::WriteByteArrayToFile : Failed to write content to file " + fileLocation + " due to " + ex.Message);
			}
		}

		public static void WriteByteArrayToFile( string fileLocation, byte[] byteArray )
		{
			WriteByteArrayToFile( fileLocation, byteArray, false );
		}		
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1809:AvoidExcessiveLocals" )]
		public static void CopyTo( string srcDir, string destDir, bool overwrite )
		{
			// Each IOException restarts the whole copy after one second, and the third one is
			// rethrown. On a restart, files already copied are skipped when overwrite is false and
			// copied again when it is true.
			int attempts = 0;
			while( true )
			{
				try
				{
					// A missing source directory returns without copying or creating anything.
					// Only files directly inside it are copied, not subdirectories.
					if( Directory.Exists( srcDir ) )
					{
						string[] files = Directory.GetFiles(Path.GetFullPath( srcDir ) );
						foreach( string file in files )
						{
							// The destination is created only once there is at least one file to
							// copy.
							if( !Directory.Exists(destDir))
							{
								Directory.CreateDirectory(destDir);
							}
							string destFile = Path.Combine(destDir, Path.GetFileName(file));
							// With overwrite false, an existing destination file is left untouched
							// rather than letting CopyTo throw.
							if( !overwrite && File.Exists( destFile ) )
							{
								continue;
							}
							FileInfo fi = new FileInfo( file );
							fi.CopyTo(destFile, overwrite);
						}
					}
				}
				catch( IOException )
				{					
					// An I/O error that is still there at the third attempt is thrown.
					if( ++attempts == 3 )
					{
						throw;
					}
					Thread.Sleep( 1000 );
					continue;
				}
				break;
			}
		}

		public static void MoveTo( string srcDir, string destDir )
		{
			// Moves only top-level files, and the destination must already exist. A name already
			// present there makes MoveTo throw, and files moved before that stay moved.
			DirectoryInfo dir = new DirectoryInfo( srcDir );
			FileInfo[] files = dir.GetFiles();
			foreach( FileInfo file in files )
			{
				file.MoveTo( Path.Combine( destDir, file.Name ) );
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods" )]
		public static void CreateDirectory(params string[] dirs)
		{
			foreach( string path in dirs )
			{
				CreateDirectoryEx(path);
			}
		}
		
		private static  void CreateDirectoryEx( string path )
		{
			string directory = path;
			
			// If the specified directory starts with a ~/ and the
			// platform is Unix then we substitute "~" with HOME
			// environment variable
			if( path.StartsWith("~/") && Util.IsUnix() )
			{
				string homeFolder = Environment.GetEnvironmentVariable("HOME");
				directory = Path.Combine(homeFolder, path.Substring(2));
			}
			
			// verify the existance of the directory and create 
			// it if it does not exist.
			if( !Directory.Exists( directory ))
			{
				Directory.CreateDirectory( directory );
			}
		}		

		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
		public static void CreateDirectory( string path, bool overwrite )
		{
			// An existing directory is kept unless overwrite is true. In that case it is deleted
			// with its contents and recreated empty.
			if( Directory.Exists( path ) )
			{
				if( overwrite )
				{
					// Delete before re-creating				
					Directory.Delete( path, recursive: true );
					
					// add some timeout to wait for deletion
					int threadSleep = 30000; // 30 secs
					int elapsed = 0;
					// Polls every 200 ms for up to 30000 ms (150 polls) until the deletion is
					// visible, then creates the directory whether or not the wait ran out.
					while( Directory.Exists( path ) && elapsed < threadSleep )
					{
						Thread.Sleep( 200 );
						elapsed += 200;
					}

					Directory.CreateDirectory( path );
				}
			}
			else
			{
				Directory.CreateDirectory( path );
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
		public static bool DeleteFile( string path )
		{
			// Returns false only when no file is found; errors from File.Delete reach the caller.
			if( File.Exists( path ) )
			{
				File.Delete( path );
				return true;
			}
			return false;		
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods" )]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
		public static string MakeCanonical( string source, char substitute )
		{
			if( source == null )
			{
				throw new ArgumentNullException( "source", "Candidate directory name cannot be null" );
			}
				
			string result = source;
			char[] invalidPath = Path.GetInvalidPathChars();
			
			for( int index = 0; index < invalidPath.Length; index++ )
			{
				// The invalid set depends on the platform. For example, with '_' as substitute on
				// a platform whose list contains '|', "a|b" becomes "a_b". A substitute that is
				// itself in the list throws instead.
				if( invalidPath[index] == substitute )
				{
					throw new ArgumentException( "Substitute is an illegal path char.", "substitute" );
				}
				
				result = result.Replace( invalidPath[index], substitute );
			}
			
			return result;
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods" )]
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
		public static bool ContainsFiles( string dir )
		{
			// Counts only files directly in dir. A directory holding only subdirectories returns
			// false, and a missing one throws.
			var di = new DirectoryInfo( dir );
			var fileInfoList = di.GetFiles();
			return fileInfoList.Length != 0;
		}
		
		
		public static void WriteStringToFile( string fileLocation, string stringContent, bool append )
		{
			try
			{
				// ASCII encoding turns any non-ASCII character into '?'. A null string fails in
				// GetBytes and is logged here, while write failures are already logged inside
				// WriteByteArrayToFile.
				WriteByteArrayToFile(fileLocation, new System.Text.ASCIIEncoding().GetBytes(stringContent), append );
			}
			catch (Exception ex)
			{
				logger.Warn("IOUtil::WriteStringToFile : Failed to write the content to file : " + fileLocation + " due to " + ex.Message);
			}
		}
		
		
		public static void DumpErrorReport( Exception ex, string header )
		{
			// The name is built from the current time to the second, so File.CreateText replaces a
			// report written earlier in the same second.
			string logFile = GetErrorLogFileName( DateTime.Now );
			string path = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, logFile );
			DumpErrorReport( path, ex, header);
		}
		
		public static string GetErrorLogFileName( DateTime now )
		{
			// Components are not zero-padded, so a time of 9:05:07 yields "9-5-7" after the
			// underscore.
			string name = string.Format( "error.{0}-{1}-{2}_{3}-{4}-{5}.log", now.Year,
			                            now.Month, now.Day,
			                            now.Hour, now.Minute, now.Second );
			
			return name;
		}
		
		public static string GetErrorLogFileName()
		{
			string name = GetErrorLogFileName( DateTime.Now );
			return name;
		}

		public static void DumpErrorReport( string path, Exception ex, string header )
		{
            // CreateText creates or truncates the file at path.
            using (StreamWriter writer = File.CreateText(path))
            {
            	// this way we are sure the report is flushed to object and stream is closed.
            	DumpErrorReport( writer, ex, header );
                writer.Flush();
                writer.Close();
            }
		}
		
		public static void DumpErrorReport( TextWriter writer, Exception ex, string header )
		{
			int tab = 0;

			writer.WriteLine( header );
			writer.WriteLine( "Date: {0}", DateTime.Now );
			writer.WriteLine();
			writer.WriteLine("Unhandled exception during execution.");
			writer.WriteLine();
			writer.WriteLine( "== START DUMP ==" );
			writer.WriteLine();
			WriteException( writer, tab, ex );
			writer.WriteLine();
			writer.WriteLine( "== END DUMP ==" );
		}
		
		public static void WriteException( TextWriter writer, int tab, Exception ex )
		{
			// Lines of this exception get tab tab characters as prefix. An inner exception is
			// written one level deeper, before this exception's Data entries.
			string prefix = new string('\t', tab);
			writer.WriteLine( "{0}Exception Details:", prefix );
			writer.WriteLine( "{0}- Message: {1}", prefix, ex.Message );
			writer.WriteLine( "{0}- Type: {1}", prefix, ex.GetType().FullName );
			writer.WriteLine( "{0}- Source: {1}", prefix, ex.Source );
			writer.WriteLine( "{0}- TargetSite: {1}", prefix, ex.TargetSite );
			writer.WriteLine( "{0}- StackTrace: {1}", prefix, ex.StackTrace );

			if( ex.InnerException != null )
			{
				writer.WriteLine( "{0}- Inner Exception: <details follow>", prefix );
				// recurse into inner exception
				WriteException( writer, ++tab, ex.InnerException );
			}
			int count = ex.Data.Count;
			writer.WriteLine("{0} - Data: {1} Elements", prefix, count);
			foreach (object key in ex.Data.Keys)
			{
				writer.WriteLine("{0}\t + [Key: {1}, Value:{2}]", prefix, key, ex.Data[key]);
			}
			
			// Exceptions held by a CompositeException are listed after Data, each written
			// recursively one tab deeper.
			CompositeException comExcp = ex as CompositeException;
			
			if(comExcp != null && comExcp.Exceptions.Count > 0)
			{
				// list innerExceptions
				writer.WriteLine( "{0} - Nested Exceptions:", prefix );
				foreach(Exception innerEx in comExcp.Exceptions)
				{
					WriteException(writer, tab + 1, innerEx );
				}
			}			
		}

		/// <summary> 
		/// 	Logger used internally
		/// </summary>
		private static readonly Logger logger = new Logger();
	}

}
