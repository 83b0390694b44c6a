namespace DorroZa.Services.Cli
{
    /// <summary>
    /// Output from a CLI interpretation.
    /// </summary>
    public class CommandOutput
    {
        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        public string Command { get; set; }


        /// <summary>
        /// Gets or sets the output lines.
        /// </summary>
        public string Output { get; set; }
    }
}
