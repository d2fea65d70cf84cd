/*
 * Static helpers over assembly names: one cuts a name at its first comma, and the other reads the
 * version of the loaded extension assembly.
 */
using System;
using System.Web;
using System.Reflection;

namespace Galvinia.Extension.Common
{
    public class Reflector
    {
        /// <summary>
        /// //Return assemblyName without version info.
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <returns></returns>
        public static String GetVersionRegardlessAssemblyName(String assemblyName)
        {
            // The concatenation turns null into an empty string before Split. For example, "MyLib,
            // Culture=neutral" yields "MyLib".
            assemblyName = String.Empty + assemblyName;
            String[] a = assemblyName.Split(',');
            if (a.Length > 0)
                return a[0];

            return assemblyName;
        }

        public static string GetExtensionVersion()
        {
            string version="3.0";
            foreach (Assembly assembly in System.AppDomain.CurrentDomain.GetAssemblies())
            {
                // The first loaded assembly, in GetAssemblies order, whose name starts with the
                // prefix wins. If none matches, "3.0" is returned.
                if (assembly.FullName.ToLower().StartsWith("galvinia.extension", StringComparison.CurrentCultureIgnoreCase))
                {
                    version = assembly.GetName().Version.ToString();
                    break;
                }
            }

            return version;
        }

    }
}
