<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Galvinia/Plugin/Extension/UI/MasterPages/ExtensionUI.master" Inherits="Galvinia.Extension.UI.Edit.PropertyEditor" %>
<%@ Register TagPrefix="ComponentArt" Namespace="Galvinia.ComponentArt.Web.UI" Assembly="Galvinia.ComponentArt.Web.UI" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <h2><asp:Label ID="lblSubject" runat="server" /></h2>
    <p><asp:Label ID="lblDescription" runat="server" /></p>
    <asp:ValidationSummary ID="ValidationSummary" runat="server" />
    <input type="hidden" id="oInputFunctionStruct" runat="server" />
    <input type="hidden" id="oInputGlobalName" runat="server" />
    <input type="hidden" id="oInputGlobalDesc" runat="server" />
    <input type="hidden" id="oInputGlobalVisibleInMenu" runat="server" />
    <ComponentArt:TabStrip ID="oTabStrip" runat="server" MultiPageId="oMultiPage" />
    <ComponentArt:MultiPage ID="oMultiPage" runat="server">
        <ComponentArt:PageView ID="oPageView1" runat="server" />
        <ComponentArt:PageView ID="oPageView2" runat="server" />
        <ComponentArt:PageView ID="oPageView3" runat="server">
            <asp:Panel ID="AccessPanel" runat="server" />
        </ComponentArt:PageView>
        <ComponentArt:PageView ID="oPageView4" runat="server">
            <asp:TextBox ID="txtNote" runat="server" TextMode="MultiLine" />
        </ComponentArt:PageView>
        <ComponentArt:PageView ID="oPageView5" runat="server" />
        <ComponentArt:PageView ID="oPageView6" runat="server" />
    </ComponentArt:MultiPage>
    <EPiServerUI:ToolButton runat="server" Text="Save" OnClick="Save_Click" />
</asp:Content>
