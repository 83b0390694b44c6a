/*
 * Takes mouse-wheel input away from the element by marking the preview event handled, then raises
 * a fresh bubbling MouseWheel event from the element so that its ancestors receive the wheel
 * movement.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace DorroZa.Gui.Behaviours
{
    public class IgnoreMouseWheelBehavior : Behavior<UIElement>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PreviewMouseWheel += AssociatedObject_PreviewMouseWheel;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.PreviewMouseWheel -= AssociatedObject_PreviewMouseWheel;
            base.OnDetaching();
        }

        void AssociatedObject_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;

            // Keeps the original device, timestamp and delta, so the receivers get the same wheel
            // step.
            var newEvent = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                               {RoutedEvent = UIElement.MouseWheelEvent};
            AssociatedObject.RaiseEvent(newEvent);
        }
    }
}
