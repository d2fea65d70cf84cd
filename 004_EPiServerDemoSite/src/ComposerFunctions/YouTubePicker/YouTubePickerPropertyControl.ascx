<%@ Control Language="C#" %>
<input type="text" id="youtubePickerSelectedUrl" runat="server" value='<%# ((EPiServer.Core.IPropertyControl)Parent).PropertyData %>' />
