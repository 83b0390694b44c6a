/*
 * Keeps a Popup positioned next to its PlacementTarget while the window hosting that target is
 * moved or resized, and closes the popup when that window is deactivated. When the popup loads,
 * the behavior walks up from the placement target to its top-level Window and hooks that window's
 * Win32 message stream. The hook calls Update on move and size messages, and it is removed on
 * Unloaded and on detach.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Interop;
using System.Windows.Media;

namespace DorroZa.Gui.Behaviours
{
    public class AutoRepositionPopupBehavior : Behavior<Popup>
    {
        private HwndSource m_hwndMainWindow;
        private const int WM_MOVING = 0x0216;
        private const int WM_SIZE = 0x0005;
        private const int WM_SIZING = 0x0214;
        private const int WM_ACTIVATE = 0x0006;

        /// <summary>
        /// Climbs visual parents for Visual and Visual3D nodes and logical parents for anything
        /// else, so content elements without a visual parent still reach the root. It returns the
        /// last non-null node: the element itself when it has no parent, or null for a null
        /// element.
        /// </summary>
        private DependencyObject GetTopmostParent(DependencyObject element)
        {
            // go up from the element to find the topmost parent
            DependencyObject topmost = element, parent = element;
            while (parent != null)
            {
                topmost = parent;
                parent = (parent is Visual || parent is System.Windows.Media.Media3D.Visual3D) ?
                         VisualTreeHelper.GetParent(parent) : LogicalTreeHelper.GetParent(parent);
            }
            return topmost;
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += (sender,e) =>
                                        {
                                            // find the main window handle
                                            var wnd = GetTopmostParent(AssociatedObject.PlacementTarget) as Window;
                                            // The root is not a Window when the placement target
                                            // is null or is not yet in a window's tree, and no
                                            // hook is added then.
                                            if (wnd != null)
                                            {
                                                var hwnd = new WindowInteropHelper(wnd);
                                                m_hwndMainWindow = HwndSource.FromHwnd(hwnd.Handle);

                                                // register for notification events
                                                if (m_hwndMainWindow != null) m_hwndMainWindow.AddHook(MainWindowMessageHook);
                                            }
                                        };
            AssociatedObject.Unloaded += (sender, args) =>
                                         {
                                             if (m_hwndMainWindow != null) m_hwndMainWindow.RemoveHook(MainWindowMessageHook);
                                         };
        }

        protected override void OnDetaching()
        {
            if (m_hwndMainWindow != null) m_hwndMainWindow.RemoveHook(MainWindowMessageHook);
            base.OnDetaching();
        }

        private System.IntPtr MainWindowMessageHook(System.IntPtr hWnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool bHandled)
        {
            if (msg == WM_ACTIVATE)
            {
                // A zero wParam (WA_INACTIVE) means the host window has lost activation, so the
                // popup is closed.
                if (wParam.ToInt32()==0)
                {
                    AssociatedObject.IsOpen = false;
                }
            }
            if (msg == WM_MOVING || msg == WM_SIZE || msg == WM_SIZING) Update();
            // Returning zero without setting bHandled lets the window go on processing every
            // message normally.
            return System.IntPtr.Zero;
        }

        public void Update()
        {
            // toggle the placement to update the popup's position in rel. to the PlacementTarget
            PlacementMode tmp = AssociatedObject.Placement;
            // Assigning a different mode and then restoring the old one makes the popup recompute
            // its position. Relative goes to Absolute and back, and any other mode goes to
            // Relative and back.
            AssociatedObject.Placement = tmp == PlacementMode.Relative ? PlacementMode.Absolute : PlacementMode.Relative;
            AssociatedObject.Placement = tmp;
        }
    }
}
