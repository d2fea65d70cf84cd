// Stand-in for an OpenID provider, the sign-in service a relying party sends the browser to: a page of
// this site (web.config maps it and names it in the appSetting openid:provider), so no outside server is
// called. It is plain: it signs nobody in and signs nothing. It shows the identifier asked about and a
// field for each profile field the relying party asked for; the visitor fills them in and the page sends
// the browser back to the return address with the identifier and the fields he gave (or, on Cancel,
// with the cancel answer).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace DotNetOpenAuth.OpenId.Provider
{
    public class ProviderHandler : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            HttpRequest request = context.Request;
            var fields = request.HttpMethod == "POST" ? request.Form : request.QueryString;
            string identity = fields["openid.claimed_id"], returnTo = fields["openid.return_to"], realm = fields["openid.realm"];
            if (fields["openid.mode"] != "checkid_setup" || string.IsNullOrEmpty(identity) || string.IsNullOrEmpty(realm)
                || returnTo == null || !returnTo.StartsWith(realm, StringComparison.Ordinal))
            {
                context.Response.StatusCode = 400;
                context.Response.Write("Not an OpenID sign-in request.");
                return;
            }

            // The profile fields asked for, required ones first.
            string[] asked = ((fields["openid.sreg.required"] ?? "") + "," + (fields["openid.sreg.optional"] ?? ""))
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (request.HttpMethod == "POST")
            {
                var answer = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("openid.mode", "cancel") };
                if (fields["cancel"] == null)
                {
                    answer[0] = new KeyValuePair<string, string>("openid.mode", "id_res");
                    answer.Add(new KeyValuePair<string, string>("openid.claimed_id", identity));
                    answer.Add(new KeyValuePair<string, string>("openid.identity", identity));
                    answer.Add(new KeyValuePair<string, string>("openid.return_to", returnTo));
                    answer.AddRange(asked.Where(f => !string.IsNullOrEmpty(fields["openid.sreg." + f]))
                        .Select(f => new KeyValuePair<string, string>("openid.sreg." + f, fields["openid.sreg." + f].Trim())));
                }
                context.Response.Redirect(returnTo + (returnTo.IndexOf('?') < 0 ? "?" : "&")
                    + string.Join("&", answer.Select(a => Uri.EscapeDataString(a.Key) + "=" + Uri.EscapeDataString(a.Value))), false);
                return;
            }

            // The form posts back to this page with the request's fields, and the visitor's answers.
            var page = new StringBuilder("<html><body><form method=\"post\"><p>Sign in to " + HttpUtility.HtmlEncode(realm) + " as "
                + HttpUtility.HtmlEncode(identity) + "</p>");
            foreach (string key in new[] { "openid.mode", "openid.claimed_id", "openid.return_to", "openid.realm", "openid.sreg.required", "openid.sreg.optional" })
            {
                page.Append("<input type=\"hidden\" name=\"" + key + "\" value=\"" + HttpUtility.HtmlAttributeEncode(fields[key] ?? "") + "\" />");
            }
            foreach (string field in asked)
            {
                page.Append("<p><label>" + field + (field == "dob" ? " (YYYY-MM-DD)" : "") + " <input name=\"openid.sreg." + field + "\" /></label></p>");
            }
            page.Append("<input type=\"submit\" name=\"allow\" value=\"Sign in\" /> <input type=\"submit\" name=\"cancel\" value=\"Cancel\" /></form></body></html>");
            context.Response.ContentType = "text/html";
            context.Response.Write(page.ToString());
        }
    }
}
