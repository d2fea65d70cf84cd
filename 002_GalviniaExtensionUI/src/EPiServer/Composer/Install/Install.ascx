<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.Composer.Install.Install" %>
<%@ Register TagPrefix="EPiServerUI" Namespace="EPiServer.UI.WebControls" Assembly="EPiServer" %>
<h2><asp:Label ID="lblSubject" runat="server" Text="Import and export of block types and page types" /></h2>
<asp:Label ID="Label1" runat="server" Text="Import" AssociatedControlID="file" />
<asp:FileUpload ID="file" runat="server" />
<EPiServerUI:ToolButton ID="ImportButton" runat="server" Text="Import" OnClick="Import_Click" />
<asp:PlaceHolder ID="output" runat="server" />
<asp:Label ID="Label2" runat="server" Text="Export" />
<asp:Literal ID="Literal1" runat="server" Text="Block types and page types to export:" />
<asp:CheckBoxList ID="functionList" runat="server" />
<asp:CheckBoxList ID="pageList" runat="server" />
<EPiServerUI:ToolButton ID="ExportButton" runat="server" Text="Export" OnClick="Export_Click" />
