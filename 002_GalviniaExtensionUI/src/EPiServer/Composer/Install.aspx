<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/Galvinia/Plugin/Extension/UI/MasterPages/ExtensionAdminUI.master" Inherits="EPiServer.UI.SystemPageBase" %>
<%@ Register TagPrefix="Composer" TagName="Install" Src="Install/Install.ascx" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <Composer:Install ID="install" runat="server" />
</asp:Content>
