namespace DorroZa.Gui.Messages
{
    /// <summary>
    /// Sent when a save of the open project has finished; on failure Message holds the error text.
    /// </summary>
    public class ProjectSavedMessage
    {
        private ProjectSavedMessage(bool isSuccess, string message)
        {
            IsSuccess = isSuccess;
            Message = message;
        }

        public static ProjectSavedMessage Ok(string projectName)
        {
            return new ProjectSavedMessage(true, projectName);
        }

        public static ProjectSavedMessage Error(string message)
        {
            return new ProjectSavedMessage(false, message);
        }

        public bool IsSuccess { get; }

        /// <summary>
        /// The project name after a successful save, the error text after a failed one.
        /// </summary>
        public string Message { get; }
    }
}
