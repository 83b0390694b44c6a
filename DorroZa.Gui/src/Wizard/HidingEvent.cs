namespace DorroZa.Gui.Wizard
{
	/// <summary>
	///		The event class used to inform a wizard page that
	///		another wizard page is about to be displayed.
	/// </summary>
	public class HidingEvent
	{
		/// <summary>
		///		Whether to cancel the page transition.
		/// </summary>
		public bool IsCancelled { get; set; }
	}
}
