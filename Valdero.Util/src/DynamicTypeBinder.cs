using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Valdero
{
    /// <summary>
    /// Binds types only against assemblies already loaded in this domain. No assembly is ever
    /// loaded here, so a type whose assembly is not loaded binds to null.
    /// </summary>
    public class DynamicTypeBinder : SerializationBinder
    {
        /// <summary>
        /// This method sets the type of assembly and class name of the deserialized
        /// object from client serialized.
        /// </summary>
        /// <param name="assemblyName">The name of the assembly.</param>
        /// <param name="typeName">The name of the type.</param>
        /// <returns></returns>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type typeToDeserialize = null;

            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

            // A comma means a full display name carrying version, culture or key. Without one,
            // only the simple assembly name can be compared.
            if (assemblyName.IndexOf(',') < 0)
            {
                //  If there is no version, publicKey, etc.  (AssemblyName), which there isn't
                //  if the class was loaded dynamically from CodeDOM or Reflection.Emit, then
                //  just compare the name.

                foreach (Assembly assembly in assemblies)
                {
                    if (assembly.GetName().Name == assemblyName)
                    {
                        typeToDeserialize = assembly.GetType(typeName);
                        break;
                    }
                }
            }
            else
            {
                //  Version, etc. are there so check the full name.

                foreach (Assembly assembly in assemblies)
                {
                    if (assembly.FullName.Equals(assemblyName))
                    {
                        typeToDeserialize = assembly.GetType(typeName);
                        break;
                    }
                }
            }

            // The first matching assembly wins. Null comes back when no assembly matches or it
            // lacks the type.
            return typeToDeserialize;
        }
    }
}
