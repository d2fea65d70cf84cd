/*
 * Carries only a success flag and message as the result of inviting a member.
 */
using EPiServer.DemoSite.Services.DTO;

namespace EPiServer.DemoSite.Services
{
    public class InviteMember :  IMessage, IJsonizableObject
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }
    }
}
