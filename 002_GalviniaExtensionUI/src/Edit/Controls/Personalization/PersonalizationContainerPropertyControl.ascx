<%@ Control Language="C#" AutoEventWireup="false" %>
<input type="text" id="PersonalizationContainerHolder" runat="server" value='<%# ((EPiServer.Core.IPropertyControl)Parent).PropertyData.Value %>' />
