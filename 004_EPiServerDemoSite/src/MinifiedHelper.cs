/*
 * Maps script and stylesheet paths to their minified names through a lazily created shared
 * instance, unless a debug flag keeps the original path.
 */
using System.Text.RegularExpressions;
namespace EPiServer.DemoSite
{
    public class MinifiedHelper
    {
        /// <summary>
        /// RightToLeft with a replace count of 1 rewrites only the last match, e.g. lib/a.css.js
        /// becomes lib/a.css.min.js.
        /// </summary>
        private Regex _pattern = new Regex(@"(\.js|\.css)",
               RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.RightToLeft);

        private static MinifiedHelper _instance;
        private static readonly object _syncRoot = new object();

        public static MinifiedHelper Instance
        {
            get
            {
                // Double-checked locking creates exactly one instance even when several threads
                // ask at once.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new MinifiedHelper();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Virtual so a subclass can return true and keep unminified paths.
        /// </summary>
        public virtual bool DEBUG_FLAG
        {
            get
            {
                return false;
            }
        }

        public virtual string GetFilePath(string OriginalPath)
        {
            if (string.IsNullOrEmpty(OriginalPath)) return string.Empty;
            if (DEBUG_FLAG) return OriginalPath;
            // $0 reinserts the matched extension, so app.JS becomes app.min.JS.
            return _pattern.Replace(OriginalPath, @".min$0", 1);
        }
    }
}
