<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.ComposerFunctions.Text" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.WebControls" Assembly="Galvinia.Extension" %>
<h2 id="Header" runat="server"><Extension:Property PropertyName="Heading" runat="server" /></h2>
<div id="Body" runat="server"><Extension:Property PropertyName="MainBody" runat="server" /></div>
