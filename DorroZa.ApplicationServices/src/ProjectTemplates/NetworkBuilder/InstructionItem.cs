namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder
{
    /// <summary>
    ///     Instructions item.
    /// </summary>
    public class InstructionItem
    {
        /// <summary>
        ///     Creates an instance of the
        ///     <see cref="InstructionItem" /> class.
        /// </summary>
        /// <param name="message"></param>
        public InstructionItem(string message)
        {
            // The message is stored as given; null is accepted and not replaced.
            Message = message;
        }

        /// <summary>
        ///     Get the message.
        /// </summary>
        public string Message { get; }
    }
}
