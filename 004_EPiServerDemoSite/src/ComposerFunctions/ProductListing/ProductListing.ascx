<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.ComposerFunctions.ProductListing.ProductListing" %>
<%@ Register TagPrefix="site" TagName="ImageViewer" Src="~/Templates/DemoSite/UserControls/ImageViewer.ascx" %>
<div id="ContainerArea" class="productListing" runat="server">
    <asp:Repeater ID="SearchResult" OnItemDataBound="SearchResult_ItemDataBound" runat="server">
        <ItemTemplate>
            <div class="product">
                <h3><a href="<%# ((EPiServer.Core.PageData)Container.DataItem).LinkURL %>"><%# Server.HtmlEncode(((EPiServer.Core.PageData)Container.DataItem)["Heading"] as string ?? ((EPiServer.Core.PageData)Container.DataItem).PageName) %></a></h3>
                <site:ImageViewer ID="PhotoViewer" runat="server" />
            </div>
        </ItemTemplate>
    </asp:Repeater>
</div>
