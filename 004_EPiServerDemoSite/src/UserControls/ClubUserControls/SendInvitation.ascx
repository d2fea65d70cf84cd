<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.DemoSite.UserControls.ClubUserControls.SendInvitation" %>
<div class="sendInvitation">
    <input type="text" id="invitationLink" readonly="readonly" value="<%= GetInvitationLink() %>" />
    <textarea id="inviteEmails"></textarea> <textarea id="inviteMessage"></textarea>
    <input type="button" id="sendInvitationButton" value="Invite" />
</div>
