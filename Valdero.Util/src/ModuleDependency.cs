/*
 * Describes an assembly as its full name, a file name and its raw bytes, so that it can be
 * serialized and sent elsewhere. Both constructors go through SetValues, which rejects null or
 * blank names and null or empty content, so every instance holds all three. Equality and hash code
 * use only the file name.
 */
using System;
using System.Reflection;
using System.IO;

namespace Valdero
{
	/// <summary>
	/// 	<para>
	/// 		Represents a dependency that can be loaded by an Valdero node
	/// 		as a result of a remote loading of another module.
	/// 	</para>
	/// </summary>
	[Serializable]
	public class ModuleDependency
	{
		#region Private members

		private string assemblyFullName;
		private string fileName;
		private byte[] assemblyContent = null;
		#endregion

		#region Public properties
		
		public string AssemblyFullName
		{
			get
			{
				return assemblyFullName;
			}
		}
		
		public string FileName
		{
			get
			{
				return fileName;
			}
		}
		#endregion
		
		/// <summary>
		/// 	<para>
		/// 		Initializes a new instance of the
		/// 		<see cref="ModuleDependency" />
		/// 		 class.
		/// 	</para>
		/// </summary>
		/// <param name="module"> The module. </param>
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods" )]
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Reliability", "CA2000:Dispose objects before losing scope" )]
		public ModuleDependency( System.Reflection.Module module )
		{
			if( module == null )
			{
				throw new ArgumentNullException( "module" );
			}
			
			Assembly assembly = module.Assembly;
			byte[] content = null;

            // GetFiles yields one stream per file of the assembly. content is replaced on each
            // pass, so it ends up with the bytes of the last stream, and IOUtil.Read closes each
            // stream it reads.
            foreach (FileStream fs in assembly.GetFiles())
            {
                content = IOUtil.Read(fs);
            }
            // An assembly with no location gives an empty file name, which SetValues rejects with
            // ArgumentException.
            SetValues(assembly.FullName, System.IO.Path.GetFileName(assembly.Location), content);
		}
		
		public ModuleDependency( string assemblyFullName, string fileName, byte[] assemblyContent )
		{
			SetValues( assemblyFullName, fileName, assemblyContent );
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA2201:DoNotRaiseReservedExceptions" )]
		void SetValues( string assemblyFullName, string fileName, byte[] assemblyContent )
		{
			if( assemblyFullName == null )
			{
				throw new ArgumentNullException( "assemblyFullName" );
			}
			
			// Whitespace-only names count as empty; for example, "  " trims to length 0 and
			// throws.
			if( assemblyFullName.Trim().Length == 0 )
			{
				throw new ArgumentException( "assemblyFullName cannot be empty", "assemblyFullName" );
			}
			
			if( fileName == null )
			{
				throw new ArgumentNullException( "fileName" );
			}
			
			if( fileName.Trim().Length == 0 )
			{
				throw new ArgumentException( "fileName cannot be empty", "fileName" );
			}
			
			if( assemblyContent == null )
			{
				throw new ArgumentNullException( "assemblyContent" );
			}
			
			if( assemblyContent.Length == 0 )
			{
				throw new ArgumentException( "assemblyContent cannot be empty", "assemblyContent" );
			}
			
			this.assemblyFullName = assemblyFullName;
			this.fileName = fileName;
			this.assemblyContent = assemblyContent;
		}
		
		public byte[] GetAssemblyContent()
		{
			// Returns the stored array itself, so changes by the caller show up in this instance.
			return assemblyContent;
		}
		
		/// <summary>
		/// Two dependencies with the same FileName are equal even when their assembly names or
		/// bytes differ. The comparison is ordinal and case-sensitive.
		/// </summary>
		public override bool Equals( object obj )
		{
			bool mod = false;
			
			if( obj != null && obj is ModuleDependency )
			{
				ModuleDependency other = obj as ModuleDependency;
				
				if( other != null )
				{
					if( other.FileName == this.FileName )
					{
						mod = true;
					}
				}
			}
			
			return mod;
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Usage", "CA2303:Do not pass literals as localized parameters" )]
		public override int GetHashCode()
		{
			// Hashing FileName alone matches Equals, so equal instances land in the same hash
			// bucket.
			return FileName.GetHashCode();
		}
	}
}
