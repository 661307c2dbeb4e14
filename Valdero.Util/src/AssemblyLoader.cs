/*
 * Loads assemblies from files by name and caches each one per loader instance, keyed by the exact
 * name string passed in. The file is searched for in the application base directory, then in each
 * entry of the private relative search path, and finally in the directory of the core library.
 * Each location tries .dll before .exe. A lock on the cache dictionary serializes concurrent
 * loads.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

namespace Valdero
{
    public class AssemblyLoader
    {
        private static Logger logger;
        /// <summary>
        /// Directory holding the assembly that defines string, used as the last probing location.
        /// </summary>
        private static string gacRoot;

        private IDictionary<string, Assembly> loaded;

        private const string LibExtension = ".dll";       
        private const string ExeExtension = ".exe";

        static AssemblyLoader()
        {
            logger = new Logger();
            Type type = typeof(string);
            Assembly asm = type.Assembly;
            string gac = asm.Location;
            gacRoot = Path.GetDirectoryName(gac);
        }

        public AssemblyLoader()
        {
            loaded = new Dictionary<string, Assembly>();
        }

        public Assembly LoadAssembly(string asmName)
        {
            lock (loaded)
            {
                Assembly asmref = null;
                if (loaded.ContainsKey(asmName))
                {
                    asmref = loaded[asmName];
                }
                else
                {
                    string fullpath = GetLoadPath(asmName);
                    // If no file was found, the path is null and the exception from LoadFrom
                    // propagates; nothing is cached for that name.
                    asmref = Assembly.LoadFrom(fullpath);
                    if (asmref != null)
                    {
                        loaded.Add(asmName, asmref);
                    }
                }
                return asmref;
            }
        }

        public string GetLoadPath(string asmName)
        {
            string lookuppath = AppDomain.CurrentDomain.BaseDirectory;
            int index = asmName.IndexOf(',');

            if (index > 0)
            {
                //strip the version & other partians; only the name to be looked up
                asmName = asmName.Substring(0, index).Trim();
            }

            string filepath = LookupFile(lookuppath, asmName);
            if (filepath != null)
            {
                return filepath;
            }

            if (!string.IsNullOrEmpty(AppDomain.CurrentDomain.RelativeSearchPath))
            {
                // Entries are separated by semicolons and are relative to the base directory, so
                // each one is combined with lookuppath.
                string[] subpaths = AppDomain.CurrentDomain.RelativeSearchPath.Split(new char[] {';'},
                                                                                     StringSplitOptions.
                                                                                         RemoveEmptyEntries);
                if (subpaths.Length > 0)
                {
                    for (int i = 0; i < subpaths.Length; i++)
                    {
                        filepath = LookupFile(Path.Combine(lookuppath, subpaths[i]), asmName);
                        if (filepath != null)
                        {
                            return filepath;
                        }
                    }
                }
            }

            filepath = LookupFile(gacRoot, asmName);
            // Null here means none of the probed locations held the file.
            return filepath;
        }

        private string LookupFile(string dir, string asmName)
        {
            // For asmName "Foo", this probes dir/Foo.dll and then dir/Foo.exe.
            string filepath = asmName + LibExtension;
            filepath = Path.Combine(dir, filepath);
            logger.Debug("AssemblyLoader: Probing: {0}", filepath);

            if (File.Exists(filepath))
            {
                return filepath;
            }

            filepath = asmName + ExeExtension;
            filepath = Path.Combine(dir, filepath);
            logger.Debug("AssemblyLoader: Probing: {0}", filepath);
            if (File.Exists(filepath))
            {
                return filepath;
            }

            return null;
        }
    }
}
