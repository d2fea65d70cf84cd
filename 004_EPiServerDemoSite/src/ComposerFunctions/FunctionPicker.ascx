<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.ComposerFunctions.FunctionPicker" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.WebControls" Assembly="Galvinia.Extension" %>
<Extension:Property PropertyName="FunctionPicker" runat="server" />
