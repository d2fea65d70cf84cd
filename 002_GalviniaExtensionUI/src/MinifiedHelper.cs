using System;
using System.Text.RegularExpressions;
using System.Security.Permissions;
using Galvinia.Extension.Common;

namespace Galvinia.Extension.UI
{
    /// <summary>
    /// The MinifiedHelper which will check whether current is DEBUG version or not and 
    /// decide to using .min.js or original js script file
    /// </summary>
    public class MinifiedHelper
    {
        private static Regex _pattern = new Regex(@"(\.js|\.css)", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.RightToLeft);
        public static bool DEBUG_FLAG
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        public static string GetFilePath(string OriginalPath)
        {
            if (String.IsNullOrEmpty(OriginalPath)) return String.Empty;
            if (DEBUG_FLAG) return OriginalPath;
            else
            {
                return _pattern.Replace(OriginalPath, ".min$0", 1);
            }
        }
    }
}
