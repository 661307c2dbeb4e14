using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;

namespace Valdero
{
    public static class ReflectionUtil
    {
        public static IList<ModuleDependency> FilterDependencies(IList<ModuleDependency> source)
        {
            Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            IList<ModuleDependency> filtered = new List<ModuleDependency>();

            foreach(ModuleDependency dep in source)
            {
                bool isInstalled = false;
                // Contains uses ModuleDependency equality. Repeated entries in the source are kept
                // once in the result.
                if (!filtered.Contains(dep))
                {
                    foreach (Assembly a in loadedAssemblies)
                    {
                        // Only an exact full-name match counts as installed. Another version or
                        // culture of the same name does not.
                        if (dep.AssemblyFullName == a.FullName)
                        {
                            isInstalled = true;
                            break;
                        }
                    }

                    if (!isInstalled)
                    {
                        filtered.Add(dep);
                    }
                }
            }

            return filtered;
        }

        /// <summary>
        /// Stores the assembly contents for the given list of dependencies.
        /// Use this method when it is important to deploy the dependencies with their specified file name.
        /// Otherwise, use LoadDependencies method.
        /// </summary>
        /// <param name="domainBase">Base directory to store into; the current AppDomain base directory if null</param>
        /// <param name="dependencies">List of dependencies to store</param>
        /// <param name="bOverride">True if you want to override already present files</param>
        /// <param name="bSkipFail">True if you want to skip eventual write operation failures <i>(NOT SUGGESTED)</i></param>
        public static void StoreDependencies(string domainBase, IList<ModuleDependency> dependencies, bool bOverride, bool bSkipFail)
        {
            // A null base means the directory of the running application domain. An empty string
            // is passed to Path.Combine unchanged.
            string baseDir = domainBase == null ? AppDomain.CurrentDomain.BaseDirectory : domainBase;

            foreach (ModuleDependency dep in dependencies)
            {
                string fullFilePath = Path.Combine(baseDir, dep.FileName);
                // Rejects file names that resolve outside the base directory. For example,
                // "..\x.dll" or an absolute path fails the check. Rejected names are logged, then
                // thrown or skipped according to bSkipFail.
                if (!IsWithinDirectory(baseDir, fullFilePath))
                {
                    ArgumentException e = new ArgumentException("The dependency file name does not resolve to a location inside the base directory: " + dep.FileName, "dependencies");
                    logger.Error("ReflectionUtil: Could not write to disk: " + dep.FileName, e);
                    if (!bSkipFail)
                    {
                        throw e;
                    }
                    continue;
                }
                // The non-short-circuit | evaluates both sides. The block runs when the file is
                // absent or when overwriting is requested.
                if (!File.Exists(fullFilePath) | bOverride)
                {
                    // If an assembly with this identity is already loaded in the process, its file
                    // is left untouched.
                    Assembly reMappedAssembly = ReMapAssembly(dep.AssemblyFullName);
                    if (reMappedAssembly == null)
                    {
                        try
                        {
                            if (!File.Exists(fullFilePath) || bOverride)
                            {
                                IOUtil.WriteByteArrayToFile(fullFilePath, dep.GetAssemblyContent(), false);
                            }
                        }
                        catch (Exception e)
                        {
                            logger.Error("ReflectionUtil: Could not write to disk: " + dep.FileName, e);
                            if (!bSkipFail)
                            {
                                throw e;
                            }
                        }
                    }
                    else if(bOverride)
                    {
                        logger.Warn("ReflectionUtil: Cannot overwrite dependency: " + dep.FileName + " because an assembly with the same name is already loaded in the process.");
                    }
                }
            }
        }

        public static void StoreDependencies(IList<ModuleDependency> dependencies, bool bOverride, bool bSkipFail)
        {
            StoreDependencies(null, dependencies, bOverride, bSkipFail);
        }

        private static bool IsWithinDirectory(string baseDir, string path)
        {
            // The root gets a trailing separator so that a sibling with a shared prefix does not
            // pass. For example, with base "C:\app", the path "C:\app2\x.dll" does not start with
            // "C:\app\".
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            // Ordinal and case-insensitive, as Windows paths are. The length test rejects the base
            // directory itself.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) && full.Length > root.Length;
        }

