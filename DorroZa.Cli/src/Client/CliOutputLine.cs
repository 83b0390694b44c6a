namespace DorroZa.Cli.Client
{
    public class CliOutputLine
    {
		/// <summary>
		/// A regular line of output from the CLI.
		/// </summary>
        public string Text { get; set; }

		/// <summary>
		/// If not null, this indicates that the CLI is asking for more commands.
		/// It contains a "path" to  the CLI's current context.
		/// </summary>
		public string ContextPath { get; set; }
    }
}
