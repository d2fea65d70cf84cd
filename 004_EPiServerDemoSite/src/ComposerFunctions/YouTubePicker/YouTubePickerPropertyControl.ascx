<%@ Control Language="C#" %>
<input type="text" id="youtubePickerSelectedUrl" runat="server" />