        /// <summary>
        /// Load a list of ModuleDependencies within the current AppDomain
        /// </summary>
        /// <param name="dependencies">The list of dependencies</param>
        public static void LoadDependencies(IList<ModuleDependency> dependencies)
        {
            // isNew is reset at the end of each pass, so every dependency is tested on its own.
            bool isNew = true;
            // The snapshot is taken once. Assemblies loaded inside this loop are not seen by later
            // checks.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (ModuleDependency dep in dependencies)
            {
                // finds out if we already have loaded the assembly
                foreach (Assembly a in assemblies)
                {
                    if (dep.AssemblyFullName.Equals(a.FullName))
                    {
                        isNew = false;
                        break;
                    }
                }
                if (isNew)
                {
                    // The assembly is loaded from its bytes, so the loaded assembly has no file
                    // location.
                    Assembly.Load(dep.GetAssemblyContent());
                }
                isNew = true;
            }
        }
        
        /// <summary>
        /// Check if an assembly is already loaded in the current AppDomain
        /// The assemblyFullName can be obtained by <code>Assembly.GetName().FullName</code>
        /// Note that the Version, Culture and Token are taken in consideration, therefore
        /// <code>System.net</code> is different from <code>System.net, Version=2.0.0.0, PublicKeyToken=b77a5c561934e089</code>
        /// </summary>
        /// <returns>True if it is loaded.</returns>
        public static bool IsLoaded(string assemblyFullName)
        {
            bool isLoaded = false;

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly a in assemblies)
            {
                if (assemblyFullName.Equals(a.FullName))
                {
                    isLoaded = true;
                    break;
                }
            }
            return isLoaded;
        }

        /// <summary>
        /// Performs an accurate search for all the assemblies.
        /// The search is performed even in all the transitively reachable assemblies.
        /// </summary>
        /// <param name="type"></param>
        /// <returns>A list of assemblies containing the references to the given type</returns>
        public static IList<Assembly> DetectDependencies(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            Assembly assembly = type.Assembly;
            // Depth-first walk over references using an explicit stack. The Contains check on the
            // result list ensures that each assembly is pushed at most once, which ends the walk
            // even when references form cycles.
            Stack<Assembly> stack = new Stack<Assembly>();
            IList<Assembly> dependencies = new List<Assembly>();
            stack.Push(assembly);
            dependencies.Add(assembly);

            Assembly current = null;
            AssemblyName[] names = null;

            while (stack.Count > 0)
            {
                current = stack.Pop();
                names = current.GetReferencedAssemblies();
                if (names != null && names.Length != 0)
                {
                    Assembly referenced = null;
                    foreach(AssemblyName name in names)
                    {
                        // if the referenced assembly cannot be found (this might
                        // happen if it is a Framework Assembly for some build),
                        // we simply ignore it.
                        try
                        {
                            // Reflection-only loading reads metadata without running code. The
                            // result is used only for identity and GAC checks.
                            referenced = Assembly.ReflectionOnlyLoad(name.FullName);
                        }
                        catch (FileNotFoundException)
                        {
                            // the missing assembly is ignored
                        }

                        // Assemblies in the global assembly cache are not collected, and neither
                        // is anything reachable only through them.
                        if (referenced != null && !referenced.GlobalAssemblyCache)
                        {
                            if (!dependencies.Contains(referenced))
                            {
                                dependencies.Add(referenced);
                                stack.Push(referenced);
                            }
                        }
                    }
                }
            }

            return dependencies;
        }

         /// <summary>
        /// Performs an accurate search for all the assemblies.
        /// The search is performed even in all the transitively reachable assemblies.
        /// </summary>
        /// <param name="types"></param>
        /// <returns>A list of assemblies containing the references to the given types</returns>
        public static IList<Assembly> DetectDependencies(Type[] types)
        {
            if (types == null)
                throw new ArgumentNullException("Type");

            // The stack and the result list are shared across all types. An assembly already found
            // for an earlier type is not walked again.
            Stack<Assembly> stack = new Stack<Assembly>();
            IList<Assembly> dependencies = new List<Assembly>();

            foreach (Type type in types)
            {
                if (type == null)
                    throw new ArgumentNullException("Type");

                Assembly assembly = type.Assembly;
                stack.Push(assembly);
                dependencies.Add(assembly);

                Assembly current = null;
                AssemblyName[] names = null;

                while (stack.Count > 0)
                {
                    current = stack.Pop();
                    names = current.GetReferencedAssemblies();
                    if (names != null && names.Length != 0)
                    {
                        foreach (AssemblyName name in names)
                        {
                            // if the referenced assembly cannot be found (this might
                            // happen if it is a Framework Assembly for some build),
                            // the error is logged and the assembly is ignored.
                            Assembly referenced = null;
                            try
                            {
                                referenced = Assembly.ReflectionOnlyLoad(name.FullName);
                            }
                            catch (FileNotFoundException e)
                            {
                                // Unlike the single-type overload, a missing reference is logged
                                // here. The walk still continues.
                                logger.Error(String.Format("ReflectionUtil: cannot find: {0} [Msg:{1}]", name.FullName, e.Message), e);
                            }

                            if (referenced != null && !referenced.GlobalAssemblyCache)
                            {
                                if (!dependencies.Contains(referenced))
                                {
                                    dependencies.Add(referenced);
                                    stack.Push(referenced);
                                }
                            }
                        }
                    }
                }
            }
            return dependencies;
        }

