<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Galvinia/Plugin/Extension/UI/MasterPages/ExtensionUI.master" Inherits="Galvinia.Extension.UI.Edit.PagePropertyEditor" %>
<%@ Register TagPrefix="ComponentArt" Namespace="Galvinia.ComponentArt.Web.UI" Assembly="Galvinia.ComponentArt.Web.UI" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <h2><asp:Label ID="lblSubject" runat="server" /></h2>
    <p><asp:Label ID="lblDescription" runat="server" /></p>
    <asp:ValidationSummary ID="ValidationSummary" runat="server" />
    <ComponentArt:TabStrip ID="oTabStrip" runat="server" MultiPageId="oMultiPage" />
    <ComponentArt:MultiPage ID="oMultiPage" runat="server">
        <ComponentArt:PageView ID="oPageView1" runat="server" />
    </ComponentArt:MultiPage>
    <EPiServerUI:ToolButton runat="server" Text="Save" OnClick="Save_Click" />
</asp:Content>
