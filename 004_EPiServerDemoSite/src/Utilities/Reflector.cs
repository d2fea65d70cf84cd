/*
 * A lazily created singleton whose one helper returns the part of an assembly's full name before
 * the first comma.
 */
namespace EPiServer.DemoSite.Utilities
{
    public class Reflector
    {
        private static Reflector _instance;
        private static readonly object _syncRoot = new object();

        public static Reflector Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new Reflector();
                        }
                    }
                }
                return _instance;
            }
        }

        public string GetVersionRegardlessAssemblyName(string assemblyName)
        {
            // Prepending "" turns null into an empty string, so the method returns "" for null
            // instead of throwing.
            assemblyName = "" + assemblyName;
            string[] arrayAssemblyName =  assemblyName.Split(new char[]{','});
            // "Foo, Culture=neutral" gives "Foo". A name without a comma comes back whole.
            return arrayAssemblyName[0];
        }

    }


}
