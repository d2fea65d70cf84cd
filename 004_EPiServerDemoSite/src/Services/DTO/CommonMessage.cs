namespace EPiServer.DemoSite.Services.DTO
{
    /// <summary>
    /// Common message DTO
    /// </summary>
    public class CommonMessage : IMessage, IJsonizableObject
    {
        /// <summary>
        /// Success or not flag
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// Message for unsuccessful case
        /// </summary>
        public string Message { get; set; }
    }
}
