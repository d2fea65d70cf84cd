<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.EditBlogEntry" %>
<%@ Register TagPrefix="site" TagName="TinyMCE" Src="~/Templates/DemoSite/UserControls/TinyMCE.ascx" %>
<div class="editBlogEntry" data-service="<%= ServiceUrl %>">
    <input type="text" id="blogEntryTitle" />
    <site:TinyMCE ID="myTinyMCE" runat="server" />
    <input type="button" id="saveBlogEntry" value="Save" /> <input type="button" id="cancelBlogEntry" value="Cancel" />
</div>
