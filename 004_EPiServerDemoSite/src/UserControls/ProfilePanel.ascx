<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ProfilePanel" %>
<%@ Register TagPrefix="site" TagName="InstantChangeImage" Src="~/Templates/DemoSite/UserControls/InstantChangeImage.ascx" %>
<%@ Register TagPrefix="site" TagName="InstantChangeTextarea" Src="~/Templates/DemoSite/UserControls/InstantChangeTextarea.ascx" %>
<div id="profilePanel">
    <site:InstantChangeImage ID="instantChangeImage" runat="server" />
    <input type="text" id="profileName" /> <input type="text" id="profileEmail" /> <input type="text" id="profileBirthDate" />
    <select id="profileGender"></select> <input type="text" id="profileLocation" />
    <site:InstantChangeTextarea ID="InterestsControl" runat="server" />
</div>
