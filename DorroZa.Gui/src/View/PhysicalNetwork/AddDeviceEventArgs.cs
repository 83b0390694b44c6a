/*
 * Routed event data carrying the point where a device is added.
 */
using System.Windows;

namespace DorroZa.Gui.View.PhysicalNetwork
{
  public class AddDeviceEventArgs : RoutedEventArgs
  {
    public Point Position { get; set; }
  }
}
