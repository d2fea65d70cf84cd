<%@ Control Language="C#" AutoEventWireup="false" Inherits="EPiServer.DemoSite.ComposerFunctions.FormControl" %>
<%@ Register TagPrefix="Extension" Namespace="Galvinia.Extension.UI.WebControls" Assembly="Galvinia.Extension" %>
<%@ Register TagPrefix="XForms" Namespace="EPiServer.XForms.WebControls" Assembly="EPiServer" %>
<h2><Extension:Property ID="propHeading" PropertyName="Heading" runat="server" /></h2>
<Extension:Property ID="propMainBody" PropertyName="MainBody" runat="server" />
<asp:Panel ID="FormPanel" runat="server"><XForms:XFormControl ID="XFormControl" runat="server" /></asp:Panel>
<asp:Panel ID="StatisticsPanel" Visible="false" runat="server">
    <XForms:XFormStatistics ID="Statistics" runat="server" />
    <asp:Literal ID="NumberOfVotes" runat="server" />
</asp:Panel>
<asp:Button ID="SwitchButton" OnClick="SwitchView" runat="server" />
