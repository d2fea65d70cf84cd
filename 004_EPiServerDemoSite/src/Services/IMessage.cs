namespace EPiServer.DemoSite.Services
{
    using EPiServer.DemoSite.Services.DTO;

    /// <summary>
    /// Implementations can be serialized to JSON and report an outcome with text.
    /// </summary>
    public interface IMessage : IJsonizableObject
    {
        bool IsSuccess { get; set; }

        string Message { get; set; }
    }

    /// <summary>
    /// Marks a class whose objects the services hand to the browser as JSON.
    /// </summary>
    public interface IJsonizableObject
    {
    }
}