        public static IList<ModuleDependency> WrapDependencies(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            return ReflectionUtil.WrapDependencies(type, new string[] { });
        }

        /// <summary>
        /// Creates a list of ModuleDependency instances wrapping the given assemblies.
        /// No exclusion is performed in the assemblies.
        /// </summary>
        /// <param name="assemblies"></param>
        /// <returns></returns>
        public static IList<ModuleDependency> WrapDependencies(IList<Assembly> assemblies)
        {
            if (assemblies == null)
            {
                throw new ArgumentNullException("assemblies");
            }

            // defines a list for the module dependencies to wrap the current depencencies
            IList<ModuleDependency> modules = new List<ModuleDependency>();
            FileStream[] streams = null;
            foreach(Assembly a in assemblies)
            {
                // GetFiles(true) includes resource modules, but the break below keeps only the
                // first stream. The file name comes from Location, so an assembly loaded from
                // bytes gets an empty file name.
                streams = a.GetFiles(true);
                if(streams != null && streams.Length != 0)
                {
                    foreach(FileStream fs in streams)
                    {
                        byte[] content = IOUtil.Read(fs);
                        ModuleDependency d = new ModuleDependency(a.FullName, Path.GetFileName(a.Location), content);
                        modules.Add(d);
                        break;
                    }
                }
            }
            return modules;
        }

        /// <summary>
        /// Creates a list of ModuleDependency instances wrapping the given type.
        /// The excluded parameter is used to exclude from the dependency list some
        /// mandatory module that exists on the cloud node. For example, we don't need
        /// to send the sender of the lease manager service.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="assembliesToExclude"></param>
        /// <returns></returns>
        public static IList<ModuleDependency> WrapDependencies(Type type, string[] assembliesToExclude)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (assembliesToExclude == null)
            {
                throw new ArgumentNullException("assembliesToExclude");
            }

            IList<ModuleDependency> dependencies = null;
            IList<Assembly> assemblies = ReflectionUtil.DetectDependencies(type);
            
