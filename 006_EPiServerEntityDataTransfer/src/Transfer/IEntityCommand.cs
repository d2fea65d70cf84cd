namespace EPiServer.EntityDataTransfer.Transfer
{
    /// <summary>
    /// Represents a command on the read position from a reader
    /// </summary>
    public interface IEntityCommand
    {
        /// <summary>
        /// Executes a command
        /// </summary>
        /// <param name="context">The context to execute on</param>
        void ExecuteCommand(IDeserializerContext context);
    }
}
