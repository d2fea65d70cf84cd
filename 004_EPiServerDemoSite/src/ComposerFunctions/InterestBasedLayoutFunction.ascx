<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.ComposerFunctions.InterestBasedLayoutFunction" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.WebControls" Assembly="Galvinia.Extension" %>
<Extension:ExtensionContentArea ID="InserestBasedLayoutMainArea" Description="Main" runat="server" />
