using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace HeliumAddinInterfaces
{
    /// <summary>
    /// Names a class in an assembly file that implements a given interface, so that it can be
    /// created later.
    /// </summary>
    public class AssemblyDescriptor
    {
        public string AssemblyPath { get; private set; }
        public string ClassFullName { get; private set; }

        /// <summary>
        /// Lists the public concrete classes of the assembly that implement the interface with the
        /// given full name; an assembly that cannot be loaded gives none.
        /// </summary>
        public static List<AssemblyDescriptor> GetMatchingAssemblies(string assemblyPath, string interfaceFullName)
        {
            List<AssemblyDescriptor> matches = new List<AssemblyDescriptor>();
            Type[] types;
            try
            {
                types = Assembly.LoadFrom(assemblyPath).GetExportedTypes();
            }
            catch (Exception)
            {
                return matches;
            }
            foreach (Type type in types.Where(t => t.IsClass && !t.IsAbstract))
            {
                if (type.GetInterfaces().Any(i => i.FullName == interfaceFullName))
                {
                    matches.Add(new AssemblyDescriptor { AssemblyPath = assemblyPath, ClassFullName = type.FullName });
                }
            }
            return matches;
        }

        public object CreateInstance()
        {
            return Activator.CreateInstance(Assembly.LoadFrom(AssemblyPath).GetType(ClassFullName, true));
        }
    }
}
