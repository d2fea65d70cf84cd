<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.ComposerFunctions.Carousel.Carousel" %>
<div id="divMainView" class="carousel" runat="server">
    <img id="imageDefault" runat="server" />
    <div id="divWindow" visible="false" runat="server">
        <asp:Repeater ID="repeaterImages" runat="server">
            <ItemTemplate><img src="<%# Eval("Url") %>" alt="<%# Eval("AlternativeText") %>" /></ItemTemplate>
        </asp:Repeater>
    </div>
    <asp:Repeater ID="repeaterPaging" runat="server">
        <ItemTemplate><a href="#" rel="<%# Eval("Id") %>"><%# (int)Eval("Id") + 1 %></a></ItemTemplate>
    </asp:Repeater>
</div>
