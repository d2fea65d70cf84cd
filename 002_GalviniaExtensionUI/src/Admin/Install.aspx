<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Galvinia/Plugin/Extension/UI/MasterPages/ExtensionAdminUI.master" Inherits="EPiServer.Composer.ComposerInstall" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <h2>Import</h2>
    <asp:FileUpload ID="file" runat="server" />
    <EPiServerUI:ToolButton ID="ImportButton" runat="server" Text="Import" OnClick="Import_Click" />
    <div id="logContainer" runat="server" visible="false">
        <asp:PlaceHolder ID="output" runat="server" />
    </div>
    <h2>Export</h2>
    <h3>Block types</h3>
    <asp:CheckBoxList ID="functionList" runat="server" />
    <h3>Page types</h3>
    <asp:CheckBoxList ID="pageList" runat="server" />
    <EPiServerUI:ToolButton runat="server" Text="Export" OnClick="Export_Click" />
    <h3>Global blocks</h3>
    <asp:CheckBoxList ID="globalFunctionList" runat="server" />
    <h3>Templates</h3>
    <asp:CheckBoxList ID="templateList" runat="server" />
    <EPiServerUI:ToolButton runat="server" Text="Export" OnClick="ExportGlobalFunctionsAndTemplatesButton_Click" />
</asp:Content>
