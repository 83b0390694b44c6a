namespace DorroZa.ApplicationServices
{
    public class StatusProgressEvent
    {
        public StatusProgressEvent(int percent, string statusText)
        {
            Percent = percent;
            StatusText = statusText;
        }

        /// <summary>
        /// Leaves Percent null, so ToString shows only the status text.
        /// </summary>
        public StatusProgressEvent(string statusText)
        {
            StatusText = statusText;
        }

        /// <summary>
        ///     Gets the percent complete. If null, it means that the program status does not have a progress.
        /// </summary>
        public int? Percent { get; }

        public string StatusText { get; }

        public override string ToString()
        {
            if (!Percent.HasValue)
                return StatusText;
            // For example, percent 40 with text "Loading" gives "Loading (40% complete)".
            return $"{StatusText} ({Percent}% complete)";
        }
    }
}
