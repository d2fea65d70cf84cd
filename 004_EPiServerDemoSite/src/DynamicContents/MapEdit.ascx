<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.DynamicContents.MapEdit" %>
<div class="mapEdit">
    <label>Address <asp:TextBox ID="Address" runat="server" /></label>
    <label>Text <asp:TextBox ID="AltText" runat="server" /></label>
    <label>Width <asp:TextBox ID="MapWidth" runat="server" /></label>
    <label>Height <asp:TextBox ID="MapHeight" runat="server" /></label>
    <label>Zoom <asp:TextBox ID="Zoom" runat="server" /></label>
    <label>Latitude <asp:TextBox ID="Latitude" runat="server" /></label>
    <label>Longitude <asp:TextBox ID="Longitude" runat="server" /></label>
    <label>Map type <asp:DropDownList ID="MapType" runat="server"><asp:ListItem>roadmap</asp:ListItem><asp:ListItem>satellite</asp:ListItem><asp:ListItem>hybrid</asp:ListItem><asp:ListItem>terrain</asp:ListItem></asp:DropDownList></label>
    <asp:CheckBox ID="DisplayAsStaticMap" Text="Static map" runat="server" />
</div>
