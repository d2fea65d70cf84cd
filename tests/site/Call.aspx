<%@ Page Language="C#" %>
<%@ Import Namespace="System.Linq" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="EPiServer" %>
<%@ Import Namespace="EPiServer.Core" %>
<%@ Import Namespace="EPiServer.DataAbstraction" %>
<%@ Import Namespace="EPiServer.Security" %>
<%@ Import Namespace="EPiServer.DataAccess" %>
<script runat="server">
    // Runs a community service operation in-process, inside a request of the running site (Mono's
    // WCF hosting cannot read their wrapped JSON requests): ?service=ClubService&op=PostWall with the
    // wrapped JSON request the service takes, sent as text/plain (Mono's script module takes JSON
    // posts to pages for page methods; uploads: the multipart form); writes the result as JSON. ?op=club sets a club's interests and security status (no page of the site does).
    protected void Page_Load(object sender, EventArgs e)
    {
        Response.ContentType = "application/json";
        if (Request["op"] == "club")
        {
            var club = (EPiServer.Community.Club.Club)EPiServer.Community.Club.ClubHandler.Instance.GetClub(int.Parse(Request["club"])).Clone();
            club.SetAttributeValue("Interests", Request["interests"]);
            club.SecurityStatus = (EPiServer.Community.Club.SecurityStatus)Enum.Parse(typeof(EPiServer.Community.Club.SecurityStatus), Request["security"]);
            EPiServer.Community.Club.ClubHandler.Instance.UpdateClub(club);
            return;
        }
        Type service = Type.GetType("EPiServer.DemoSite.Services." + Request["service"] + ", EPiServer.DemoSite", true);
        // The contract's parameter names are those the service's clients send.
        System.Reflection.MethodInfo method = service.GetInterfaces().Select(i => i.GetMethod(Request["op"])).First(m => m != null);
        var json = new System.Web.Script.Serialization.JavaScriptSerializer();
        var body = !Request.ContentType.StartsWith("multipart") ? json.Deserialize<Dictionary<string, object>>(new System.IO.StreamReader(Request.InputStream).ReadToEnd()) : null;
        object[] args = method.GetParameters().Select(p => json.ConvertToType(body[p.Name], p.ParameterType)).ToArray();
        object result = method.Invoke(Activator.CreateInstance(service), args);
        var stream = result as System.IO.Stream;
        Response.Write(stream != null ? new System.IO.StreamReader(stream).ReadToEnd() : json.Serialize(result));
    }
</script>
