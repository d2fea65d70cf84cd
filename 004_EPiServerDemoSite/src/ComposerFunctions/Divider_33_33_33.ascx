<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.ComposerFunctions.Divider_33_33_33" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.WebControls" Assembly="Galvinia.Extension" %>
<div class="divider">
    <div class="left"><Extension:ExtensionContentArea ID="LeftArea" Description="Left" runat="server" /></div>
    <div class="middle"><Extension:ExtensionContentArea ID="MiddleArea" Description="Middle" runat="server" /></div>
    <div class="right"><Extension:ExtensionContentArea ID="RightArea" Description="Right" runat="server" /></div>
</div>
