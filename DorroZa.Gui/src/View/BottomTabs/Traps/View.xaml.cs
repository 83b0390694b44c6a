namespace DorroZa.Gui.View.BottomTabs.Traps
{
    /// <summary>
    ///     Interaction logic for View.xaml
    /// </summary>
    public partial class View
    {
        /// <summary>
        /// Only loads the XAML; this view has no code-behind logic.
        /// </summary>
        public View()
        {
            InitializeComponent();
        }
    }
}
