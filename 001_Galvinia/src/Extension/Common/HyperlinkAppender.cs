/*
 * Appends query parameters to the first http, https or ftp URL found in a string, using a compiled
 * case-insensitive regex. ModifyHyperLink stores the parameters in an instance field that the
 * AppendParams match evaluator then reads, so calls on one instance must not overlap. AppendQuery
 * is a static pass-through to EPiServer's UriSupport.
 */
using System;

using System.Text.RegularExpressions;

using EPiServer;

namespace Galvinia.Extension.Common
{
    public class HyperlinkAppender
    {
        private Regex regexHyperlink;
        private string hyperlinkPattern = @"\b(?<protocol>https?|ftp)://(?<domain>[-A-Z0-9.]+(:[0-9]+)?)(?<file>/[-A-Z0-9+&@#/%=~_|!:,.;]*)?(?<parameters>\?[-A-Z0-9+&@#/%=~_|!:,.;]*)?";

        private string parameters = string.Empty;

        public HyperlinkAppender()
        {
            //Construct pattern to match a hyperlink.
            regexHyperlink = new System.Text.RegularExpressions.Regex(hyperlinkPattern, System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline);
           
        }

        public string ModifyHyperLink(string hyperlink, string parameters)
        {
            // Adding string.Empty turns a null argument into an empty string, so AppendParams can
            // test Length without a null check.
            this.parameters = parameters + string.Empty;

            string modifiedHyperlink = hyperlink;
            // Without a match the input comes back unchanged.
            if (regexHyperlink.IsMatch(hyperlink))
            {
                //We replace the first occurence of the hyperlink
                modifiedHyperlink = regexHyperlink.Replace(hyperlink, new MatchEvaluator(this.AppendParams), 1);
            }

            return modifiedHyperlink;
        }

        private string AppendParams(System.Text.RegularExpressions.Match m)
        {
            //See if we have any parameters
            if (parameters.Length > 0)
            {
                //Do we have any parameters in the hyperlink already?
                if (m.Groups["parameters"].Length > 0)
                {
                    return string.Format("{0}&{1}", m.Value, parameters);
                }
                else
                {
                    return string.Format("{0}?{1}", m.Value, parameters);
                }
            }
            else
            {
                return m.Value;
            }

        }

        public static string AppendQuery(string url, string newParam, string newValue)
        {
            //Take the previous URL and append the given additional query params
            url = UriSupport.AddQueryString(url, newParam, newValue);
            return url;            
        }
    }
}
