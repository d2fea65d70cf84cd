<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.ComposerFunctions.ProductComment.ProductComment" %>
<asp:Repeater ID="ListComments" runat="server">
    <HeaderTemplate><ul class="productComments"></HeaderTemplate>
    <ItemTemplate><li><strong><%# Eval("AuthorName") %></strong> <%# Eval("Header") %><div><%# Eval("HtmlBody") %></div></li></ItemTemplate>
    <FooterTemplate></ul></FooterTemplate>
</asp:Repeater>
