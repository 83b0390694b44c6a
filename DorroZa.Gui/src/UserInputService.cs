using System.Windows.Input;
using DorroZa.Common;

namespace DorroZa.Gui
{
    /// <summary>
	/// Specialized user input service for the GUI.
	/// </summary>
	public class UserInputService : IUserInputService
    {
        /// <summary>
        /// True whenever Ctrl is held, even together with other modifiers.
        /// </summary>
        public bool ControlModifier => (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
    }
}
