/*
 * Loads an assembly named after an Assemblies member and reads its embedded resources. The stream
 * lookup lists the resource names, takes the first one containing the file name, and loads the
 * assembly again to open it.
 */
using System.IO;
using System.Linq;
using System.Reflection;

namespace Torratra.Common
{

    public static class ApplicationAssemblies
    {
        public static Assembly GetAssembly(Assemblies assembly)
        {
            // The enum member's name is used as the simple assembly name, e.g. Assemblies.Helpers
            // loads "Helpers".
            return Assembly.Load(assembly.ToString());
        }

        public static string[] GetAllAssemblyResourceNames(Assemblies assembly)
        {
            string[] assemblyResources = null;
            var asm = GetAssembly(assembly);

            if (asm != null)
            {
                assemblyResources = asm.GetManifestResourceNames();
            }

            return assemblyResources;
        }


        public static Stream GetResourceStreamFromAssembly(Assemblies assembly, string fileName)
        {
            Stream stream = null;
            var resourceNames = GetAllAssemblyResourceNames(assembly);
            if (resourceNames != null && resourceNames.Any())
            {
                foreach (var s in resourceNames)
                {
                    // This is a substring match, so "a.txt" also matches "data.txt", and the first
                    // name in manifest order wins.
                    if (s.Contains(fileName))
                    {
                        stream = GetAssembly(assembly).GetManifestResourceStream(s);
                        break;
                    }
                }
            }

            return stream;
        }
    }

}
