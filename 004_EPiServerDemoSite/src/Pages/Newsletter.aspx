<%@ Page Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.Pages.Newsletter" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
    <h1><%= Server.HtmlEncode(CurrentPage.GetPropertyValueString("Heading")) %></h1>
    <div class="mainBody"><%= CurrentPage.GetPropertyValueString("MainBody") %></div>
    <asp:Repeater ID="RelatedActivities" runat="server">
        <HeaderTemplate><ul class="products"></HeaderTemplate>
        <ItemTemplate>
            <li>
                <img src="<%# Eval("image") %>" alt="" />
                <h2><a href="<%# Eval("linkUrl") %>"><%# Server.HtmlEncode((string)Eval("heading")) %></a></h2>
                <div><%# Eval("shortMessage") %></div>
                <a class="book" href="<%# Server.HtmlEncode(GetBookingUrl()) %>"><%# Translate("/book/booknow") %></a>
            </li>
        </ItemTemplate>
        <FooterTemplate></ul></FooterTemplate>
    </asp:Repeater>
</form>
</body>
</html>