            if (assemblies != null && assemblies.Count > 0)
            {
                // this additional step is performed only if we need to remove one specific
                // assembly from being wrapped and prepared as a module dependency.
                Dictionary<string, Assembly> tmp = new Dictionary<string, Assembly>(assemblies.Count);
                foreach (Assembly a in assemblies)
                {
                    // Keyed by full name, so exclusions must give the exact full name, including
                    // version, culture and token.
                    tmp[a.FullName] = a;
                }

                for (int i = 0; i < assembliesToExclude.Length; i++)
                {
                    if (tmp.ContainsKey(assembliesToExclude[i])) tmp.Remove(assembliesToExclude[i]);
                }

                // Dictionary value order is not guaranteed to follow the discovery order.
                assemblies = new List<Assembly>(tmp.Values);
                dependencies = ReflectionUtil.WrapDependencies(assemblies);
            }
            else
            {
                dependencies = new List<ModuleDependency>();
            }
            return dependencies;
        }

        /// <summary>
        /// Returns the assembly within the AppDomain. Note that you should use the full assemblyName
        /// including the Version and the Culture. This allows for more accuracy and to recognize a
        /// case where we have loaded a full assemblyName that was not loaded, but there are other
        /// version of the same assemblyName
        /// Note that if you pass it the assemblyName instead of the FullName, accuracy is lost.
        /// </summary>
        /// <param name="assemblyName">The full assemblyName of the assembly that we want to remap</param>
        /// <returns>The assembly already loaded. If the referenced assembly is not loaded, it returns null.</returns>
        public static Assembly ReMapAssembly(string assemblyName)
        {
            Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            // With no comma, the value is treated as a simple name and the first loaded assembly
            // with that name is returned, whatever its version. With a comma, an exact full-name
            // match is required.
            if (assemblyName.IndexOf(',') < 0)
            {
                foreach (Assembly a in loadedAssemblies)
                {
                    if (a.GetName().Name == assemblyName)
                    {
                        return a;
                    }
                }
            }
            else
            {
                foreach (Assembly a in loadedAssemblies)
                {
                    if (a.FullName == assemblyName)
                    {
                        return a;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Create a unique assembly list associated with an input an array that the assemblies might be replicated.
        /// </summary>
        /// <param name="types">the list that we want to unique</param>
        /// <returns>unique assembly list</returns>
        public static IList<Assembly> GetUniqueAssemblyList(Type[] types)
        {
            if (types == null)
            {
                throw new ArgumentNullException("types");
            }

            // a dictionary for tracing down the unique assemblies
            IDictionary<string, Assembly> tracer = new Dictionary<string, Assembly>();

            foreach (Type type in types)
            {
                string fullName = type.Assembly.GetName().FullName;
                // The first type seen for each assembly identity wins. Later duplicates add
                // nothing.
                if (!tracer.ContainsKey(fullName))
                {
                    tracer[fullName] = type.Assembly;
                }
            }

            IList<Assembly> assemblies = new List<Assembly>(tracer.Values);
            return assemblies;
        }

        /// <summary>
        /// This method is used to retrieve the assembly name including the entension from a given assembly type
        /// </summary>
        /// <param name="type">which is used to retrieve its assembly full name</param>
        /// <returns>assemlby fill name</returns>
        public static string GetAssemblyFileName(Type type)
        {
            string assemblyFullName = Assembly.GetAssembly(type).Location;
            string assemblyFileName = Path.GetFileName(assemblyFullName);
            return assemblyFileName;
        }

        /// <summary>
        /// This method is used to copy the assembly to its build path
        /// </summary>
        /// <param name="baseDirectory">build path</param>
        /// <param name="type">a representative type which is used to create its assembly for being copied</param>
        public static void CopyAssembly(string baseDirectory, Type type, bool overwritten)
        {
            IList<Assembly> assemblies = ReflectionUtil.GetUniqueAssemblyList(new Type[] { type });

            // acturally copy the assemblies
            ReflectionUtil.CopyAssemblies(baseDirectory, assemblies, overwritten);
        }

        public static void CopyAssembly(string baseDirectory, Type type)
        {
            ReflectionUtil.CopyAssembly(baseDirectory, type, true);
        }

        /// <summary>
        /// This method is used to copy the assembly to its build path
        /// </summary>
        /// <param name="baseDirectory">build path</param>
        /// <param name="assembly">a representative assembly</param>
        public static void CopyAssembly(string baseDirectory, Assembly assembly, bool overwritten)
        {
            IList<Assembly> assemblies = new List<Assembly>();
            assemblies.Add(assembly);
            ReflectionUtil.CopyAssemblies(baseDirectory, assemblies, overwritten);
        }

        public static void CopyAssembly(string baseDirectory, Assembly assembly)
        {
            ReflectionUtil.CopyAssembly(baseDirectory, assembly, true);
        }

        public static void CopyAssemblies(string baseDirectory, IList<Assembly> assemblies, bool overwritten)
        {
            foreach (Assembly a in assemblies)
            {
                // Assemblies in the global assembly cache are not copied.
                if (!a.GlobalAssemblyCache)
                {
                    string srcPath = a.Location;
                    string dstPath = Path.Combine(baseDirectory, Path.GetFileName(srcPath));
                    // Any copy failure is ignored, including a file that already exists when
                    // overwritten is false. The method therefore never reports which copies
                    // succeeded.
                    try
                    {
                        File.Copy(srcPath, dstPath, overwritten);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public static BindingFlags GetBindingFlags(MethodBase method)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            // The flags mirror the method's own static or instance and public or non-public
            // nature, so they can be passed to a member lookup that must find exactly this method.
            BindingFlags flags = BindingFlags.InvokeMethod;

            if (method.IsStatic)
            {
                flags |= BindingFlags.Static;
            }
            else
            {
                flags |= BindingFlags.Instance;
            }

            if (method.IsPublic)
            {
                flags |= BindingFlags.Public;
            }
            else
            {
                flags |= BindingFlags.NonPublic;
            }

            return flags;
        }

        public static void SetField(object target, string name, object value)
        {
            // Only non-public fields are searched. Passing a Type sets a static field on that
            // type, and any other object sets an instance field on its own runtime type.
            BindingFlags flags = BindingFlags.NonPublic;

            Type ownerType = target as Type;
            if (ownerType != null)
            {
                flags |= BindingFlags.Static;
            }
            else
            {
                flags |= BindingFlags.Instance;
                ownerType = target.GetType();
            }

            // GetField returns null for an unknown name, so the next line then throws a
            // NullReferenceException.
            FieldInfo field = ownerType.GetField(name, flags);
            field.SetValue(target, value);
        }

        public static object CreateInstance(string fullTypeName)
        {
            if (string.IsNullOrEmpty(fullTypeName))
            {
                throw new ArgumentException("typeFullName", "Cannot instantiate a null or empty type.");
            }

            Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            int length = loadedAssemblies.Length;

            for (int i = 0; i < length; i++)
            {
                Assembly a = loadedAssemblies[i];
                // The first loaded assembly defining the full name wins, and the order is the load
                // order of the domain. GetTypes throws if an assembly has types that cannot be
                // loaded.
                Type[] types = a.GetTypes();
                for (int j = 0, len = types.Length; j < len; j++)
                {
                    Type t = types[j];
                    if (t.FullName == fullTypeName)
                    {
                        // Requires a public parameterless constructor.
                        return Activator.CreateInstance(t);
                    }
                }
            }

            return null;
        }

        public static object CreateInstance(Type classType, Type[] constructorTypes, object[] parameters, string invalidMessageHint)
        {
            if (classType == null)
            {
                throw new ArgumentNullException("The type should not be null");
            }
            
            if (constructorTypes == null)
            {
                throw new ArgumentNullException("The constructor types should not be null");
            }

            if (parameters == null)
            {
                throw new ArgumentNullException("The parameters should not be null");
            }

            // Types and arguments are matched by position, so the two arrays must have equal
            // length.
            if (constructorTypes.Length != parameters.Length)
            {
                throw new ArgumentException("The length of parameters should be match");
            }

            // GetConstructor returns null when no public constructor matches. The Invoke call then
            // throws, and the catch turns that into a null instance.
            ConstructorInfo constructor = classType.GetConstructor(constructorTypes);
            
            object instance = null;

            try
            {
                instance = constructor.Invoke(parameters);
            }
            catch (Exception)
            {
                instance = null;
            }

            // Without a hint, a failed construction is an error. With a hint, the call is expected
            // to fail, so a successful construction is reported as the error and null is returned.
            if (string.IsNullOrEmpty(invalidMessageHint))
            {
                if (instance == null)
                {
                    throw new Exception(classType.ToString() + " constructor should return a valid object instance");
                }
            }
            else
            {
                if (instance != null)
                {
                    throw new Exception("Validation Error ['" + invalidMessageHint + "'] should make the constructor fail to create an instance of the object");
                }
            }
            return instance;
        }

        public static object CreateInstance(Type classType, Type[] constructorTypes, object[] parameters)
        {
            return CreateInstance(classType, constructorTypes, parameters, null);
        }

        /// <summary>
        /// This method is used to create an object instance by using the given information
        /// </summary>
        /// <param name="resourceFile">a resource file which is used to retrieve the mapping between a type label and its full name with assmbly full name</param>
        /// <param name="typeLabel">a type label used to retrieve the continued information by accessing resource file</param>
        /// <returns>an object instance</returns>
        public static object CreateInstance(Assembly assembly, string resourceFile, string typeLabel)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly", "Assembly parameter cannot be null!");
            }
            if (string.IsNullOrEmpty(resourceFile))
            {
                throw new ArgumentException("resorceFile cannot be null or empty", "resourceFile");
            }

            if (string.IsNullOrEmpty(typeLabel))
            {
                throw new ArgumentException("typeLabel cannot be null or empty", "typeLabel");
            }

            // get the full type name with assembly name
            ResourceManager mannager = new ResourceManager(resourceFile, assembly);
            // The resource value must have the form "Full.Type.Name, assembly full name". The text
            // before the first comma is the type, and the rest is the assembly.
            string typeInfo = mannager.GetString(typeLabel);

            // separate the full type name and the assembly name
            int index = typeInfo.IndexOf(',');
            // A value with no comma gives an index of -1, and Substring then throws.
            string type = typeInfo.Substring(0, index);
            string source = typeInfo.Substring(index + 1);

            // try to load the associated assembly to domain
            Assembly target = null;

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < assemblies.Length; i++)
            {
                string assemblyName = assemblies[i].FullName;
                // Case-insensitive full-name match. A leading space after the comma in the
                // resource text will prevent a match, and the assembly is then loaded by name
                // instead.
                if (String.Compare(assemblyName, source, true) == 0)
                {
                    target = assemblies[i];
                    break;
                }
            }

            if (target == null)
            {
                target = Assembly.Load(source);
            }

            // CreateInstance returns null when the type is not found in the assembly.
            object instance = target.CreateInstance(type);

            return instance;
        }

        #region Private Fields
        /// <summary>
        /// One logger is shared by all static methods of this class.
        /// </summary>
        private static Logger logger = new Logger();
        #endregion
    }
}
