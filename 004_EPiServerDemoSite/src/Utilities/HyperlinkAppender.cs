using System;
using System.Text.RegularExpressions;

namespace EPiServer.DemoSite.Utilities
{
    /// <summary>
    /// Singleton hyperlink parser that appends or modifies hyperlink parameters
    /// </summary>
    public class HyperlinkAppender
    {
        #region hyperlink definitions

        // exclude file upload since not need in this case
        private const string hyperlinkPattern = @"\b(?<protocol>https?|ftp)://(?<domain>[-A-Z0-9.]+(:[0-9]+)?)(?<file>/[-A-Z0-9+&@#/%=~_|!:,.;]*)?(?<parameters>\?[-A-Z0-9+&@#/%=~_|!:,.;]*)?";

        #endregion

        #region notational members and constructor

        // These represent compiled Regular expressions for the
        // operations discussed above
        private readonly Regex _regexHyperlink; // for testing if string is a link


        // protected constructor for the singleton - performs initialization
        protected HyperlinkAppender()
        {

            // Compile the Regular expressions.
            // Options are applied for case-insensitivity, so that the URL mixed case
            // is not too important
            _regexHyperlink = new Regex(hyperlinkPattern, RegexOptions.Compiled |
                                                             RegexOptions.Multiline | RegexOptions.IgnoreCase);
        }
        #endregion

        #region singleton instance

        /// <summary>
        /// Lazily created; reads outside the lock see either null or the finished instance.
        /// </summary>
        private static HyperlinkAppender _instance;
        private static readonly object _syncRoot = new Object();

        /// <summary>
        /// singleton instance of this class (double check used for optimizing)
        /// </summary>
        public static HyperlinkAppender Instance
        {
            get
            {
                if (_instance == null) // first check
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null) // second check
                        {
                            _instance = new HyperlinkAppender();
                        }
                    }
                }
                return _instance;
            }
        }
        #endregion

        #region Modify hyperlink parameters

        /// <summary>
        /// Shared by all callers of the single instance, so concurrent ModifyHyperLink calls can
        /// mix their parameters.
        /// </summary>
        private string _parameters = string.Empty;

        /// <summary>
        /// Input hyperlink or link with fragment identifiers, append or modify paramaters
        /// </summary>
        /// <param name="hyperlink"></param>
        /// <param name="parameters">note that should contains fragment identifiers e.g. #, this parameter is 
        /// consider to be a new chain for the link
        /// </param>
        /// <returns></returns>
        public string ModifyHyperLink(string hyperlink, string parameters)
        {
            // use string + string.Empty to avoid passing null value
            _parameters = parameters + string.Empty;
            var result = hyperlink;
            // Input with no link is returned unchanged.
            if (_regexHyperlink.IsMatch(hyperlink))  // Is link
            {
                // Only the first link in the text changes; later links stay as they are.
                result = _regexHyperlink.Replace(hyperlink, AppendParams,1); // Replace first match
            }

            return result;
        }

        /// <summary>
        /// Append parameters to hyperlink
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        private string AppendParams(Match m)
        {
            if (_parameters.Length > 0)
            {
                if (m.Groups["parameters"].Length > 0)
                {
                    return string.Format("{0}&{1}", m.Value, _parameters);

                }
                return string.Format("{0}?{1}", m.Value, _parameters);
            }

            return m.Value;
        }
        #endregion

    }
}
