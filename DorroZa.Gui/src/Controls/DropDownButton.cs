/*
 * Toggle button that opens a ContextMenu anchored to itself rather than simply toggling. Clicking
 * or checking opens the menu, and closing the menu unchecks the button. A single
 * m_operationInProgress flag is shared by the click override, the Checked handler and the menu's
 * Closed handler, so a state change made by one of them is not acted on again by the others in a
 * loop.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DorroZa.Gui.Controls
{
    public class DropDownButton : ToggleButton
    {

        private bool m_operationInProgress;

        public DropDownButton()
        {
            // Runs when IsChecked becomes true from outside a click, such as from a binding or
            // code, so the menu opens in that case too.
            AddHandler(CheckedEvent, (RoutedEventHandler)((sender, args) =>
            {
                if (!m_operationInProgress)
                {
                    m_operationInProgress = true;
                    try
                    {
                        if (IsChecked == true)
                            ShowDropDown();
                        else HideDropDown();
                    }
                    finally
                    {
                        m_operationInProgress = false;
                    }
                }
            }));
        }

        #region DropDown

        public static readonly DependencyProperty DropDownProperty =
            DependencyProperty.Register("DropDown", typeof(ContextMenu), typeof(DropDownButton),
            new UIPropertyMetadata(null, (o, args) => ((DropDownButton)o).OnDropDownChanged(args)));

        public ContextMenu DropDown
        {
            get { return (ContextMenu)GetValue(DropDownProperty); }
            set { SetValue(DropDownProperty, value); }
        }

        private void OnDropDownChanged(DependencyPropertyChangedEventArgs args)
        {
            var oldMenu = args.OldValue as ContextMenu;
            var newMenu = args.NewValue as ContextMenu;
            if (oldMenu == newMenu) return;

            // Moving the Closed subscription from the old menu to the new one keeps
            // OnDropDownClosed attached only to the menu currently assigned.
            if (oldMenu != null)
                oldMenu.Closed -= OnDropDownClosed;
            if (newMenu != null)
                newMenu.Closed += OnDropDownClosed;
        }

        #endregion

        #region DropDownPlacement

        public static readonly DependencyProperty DropDownPlacementProperty =
            DependencyProperty.Register("DropDownPlacement", typeof(PlacementMode), typeof(DropDownButton),
            new UIPropertyMetadata(PlacementMode.Bottom));

        public PlacementMode DropDownPlacement
        {
            get { return (PlacementMode)GetValue(DropDownPlacementProperty); }
            set { SetValue(DropDownPlacementProperty, value); }
        }

        #endregion

        #region Overrides of ButtonBase

        /// <summary>
        /// base.OnClick is not called, so ToggleButton does not flip IsChecked on click and the
        /// Click event and Command are not raised; a click only opens the menu.
        /// </summary>
        protected override void OnClick()
        {
            if (!m_operationInProgress)
            {
                m_operationInProgress = true;
                try
                {
                    ShowDropDown();
                }
                finally
                {
                    m_operationInProgress = false;
                }
            }
        }

        #endregion

        private void ShowDropDown()
        {
            if (DropDown != null)
            {
                // Targeting the button with DropDownPlacement, which defaults to Bottom, positions
                // the menu relative to it; with no DropDown nothing happens.
                DropDown.PlacementTarget = this;
                DropDown.Placement = DropDownPlacement;
                DropDown.IsOpen = true;
            }
        }

        private void HideDropDown()
        {
            if (DropDown != null)
            {
                DropDown.IsOpen = false;
            }
        }

        private void OnDropDownClosed(object sender, RoutedEventArgs routedEventArgs)
        {
            if (!m_operationInProgress)
            {
                m_operationInProgress = true;
                try
                {
                    // Keeps the toggle in step with the menu: once the menu closes, the button
                    // shows as unchecked.
                    IsChecked = false;
                }
                finally
                {
                    m_operationInProgress = false;
                }
            }
        }
    }
}
