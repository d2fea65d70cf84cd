<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Galvinia/Plugin/Extension/UI/MasterPages/ExtensionAdminUI.master" Inherits="Galvinia.Extension.UI.Admin.ExtensionManager" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <div id="oCallBackOutput" runat="server"></div>
    <EPiServerUI:TabStrip ID="tabStrip" runat="server" TargetID="tabPanel" />
    <asp:Panel ID="tabPanel" runat="server" />
</asp:Content>
