<%@ Control Language="C#" AutoEventWireup="false" Inherits="Galvinia.Extension.UI.Edit.Controls.FunctionBar" %>
<%@ Register TagPrefix="ComponentArt" Namespace="Galvinia.ComponentArt.Web.UI" Assembly="Galvinia.ComponentArt.Web.UI" %>
<div>
    <span id="spnTitle" runat="server"></span>
    <img id="imgReset" runat="server" alt="" />
    <img id="imgClose" runat="server" alt="" />
</div>
<div id="SystemPrefixControl" runat="server" visible="false"></div>
<ComponentArt:TabStrip ID="oTabStrip" runat="server" MultiPageId="oMultiPage" />
<ComponentArt:MultiPage ID="oMultiPage" runat="server">
    <ComponentArt:PageView runat="server" />
    <ComponentArt:PageView ID="oPageView3" runat="server">
        <div id="RssTab" runat="server"></div>
    </ComponentArt:PageView>
</ComponentArt:MultiPage>
