namespace DorroZa.Common
{
    /// <summary>
    /// Message object returned when a project is about to be closed, for a given <see cref="IConfigurableUnit"/>.
    /// </summary>
    public class QueryCloseProjectMessage
    {
        /// <summary>
        /// Gets the list of warning messages.
        /// </summary>
        /// <value>The list of warning messages.</value>
        public System.Collections.Generic.IList<string> WarningMessages { get; } = new System.Collections.Generic.List<string>();

        /// <inheritdoc />
        public override string ToString()
        {
            // Returns an empty string, so the warning messages are not shown by ToString.
            return "";
        }
    }
}
